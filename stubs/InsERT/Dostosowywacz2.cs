// Stand-in of the host's adapter (real nexo only): adapting the program to a company's nexo
// version fetches nexo's own packages of that version, which only the real nexo has. Here the
// packages are the namespaces the nexo stand-in in this assembly provides; each one is looked up,
// and every step is reported through OnPostepPrac.
using System;
using System.Collections.Generic;
using System.Linq;

public static class Dostosowywacz2
{
    public delegate void PostepPrac(int idx, int suma, string opis = null);
    public static event PostepPrac OnPostepPrac;

    /// <summary>
    /// nexo version of the company, "major.minor.build".
    /// </summary>
    public static string PorzadanaWersja { get; set; }

    /// <summary>
    /// Empty when no error.
    /// </summary>
    public static string BladDostosowywania { get; private set; } = "";

    /// <summary>
    /// Packages that could not be fetched, comma separated; empty when all were fetched.
    /// </summary>
    public static string BledyPobierania { get; private set; } = "";

    public static void Dostosuj(string processName, string baza, string serwer, string user, string pass, bool autentykacja)
    {
        BladDostosowywania = "";
        BledyPobierania = "";

        Version wersja;
        if (!Version.TryParse(PorzadanaWersja, out wersja) || wersja.Build < 0)
        {
            BladDostosowywania = "Nie rozpoznano wersji podmiotu nexo: \"" + PorzadanaWersja + "\"";
            return;
        }
        if (string.IsNullOrWhiteSpace(serwer) || string.IsNullOrWhiteSpace(baza))
        {
            BladDostosowywania = "Brak serwera lub bazy podmiotu nexo";
            return;
        }

        List<string> pakiety = ListaDostosowywacza.PobierzListePomijajBlad();
        HashSet<string> dostepne = new HashSet<string>(typeof(Dostosowywacz2).Assembly.GetTypes().Select(t => t.Namespace).Where(n => n != null));
        List<string> niePobrane = new List<string>();
        for (int i = 0; i < pakiety.Count; i++)
        {
            OnPostepPrac?.Invoke(i, pakiety.Count, "Pobieranie pakietu " + pakiety[i] + " " + wersja);
            if (!dostepne.Contains(pakiety[i]))
            {
                niePobrane.Add(pakiety[i]);
            }
        }
        OnPostepPrac?.Invoke(pakiety.Count, pakiety.Count, "Zakończono");
        BledyPobierania = string.Join(", ", niePobrane);
    }
}
