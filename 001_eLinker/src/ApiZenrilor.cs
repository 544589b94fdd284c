/*
 * Talks to a remote licence web service over HTTP to fetch licence and version data and to send
 * suggestions, surveys and log entries. Every method builds a query string for the same endpoint,
 * sends it, and reads the whole response body; the XML answers are read only from their first Dane
 * element. The NIP and shop address are normalised by the two private helpers before they are
 * sent, so differently typed inputs reach the service in one form. Licencja is the result that
 * PobierzLicencje fills, and no state is kept between calls.
 */
using eLinker.Ankiety;
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml.Linq;

public static class ApiZenrilor
{


    /// <summary>
    /// Metoda pobiera nową licencję z serwis zenrilor
    /// </summary>
    /// <returns></returns>
    public static Licencja PobierzLicencje(string nip, string www)
    {
        // The licence is created first, so the caller still gets the normalised NIP and WWW when
        // the answer carries no usable data.
        Licencja licencja = new Licencja();
        licencja.NIP = FormatujNip(nip);
        licencja.WWW = FormatujWWW(www);
        // The normalised values go into the query, e.g. NIP "pl 123-456" is sent as "123456".
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://api.zenrilor.example/wsEL.php?k=API_KEY_PLACEHOLDER&nip=" + licencja.NIP + "&www=" + licencja.WWW);
        request.Method = "POST";
        String test;
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        {
            System.IO.Stream dataStream = response.GetResponseStream();
            System.IO.StreamReader reader = new System.IO.StreamReader(dataStream);
            // The whole body is read before parsing; XDocument.Parse throws on a body that is not
            // XML, and that exception reaches the caller.
            test = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            // Only the first Dane element is used below; any further ones are ignored.
            var pg = from x in XDocument.Parse(test).Descendants("Dane")
                     select new
                     {
                         Klucz = x.Element("Klucz"),
                         DataDo = x.Element("DataDo"),
                         Adres = x.Element("Adres"),
                         Rodzaj = x.Element("Rodzaj"),
                         Sklep = x.Element("Sklep"),
                         Erp = x.Element("Erp"),
                         Zablokowana = x.Element("Zablokowana"),
                         ZablokowanaPowod = x.Element("ZablokowanaPowod")
                     };

            // Klucz, DataDo, Adres, Sklep, Erp and Zablokowana must all be non-empty, or the
            // licence is returned with only NIP and WWW set. Each is read through .Value, so an
            // answer that lacks one of these elements raises an exception instead.
            if(pg.Count() > 0 && pg.ElementAt(0)?.Klucz.Value != null && pg.ElementAt(0)?.Klucz.Value != "" &&
                pg.ElementAt(0)?.DataDo.Value != null && pg.ElementAt(0)?.DataDo.Value != "" && 
                pg.ElementAt(0)?.Adres.Value != null && pg.ElementAt(0)?.Adres.Value != "" &&
                pg.ElementAt(0)?.Sklep.Value != null && pg.ElementAt(0)?.Sklep.Value != "" &&
                pg.ElementAt(0)?.Erp.Value != null && pg.ElementAt(0)?.Erp.Value != "" &&
                pg.ElementAt(0)?.Zablokowana.Value != null && pg.ElementAt(0)?.Zablokowana.Value != ""
                )
            {
                licencja.Klucz = pg.ElementAt(0)?.Klucz.Value;
                // DateTime.Parse uses the current culture, and a date it cannot read throws.
                licencja.WaznaDo = DateTime.Parse(pg.ElementAt(0).DataDo.Value);
                // The address returned by the service replaces the normalised address that was
                // sent.
                licencja.WWW = pg.ElementAt(0)?.Adres.Value;
                licencja.Sklep = pg.ElementAt(0)?.Sklep.Value;
                licencja.Erp = pg.ElementAt(0)?.Erp.Value;
                // Only the exact text "1" marks the licence as blocked; "0", "true" or anything
                // else leaves it unblocked.
                licencja.Zablokowana = pg.ElementAt(0)?.Zablokowana.Value == "1" ? true:false;
                // The reason is kept only for a blocked licence; otherwise it is set to "", so a
                // filled licence never has a null reason.
                if (licencja.Zablokowana && pg.ElementAt(0)?.ZablokowanaPowod.Value != "")
                {
                    licencja.ZablokowanaPowod = pg.ElementAt(0)?.ZablokowanaPowod.Value;
                }
                else
                {
                    licencja.ZablokowanaPowod = "";
                }
                
            }

        }
        return licencja;
    }
    /// <summary>
    /// Metoda pobiera info o nowej wersji
    /// </summary>
    /// <param name="erp"></param>
    /// <param name="sklep"></param>
    /// <returns></returns>
    public static String[] PobierzInfoWersji(String erp, String sklep)
    {
        // Index 0 holds the version and index 1 the message; both stay null when no version comes
        // back, and index 1 stays null when there is no message.
        String[] result = new string[2];
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://api.zenrilor.example/wsEL.php?w=1&e=" +erp+"&s="+sklep);
        request.Method = "POST";
        String odpowiedz;
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        {
            System.IO.Stream dataStream = response.GetResponseStream();
            System.IO.StreamReader reader = new System.IO.StreamReader(dataStream);
            odpowiedz = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            var dane = from x in XDocument.Parse(odpowiedz).Descendants("Dane")
                     select new
                     {
                         Wersja = x.Element("Wersja"),
                         Wiadomosc = x.Element("Wiadomosc"),
                     };
            if (dane.Count() > 0 && dane.ElementAt(0)?.Wersja.Value != null && dane.ElementAt(0)?.Wersja.Value != "")
            {
                result[0] = dane.ElementAt(0)?.Wersja.Value;
                if (dane.ElementAt(0)?.Wiadomosc.Value != null && dane.ElementAt(0)?.Wiadomosc.Value != "")
                {
                    result[1] = dane.ElementAt(0)?.Wiadomosc.Value;
                    // The service marks line breaks as "|n", so "A|nB" becomes two lines.
                    result[1] = result[1].Replace("|n", Environment.NewLine);
                }

            }

        }
        return result;
    }


    /// <summary>
    /// Metoda wysyla sugestię zenrilor
    /// </summary>
    public static bool WyslijSugestie(String tresc, String wersja, String rodzaj, String erp, String sklep, String nip = "", String www = "", String email = "", String telefon = "", String kategoria = "")
    {


        // The free-text and contact fields are URL-encoded. The NIP and address are first
        // normalised, with null becoming "", while version, kind, shop and ERP are passed as
        // given.
        String parametry = "z=1&msg=" + WebUtility.UrlEncode(tresc) + "&v=" + wersja + "&r=" + rodzaj + "&s=" + sklep + "&e=" + erp + "&n=" + WebUtility.UrlEncode(FormatujNip(nip)) + "&d=" + WebUtility.UrlEncode(FormatujWWW(www)) + "&em=" + WebUtility.UrlEncode(email) + "&tel=" + WebUtility.UrlEncode(telefon) + "&kat=" + WebUtility.UrlEncode(kategoria);
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://api.zenrilor.example/wsEL.php?" + parametry);
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        {
            System.IO.Stream dataStream = response.GetResponseStream();
            System.IO.StreamReader reader = new System.IO.StreamReader(dataStream);
            String odpowiedz = reader.ReadToEnd();
            // Success needs the body to be exactly "OK"; any other text gives false, and a failed
            // request throws from GetResponse.
            if (odpowiedz == "OK")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Metoda wysyla ankietę do zenrilor
    /// </summary>
    public static bool WyslijAnkiete(Ankieta ankieta)
    {

        // The survey object supplies the rest of the query string.
        String parametry = ankieta.Pobierz_DaneDlaAPI();
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://api.zenrilor.example/wsEL.php?ank=kna&" + parametry);

        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        {
            System.IO.Stream dataStream = response.GetResponseStream();
            System.IO.StreamReader reader = new System.IO.StreamReader(dataStream);
            String odpowiedz = reader.ReadToEnd();
            // Any body containing "OK" counts as success. A different non-empty body is thrown as
            // an exception whose message is the service's text, and an empty body gives false.
            if (odpowiedz.Contains("OK"))
            {
                return true;
            }
            else if (odpowiedz != null && odpowiedz != "")
            {
                throw new Exception(odpowiedz);
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Metoda wysyla logowanie zenrilor
    /// </summary>
    public static async void WyslijLog(String nip, String www, String operacja, String tresc)
    {
        // Every error is swallowed, and the method is async void, so callers can neither await it
        // nor learn whether the entry was sent.
        try
        {
            // The kind, shop and ERP values are fixed here, and the version comes from
            // UstawieniaGlobalne.Wersja.
            String parametry = "l=1&d=" + www + "&n=" + nip + "&d=" + www + "&op=" + WebUtility.UrlEncode(operacja) + "&msg=" + WebUtility.UrlEncode(tresc) + "&v=" + UstawieniaGlobalne.Wersja + "&r=STD&s=shoper&e=nexo";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://api.zenrilor.example/wsEL.php?" + parametry);
            // The response is disposed at once; its body is never read.
            using (await request.GetResponseAsync()) { }
        }
        catch (Exception)
        {
            return;
        }
    }

    #region HELPER w/ Format

    /// <summary>
    /// Removes spaces, dashes, quotes and colons, then upper-cases and drops every "PL", so "pl
    /// 12-34" becomes "1234"; null gives "".
    /// </summary>
    private static String FormatujNip(String nip)
    {
        if (nip != null)
        {
            nip = nip.Replace(" ", "");
            nip = nip.Replace("-", "");
            nip = nip.Replace("\"", "");
            nip = nip.Replace(":", "");
            nip = nip.ToUpper();
            nip = nip.Replace("PL", "");
        }
        else
        {
            nip = "";
        }

        return nip;
    }

    private static String FormatujWWW(String www)
    {

        if (www != null)
        {
            www = www.Trim();
            www = www.ToLower();
            www = www.Replace(" ", "");

            www = www.Replace("https://", "");
            www = www.Replace("http://", "");
            www = www.Replace("www.", "");

            www = www.Replace("/api", "");
            www = www.Replace("/api/", "");
            // Only one trailing slash is removed.
            if (www.EndsWith("/"))
            {
                www = www.Substring(0, www.Length - 1);
            }
        }
        else
        {
            www = "";
        }
        return www;
    }
    #endregion
}

/// <summary>
/// Holds the licence data returned by PobierzLicencje.
/// </summary>
public class Licencja
{
    public String NIP { get; set; }
    public String Klucz { get; set; }
    public DateTime WaznaDo { get; set; }
    public String WWW { get; set; }
    public String Rodzaj { get; set; }
    public String Sklep { get; set; }
    public String Erp { get; set; }
    /// <summary>
    /// This is a field, not a property, and it defaults to false, so an unfilled licence reads as
    /// not blocked.
    /// </summary>
    public Boolean Zablokowana;
    public String ZablokowanaPowod { get; set; }
    public Licencja()
    {
    }
}
