/*
 * Holds one survey response as paired scores and free-text notes, and turns it into a URL-encoded
 * form body for a web API. Pobierz_DaneDlaAPI reads every score and note in a fixed order and maps
 * each to a short key. The two bool answers become "1" or "0". It then adds the licence NIP,
 * licence web address and version from UstawieniaGlobalne, plus two constant keys.
 */
using QuabeLia;
using System.Net;

namespace eLinker.Ankiety
{
    public class Ankieta
    {
        public int Wygoda_UI { get; set; }
        public string Wygoda_UI_Note { get; set; }
        public int Obsluga_UI { get; set; }
        public string Obsluga_UI_Note { get; set; }
        public int Support { get; set; }
        public string Support_Note { get; set; }
        public int Zrozumialosc_UI { get; set; }
        public string Zrozumialosc_UI_Note { get; set; }
        public int Synchro_Tw { get; set; }
        public string Synchro_Tw_Note { get; set; }
        public int Synchro_Stany { get; set; }
        public string Synchro_Stany_Note { get; set; }
        public int Synchro_Zam { get; set; }
        public string Synchro_Zam_Note { get; set; }
        public int Cena { get; set; }
        public string Cena_Note { get; set; }
        public int Wspomaganie_Pracy { get; set; }
        public string Wspomaganie_Pracy_Note { get; set; }
        /// <summary>
        /// Sent as p10, "1" when true and "0" when false, with Uzywa_Innych_Note as p10n.
        /// </summary>
        public bool Uzywa_Innych { get; set; }
        public string Uzywa_Innych_Note { get; set; }
        /// <summary>
        /// Sent on its own as p11, with no numeric score beside it.
        /// </summary>
        public string Skad_Znaja { get; set; }
        public int Ocena_Ogolna { get; set; }
        public string Opinia { get; set; }
        /// <summary>
        /// Sent only as the note p13n, with no matching p13 score.
        /// </summary>
        public string Wybrane_Poniewaz { get; set; }
        public string Email { get; set; }
        public string Imie_Nazwisko { get; set; }
        public string Stanowisko { get; set; }
        public string Firma { get; set; }
        public bool Zgoda { get; set; }
        public string NIP { get; set; }
        public string WWW { get; set; }

        /// <summary>
        /// Only Wybrane_Poniewaz gets a starting value here, so every other string property stays
        /// null until it is set.
        /// </summary>
        public Ankieta()
        {
            Wybrane_Poniewaz = "";
        }

        /// <summary>
        /// Builds a form-style body with URL-encoded values. Each numbered key pN carries a score and
        /// pNn carries its note.
        /// Example: Wygoda_UI=4 with note "ok" gives "p1=4&amp;p1n=ok".
        /// </summary>
        public string Pobierz_DaneDlaAPI() 
        {
            // The body is built by plain concatenation, so key order in the result follows the
            // order of these statements.
            string d;
            d = "p1=" + Wygoda_UI.ToString() + "&p1n=" + WebUtility.UrlEncode(Wygoda_UI_Note);
            d += "&p2=" + Obsluga_UI.ToString() + "&p2n=" + WebUtility.UrlEncode(Obsluga_UI_Note);
            d += "&p3=" + Support.ToString() + "&p3n=" + WebUtility.UrlEncode(Support_Note);
            d += "&p4=" + Zrozumialosc_UI.ToString() + "&p4n=" + WebUtility.UrlEncode(Zrozumialosc_UI_Note);
            d += "&p5=" + Synchro_Tw.ToString() + "&p5n=" + WebUtility.UrlEncode(Synchro_Tw_Note);
            d += "&p6=" + Synchro_Stany.ToString() + "&p6n=" + WebUtility.UrlEncode(Synchro_Stany_Note);
            d += "&p7=" + Synchro_Zam.ToString() + "&p7n=" + WebUtility.UrlEncode(Synchro_Zam_Note);
            d += "&p8=" + Cena.ToString() + "&p8n=" + WebUtility.UrlEncode(Cena_Note);
            d += "&p9=" + Wspomaganie_Pracy.ToString() + "&p9n=" + WebUtility.UrlEncode(Wspomaganie_Pracy_Note);
            d += "&p10=" + (Uzywa_Innych ? "1" : "0") + "&p10n=" + WebUtility.UrlEncode(Uzywa_Innych_Note);
            d += "&p11=" + WebUtility.UrlEncode(Skad_Znaja);
            // The overall rating pairs with Opinia as its note, so p12n carries the free-text
            // opinion rather than a property ending in _Note.
            d += "&p12=" + Ocena_Ogolna.ToString() + "&p12n=" + WebUtility.UrlEncode(Opinia);
            d += "&p13n=" + WebUtility.UrlEncode(Wybrane_Poniewaz);
            d += "&em=" + WebUtility.UrlEncode(Email);
            d += "&in=" + WebUtility.UrlEncode(Imie_Nazwisko);
            d += "&st=" + WebUtility.UrlEncode(Stanowisko);
            d += "&fir=" + WebUtility.UrlEncode(Firma);
            d += "&zg=" + (Zgoda ? "1" : "0");
            // The nip and www values come from the global licence settings, not from this object's
            // NIP and WWW properties.
            d += "&nip=" + WebUtility.UrlEncode(UstawieniaGlobalne.LicencjaNIP);
            d += "&www=" + WebUtility.UrlEncode(UstawieniaGlobalne.LicencjaAdresWWW);
            // The version is appended without URL encoding, unlike the text fields.
            d += "&v=" + UstawieniaGlobalne.Wersja;
            // Both trailing keys are fixed literals, so every request carries the same s and e
            // values.
            d += "&s=shoper";
            d += "&e=nexo";
            return d;
        }
    }
}
