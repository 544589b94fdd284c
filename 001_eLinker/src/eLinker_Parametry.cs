/*
 * Process-wide sync settings kept in public static fields. They cover stock, orders and products,
 * and any code can read or overwrite them directly. The values set here are only the defaults
 * until something assigns new ones.
 */
using System.Collections.Generic;


namespace eLinker
{
    public static class eLinker_ParametryStanow
    {
        /// <summary>
        /// Starts empty, so no warehouse is listed until something adds one.
        /// </summary>
        public static List<string> Magazyny = new List<string>();
        /// <summary>
        /// Defaults to 0. It is an int, unlike the boolean switches below it.
        /// </summary>
        public static int PomniejszStanO = 0;
        public static bool DeaktywujProduktGdyStanZero = false;
        public static bool UwzgledniajRezerwacje = false;
        /// <summary>
        /// PominPowiazania is the only stock switch that defaults to true.
        /// </summary>
        public static bool PominPowiazania = true;
    }

    public static class eLinker_ParametryZamowien
    {

        /// <summary>
        /// Defaults to the Smart mode of ERodzajSynchronizacjiZamowien.
        /// </summary>
        public static ERodzajSynchronizacjiZamowien RodzajSynchronizacji = ERodzajSynchronizacjiZamowien.Smart;
        /// <summary>
        /// Defaults to 1 rather than 0.
        /// </summary>
        public static int ZacznijOd = 1;
        public static bool DodajBrakujaceTowary = true;
        public static bool PominBledneWczesniej = true;
        /// <summary>
        /// Magazyn, Kategoria and NazwaPwAdvZK all default to the same "MAG" string, so each one
        /// needs setting on its own if they should differ.
        /// </summary>
        public static string Magazyn = "MAG";
        public static string Kategoria = "MAG";
        public static string NazwaPwAdvZK = "MAG";
        /// <summary>
        /// Default value is the literal text "Bez rezerwacji".
        /// </summary>
        public static string StatusZK = "Bez rezerwacji";

    }


    /// <summary>
    /// Each NEXO_TW_ field names the ShoperSharp.EFields value it is paired with. Only Symbol,
    /// Nazwa, Opis and Charakterystyka start paired; the rest start at EFields.Brak.
    /// </summary>
    public static class eLinker_ParametryTowarow
    {

        /// <summary>
        /// Symbol starts paired with EFields.Hurt, and Nazwa starts paired with EFields.Nazwa.
        /// </summary>
        public static ShoperSharp.EFields NEXO_TW_Symbol = ShoperSharp.EFields.Hurt;
        public static ShoperSharp.EFields NEXO_TW_Nazwa = ShoperSharp.EFields.Nazwa;
        public static ShoperSharp.EFields NEXO_TW_Opis = ShoperSharp.EFields.Opis_krotki;
        public static ShoperSharp.EFields NEXO_TW_Charakterystyka = ShoperSharp.EFields.Opis_HTML;
        public static ShoperSharp.EFields NEXO_TW_Uwagi = ShoperSharp.EFields.Brak;
        public static ShoperSharp.EFields NEXO_TW_KodKreskowyPodstawowy = ShoperSharp.EFields.Brak;
        /// <summary>
        /// PW1 through PW8 all start at EFields.Brak, like Uwagi and KodKreskowyPodstawowy.
        /// </summary>
        public static ShoperSharp.EFields NEXO_TW_PW1 = ShoperSharp.EFields.Brak;
        public static ShoperSharp.EFields NEXO_TW_PW2 = ShoperSharp.EFields.Brak;
        public static ShoperSharp.EFields NEXO_TW_PW3 = ShoperSharp.EFields.Brak;
        public static ShoperSharp.EFields NEXO_TW_PW4 = ShoperSharp.EFields.Brak;
        public static ShoperSharp.EFields NEXO_TW_PW5 = ShoperSharp.EFields.Brak;
        public static ShoperSharp.EFields NEXO_TW_PW6 = ShoperSharp.EFields.Brak;
        public static ShoperSharp.EFields NEXO_TW_PW7 = ShoperSharp.EFields.Brak;
        public static ShoperSharp.EFields NEXO_TW_PW8 = ShoperSharp.EFields.Brak;

        /// <summary>
        /// Defaults to AktualizujImportuj_Smart.
        /// </summary>
        public static ERodzajSynchroTowarow RodzajSynchronizacjiTw = ERodzajSynchroTowarow.AktualizujImportuj_Smart;

    }
}
