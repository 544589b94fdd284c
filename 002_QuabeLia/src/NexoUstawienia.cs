namespace QuabeLia
{
    /// <summary>
    /// Shared import settings, read by TowaryHelper at run time.
    /// </summary>
    static public class NexoUstawienia
    {
        //Towary
        public static QuabeLia.eLinkerSupport.PoziomCenowy PoziomCenSprzedazy = new QuabeLia.eLinkerSupport.PoziomCenowy(-1, "Netto Detaliczna");
        public static QuabeLia.eLinkerSupport.PoziomCenowy PoziomCenHurt1 = new QuabeLia.eLinkerSupport.PoziomCenowy(-1, "Netto Detaliczna");
        public static QuabeLia.eLinkerSupport.PoziomCenowy PoziomCenHurt2 = new QuabeLia.eLinkerSupport.PoziomCenowy(-1, "Netto Detaliczna");
        public static QuabeLia.eLinkerSupport.PoziomCenowy PoziomCenZakupu = new QuabeLia.eLinkerSupport.PoziomCenowy(-1, "Netto Hurtowa");

        public static string Towary_SeparatorAtrybutow = ":";
        public static string Towary_SeparatorCech = ";";
        /// <summary>
        /// Upper limit on the number of stored pictures per item; importing stops once it is
        /// reached.
        /// </summary>
        public static int Towary_ZDJECIA_MAX = 999;
        public static bool Towary_UsunCechy = false;
        public static bool Towary_UsunKodyKreskowe = false;
        public static bool Towary_UsunZdjecia = false;
        public static bool Towary_SynchronizujZnacznikDoSklepu = true;
        public static bool Towary_ZnacznikNowejLinii = true;

        //Stany
        public static bool Stany_UwzgledniajRezerwacje = false;

        //Zamowienia
        public static string Zamowienia_Magazyn = "MAG";
        /// <summary>
        /// An empty category means none is set.
        /// </summary>
        public static string Zamowienia_Kategoria = "";
        public static bool Zamowienia_LiczOdNetto = false;
    }
}
