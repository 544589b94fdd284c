using InsERT;
using InsERT.Moria.API;
using System;
using System.Collections.Generic;
using System.Linq;
using LinkerObjects;
using InsERT.Mox.BibliotekaDokumentow.ObiektyBiznesowe;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Slowniki;
using InsERT.Moria.CennikiICeny.Enumy;
using InsERT.Moria.Sfera;
using InsERT.Moria.CennikiICeny;
using InsERT.Mox.ObiektyBiznesowe;
using Towar = InsERT.Moria.ModelDanych.Asortyment;
using Enumerable = InsERT.Mox.Linq.Enumerable;
using QuabeLia.eLinkerSupport;

namespace QuabeLia
{
    internal static class Funkcje
    {
        public static string PobierzNazwePrzedSeparatorem(string str, string separator)
        {
            // Returns the text before the first separator; a separator at position 0 or absent
            // gives an empty string, so ":abc" yields "".
            int posSeparatora = str.IndexOf(separator);
            if (posSeparatora > 0)
            {
                return str.Substring(0, posSeparatora);
            }
            else
            {
                return "";
            }
        }

        public static string PobierzNazwePoSeparatorze(string str, string separator)
        {
            // Returns everything after the first character of the separator, so it assumes a
            // one-character separator; "Kolor:Czerwony" with ":" gives "Czerwony".
            int posSeparatora = str.IndexOf(separator);
            // A separator at position 0 or missing yields an empty string, the same as in
            // PobierzNazwePrzedSeparatorem.
            if (posSeparatora > 0 && posSeparatora + 1 <= str.Length)
            {
                return str.Substring(posSeparatora+1);
            }
            else
            {
                return "";
            }
        }
    }
    public partial class TowaryHelper
    {
        public delegate void PostepPrac(int idx, int suma);
        public delegate void PostepPracZOpisem(int idx, int suma, string opisOperacji=null);

        /// <summary>
        /// Sets the item's base unit from the channel's unit symbol, creating the unit in the
        /// dictionary when no unit with that symbol exists, and then copies weight and size onto
        /// that base unit.
        /// </summary>
        private void DodajZmienJM(IAsortyment tw, LinkerProductBase preTowar)
        {
            string symbol = preTowar.Unity;
            // An empty symbol falls back to "szt", so every imported item gets a base unit.
            if (symbol == "")
                symbol = "szt";
            IJednostkaMiary jm = managerJM.Znajdz(symbol);
            if (jm != null)
            {
                // An existing base unit is replaced only when it differs; otherwise it is kept and
                // only its dimensions are refreshed.
                JednostkaMiaryAsortymentu j = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                if(j != null)
                {
                    JednostkaMiary twJM = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary().JednostkaMiary;
                    if (jm.Dane.Id != twJM.Id)
                    {
                        tw.JednostkiMiary.UstawPodstawowaJednostkeMiary(jm.Dane);
                        j = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        DodajWymiary(j, preTowar);
                    }
                    else //to samo
                    {
                        j = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        DodajWymiary(j, preTowar);
                    }
                }
                else
                {
                    // The item has no base unit yet, so one is added rather than swapped.
                    tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jm.Dane);
                    j = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                    DodajWymiary(j, preTowar);
                }
            }
            else //tworzymy nową jednostkę miary
            {
                using (IJednostkaMiary jmNowa = managerJM.Utworz())
                {
                    jmNowa.Dane.Symbol = symbol;
                    jmNowa.Dane.Nazwa = symbol;
                    // New units get precision 0, so quantities in them are whole numbers.
                    jmNowa.Dane.Precyzja = 0;
                    if (jmNowa.Zapisz())
                    {
                        tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jmNowa.Dane);
                        JednostkaMiaryAsortymentu j = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        DodajWymiary(j, preTowar);
                    }
                    else
                    {
                        // If saving the new unit fails, the default piece unit is used so the item
                        // still gets a base unit; the errors are written out and the shared error
                        // buffer is cleared so they don't carry over to the next item.
                        tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(managerJM.DaneDomyslne.Sztuka);
                        JednostkaMiaryAsortymentu j = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        DodajWymiary(j, preTowar);
                        jmNowa.WypiszBledy();
                        Rozszerzenia.bledy = null;
                    }
                    jmNowa.Dispose();
                }
            }
            jm?.Dispose();
        }

        /// <summary>
        /// Weight is stored in kilograms, rounded to the kilogram unit's precision; a weight that
        /// rounds to zero is not written.
        /// </summary>
        private void DodajWymiary(JednostkaMiaryAsortymentu jm, LinkerProductBase preTowar)
        {
            if (preTowar.Weight != null && preTowar.Weight > 0)
            {
                jm.JednostkaMiaryMasy = managerJM.DaneDomyslne.Kilogram;
                decimal towarWaga = decimal.Round((decimal)preTowar.Weight,(int)managerJM.DaneDomyslne.Kilogram.Precyzja,MidpointRounding.AwayFromZero);
                if(towarWaga > decimal.Zero)
                    jm.Masa = towarWaga;
            }

            // The size unit is always set to centimetres, even when no dimensions are written.
            jm.JednostkaMiaryRozmiaru = managerJM.DaneDomyslne.Centymetr;
            // Dimensions are written only when height, width and depth are all positive; a single
            // missing value leaves all three unchanged.
            if ((preTowar.Height != null && preTowar.Height > 0) && 
                (preTowar.Width != null && preTowar.Width > 0) && 
                (preTowar.Depth != null && preTowar.Depth > 0))
            {
                jm.RozmiarWysokosc = decimal.Round((decimal)preTowar.Height, jm.JednostkaMiaryRozmiaru.Precyzja.Value, MidpointRounding.AwayFromZero);
                jm.RozmiarSzerokosc = decimal.Round((decimal)preTowar.Width, jm.JednostkaMiaryRozmiaru.Precyzja.Value, MidpointRounding.AwayFromZero);
                jm.RozmiarDlugosc = decimal.Round((decimal)preTowar.Depth, jm.JednostkaMiaryRozmiaru.Precyzja.Value, MidpointRounding.AwayFromZero);
            }
        }

        private void DodajZmienVAT(IAsortyment tw, decimal vat)
        {
            // Rates below 1 are taken as fractions, so 0.23 becomes 23.
            if (vat < 1)
            {
                vat *= 100;
            }
            // The rate is looked up by a symbol built from its text with two decimals: 23 or
            // 23.000 give "23,00" and then "23"; 8.5 gives "8,50".
            string textVat = vat.ToString("0.00");
            textVat = textVat.Replace(".", ",");
            textVat = textVat.Replace(",00", "");
            //checking if vat already exists
            using (IStawkaVat stawkaVat = managerVat.Znajdz(textVat))
            {
                if (stawkaVat != null)
                {
                    // An existing rate is used for both sales and purchase.
                    tw.Dane.StawkaVatSprzedaz = stawkaVat.Dane;
                    tw.Dane.StawkaVatKupno = stawkaVat.Dane;
                    return;
                }
            }
            //if not - create new
            try
            {
                using (IStawkaVat stawkaVat = managerVat.Utworz())
                {
                    stawkaVat.Dane.Symbol = textVat;
                    stawkaVat.Dane.Nazwa = "Stawka VAT " + textVat + "%";
                    stawkaVat.Dane.Stawka = vat / 100;
                    if (stawkaVat.Zapisz())
                    {
                        // A newly created rate is used for both sales and purchase, as an existing one.
                        tw.Dane.StawkaVatSprzedaz = stawkaVat.Dane;
                        tw.Dane.StawkaVatKupno = stawkaVat.Dane;
                    }
                    else
                    {
                        stawkaVat.WypiszBledy();
                        warningiOperacji = "Błąd przy tworzeniu Stawka Vat Sprzedaży (" + textVat + ") - " + Rozszerzenia.getBledy();
                        Rozszerzenia.bledy = null;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while creating the rate falls back to the default 23 rate and
                // records a warning.
                tw.Dane.StawkaVatSprzedaz = managerVat.DaneDomyslne.Stawka23;
                warningiOperacji = "Nie udało się odczytać poprawnie wartości stawki VAT " + textVat + ", ustawiono domyślną.\n";
            }
        }

        /// <summary>
        /// Picks the main picture first, reusing an identical stored picture when one exists, and
        /// then imports the remaining pictures, skipping duplicates by content, until the item
        /// holds Towary_ZDJECIA_MAX pictures.
        /// </summary>
        private void DodajZdjecia(IAsortyment tw, LinkerProductBase preTowar)
        {
            bool czyDodanoZdjecie = false;
            try
            {
                if (preTowar.DefaultImage != null)
                {
                    MediaDokument zdjecie = PobierzZdjecie(tw.Dane, preTowar.DefaultImage);
                    if( zdjecie != null)
                        tw.MediaDokumenty().UstawZdjecieGlowne(zdjecie);
                    else
                    {
                        IMediaDokument md2 = tw.MediaDokumenty().ImportujMediaDokument(preTowar.DefaultImage, "Zdjęcie główne", "Zdjęcie");
                        tw.MediaDokumenty().UstawZdjecieGlowne(md2.Dane);
                    }
                    czyDodanoZdjecie = true;
                }
            }
            catch (Exception exc)
            {
                // A failed main picture is recorded as a warning, and the gallery import still
                // runs.
                warningiOperacji += "Nie dodano zdjęcia głównego: " + exc.Message + "\n";
            }
            for (int i = 0; i < preTowar.Images.Count; i++)
            {
                if (tw.Dane.MediaDokumenty.Count >= NexoUstawienia.Towary_ZDJECIA_MAX) break;
                try
                {
                    if (!CzyAsortymentMaTakieZdjecie(tw.Dane, preTowar.Images[i]))
                    {
                        IMediaDokument md = tw.MediaDokumenty().ImportujMediaDokument(preTowar.Images[i], "Zdjęcie " + (i + 1), "Zdjęcie");
                        // The first gallery picture becomes the main picture only when no default
                        // image was set.
                        if(!czyDodanoZdjecie && i == 0)
                            tw.MediaDokumenty().UstawZdjecieGlowne(md.Dane);
                    }
                }
                catch (Exception exc)
                {
                    warningiOperacji += "Nie dodano zdjęcia: " + exc.Message + "\n";
                }
            }
        }

        /// <summary>
        /// Writes the channel prices into the price-list entries whose price list title matches a
        /// configured price level name, rounded to the base currency's precision; each match is
        /// saved separately, and a failed save is added to warningiOperacji.
        /// </summary>
        private void DodajZmienCeny(List<PozycjaCennika> pozycjeCennika, LinkerProductBase preTowar, bool import=true)
        {
            foreach (PozycjaCennika pozycjaCennika in pozycjeCennika)
            {
                using(IPozycjaCennika cena = managerPozycjiCennika.Znajdz(pozycjaCennika))
                {
                    if (NexoUstawienia.PoziomCenSprzedazy != null && 
                        cena.Dane.Cennik.Tytul == NexoUstawienia.PoziomCenSprzedazy.Nazwa && 
                        preTowar.PriceSell != null)
                    {
                        byte precyzja = cena.Dane.WalutaCenyBazowej.Precyzja;
                        cena.Dane.CenaNetto = decimal.Round((decimal)preTowar.PriceSell, precyzja, MidpointRounding.AwayFromZero);
                        ZapiszCene(cena);
                    }
                    if (NexoUstawienia.PoziomCenHurt1 != null && 
                        cena.Dane.Cennik.Tytul == NexoUstawienia.PoziomCenHurt1.Nazwa && 
                        preTowar.PriceSell2 != null)
                    {
                        byte precyzja = cena.Dane.WalutaCenyBazowej.Precyzja;
                        cena.Dane.CenaNetto = decimal.Round((decimal)preTowar.PriceSell2, precyzja, MidpointRounding.AwayFromZero);
                        ZapiszCene(cena);
                    }
                    if (NexoUstawienia.PoziomCenHurt2 != null && 
                        cena.Dane.Cennik.Tytul == NexoUstawienia.PoziomCenHurt2.Nazwa && 
                        preTowar.PriceSell3 != null)
                    {
                        byte precyzja = cena.Dane.WalutaCenyBazowej.Precyzja;
                        cena.Dane.CenaNetto = decimal.Round((decimal)preTowar.PriceSell3, precyzja, MidpointRounding.AwayFromZero);
                        ZapiszCene(cena);
                    }
                    if (NexoUstawienia.PoziomCenZakupu != null && 
                        cena.Dane.Cennik.Tytul == NexoUstawienia.PoziomCenZakupu.Nazwa && 
                        preTowar.PriceBuy != null)
                    {
                        byte precyzja = cena.Dane.WalutaCenyBazowej.Precyzja;
                        cena.Dane.CenaNetto = decimal.Round((decimal)preTowar.PriceBuy, precyzja, MidpointRounding.AwayFromZero);
                        ZapiszCene(cena);
                    }
                }
            }
        }

        /// <summary>
        /// Saves one price-list entry; a failed save is added to warningiOperacji.
        /// </summary>
        private void ZapiszCene(IPozycjaCennika cena)
        {
            if (!cena.Zapisz())
            {
                cena.WypiszBledy();
                warningiOperacji += "Nie zapisano ceny w cenniku " + cena.Dane.Cennik.Tytul + ": " + Rozszerzenia.getBledy() + "\n";
            }
        }

        /// <summary>
        /// A price level with ID 999 sends its channel price into the item's record price. Later
        /// checks override earlier ones, so the last matching level wins, and a purchase level with
        /// ID -1 resets the price to 0.
        /// </summary>
        private void DodajZmienCeneZakupu(IAsortyment tw, LinkerProductBase preTowar, bool import=true)
        {
            //Specjalny poziom ceny
            if (NexoUstawienia.PoziomCenZakupu != null && 
                NexoUstawienia.PoziomCenZakupu.ID == 999 && preTowar.PriceBuy != null)
            {
                tw.Dane.CenaEwidencyjna = (decimal)preTowar.PriceBuy;
            }
            if (NexoUstawienia.PoziomCenSprzedazy != null && 
                NexoUstawienia.PoziomCenSprzedazy.ID == 999 && preTowar.PriceSell != null)
            {
                tw.Dane.CenaEwidencyjna = (decimal)preTowar.PriceSell;
            }
            if (NexoUstawienia.PoziomCenHurt1 != null && 
                NexoUstawienia.PoziomCenHurt1.ID == 999 && preTowar.PriceSell2 != null)
            {
                tw.Dane.CenaEwidencyjna = (decimal)preTowar.PriceSell2;
            }
            if (NexoUstawienia.PoziomCenHurt2 != null && 
                NexoUstawienia.PoziomCenHurt2.ID == 999 && preTowar.PriceSell3 != null)
            {
                tw.Dane.CenaEwidencyjna = (decimal)preTowar.PriceSell3;
            }
            if (NexoUstawienia.PoziomCenZakupu != null && NexoUstawienia.PoziomCenZakupu.ID == -1)
            {
                tw.Dane.CenaEwidencyjna = 0;
            }
        }

        /// <summary>
        /// Compares content byte by byte with every stored picture; stops early, reporting no
        /// match, when the worker is asked to cancel.
        /// </summary>
        private bool CzyAsortymentMaTakieZdjecie(Towar asor, byte[] zdjecie)
        {
            bool czyIstniejeTakieZdjecie = false;
            for (int i = 0; i < asor.MediaDokumenty.Count; i++)
            {
                if (Worker?.CancellationPending ?? false)
                {
                    break;
                }
                if (asor.MediaDokumenty.ElementAt(i).MediaDokument != null &&
                    asor.MediaDokumenty.ElementAt(i).MediaDokument.DokumentZawartosc != null &&
                    asor.MediaDokumenty.ElementAt(i).MediaDokument.DokumentZawartosc.Dane != null &&
                    asor.MediaDokumenty.ElementAt(i).MediaDokument.DokumentZawartosc.Dane.UnsafeCompare(zdjecie))
                {
                    czyIstniejeTakieZdjecie = true;
                    break;
                }
            }
            return czyIstniejeTakieZdjecie;
        }

        /// <summary>
        /// Same search as CzyAsortymentMaTakieZdjecie, but returns the matching document, or null
        /// when none matches or the search was cancelled.
        /// </summary>
        private MediaDokument PobierzZdjecie(Towar asor, byte[] zdjecie)
        {
            MediaDokument md = null;
            for (int i = 0; i < asor.MediaDokumenty.Count; i++)
            {
                if (Worker?.CancellationPending ?? false) 
                {
                    break;
                }
                if (asor.MediaDokumenty.ElementAt(i).MediaDokument != null &&
                    asor.MediaDokumenty.ElementAt(i).MediaDokument.DokumentZawartosc != null &&
                    asor.MediaDokumenty.ElementAt(i).MediaDokument.DokumentZawartosc.Dane != null &&
                    asor.MediaDokumenty.ElementAt(i).MediaDokument.DokumentZawartosc.Dane.UnsafeCompare(zdjecie))
                {
                    md = asor.MediaDokumenty.ElementAt(i).MediaDokument;
                    break;
                }
            }
            return md;
        }

        /// <summary>
        /// An item counts as having attributes when any feature name contains the separator.
        /// </summary>
        private bool CzyMaAtrybuty(Towar asor, string separator)
        {
            bool czyAtrybut = false;
            for (int i = 0; i < asor.Cechy.Count; i++)
            {
                if (asor.Cechy.ElementAt(i).Nazwa.Contains(separator))
                {
                    czyAtrybut = true;
                    break;
                }
            }
            return czyAtrybut;
        }

        /// <summary>
        /// Trims at most three spaces from each end; longer runs of spaces keep the rest.
        /// </summary>
        private string FormatujNazweAsortymentu(string nazwa)
        {
            if (nazwa.EndsWith("   ")) 
                nazwa = nazwa.Substring(0, nazwa.Length - 3);
            if (nazwa.EndsWith("  ")) 
                nazwa = nazwa.Substring(0, nazwa.Length - 2);
            if (nazwa.EndsWith(" ")) 
                nazwa = nazwa.Substring(0, nazwa.Length - 1);

            if (nazwa.StartsWith("   ")) 
                nazwa = nazwa.Substring(3);
            if (nazwa.StartsWith("  ")) 
                nazwa = nazwa.Substring(2);
            if (nazwa.StartsWith(" ")) 
                nazwa = nazwa.Substring(1);

            return nazwa;
        }
    }
}
