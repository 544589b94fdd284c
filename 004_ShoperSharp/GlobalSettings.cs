namespace ShoperSharp
{
    /// <summary>
    /// Ustawienia wspólne dla wszystkich wywołań API sklepu.
    /// </summary>
    public static class GlobalSettings
    {
        // Język sklepu (languages.lang_id), w którym czyta się i zapisuje nazwy i opisy; 0 = polski.
        public static int LangID = 0;
        // Limit zdjęć produktu (0 = bez zdjęć, 999 = bez limitu).
        public static int MaxPhotos = 999;
        // Czy przenosić znacznik produktu do sklepu.
        public static bool PrzenosZnacznik = false;
    }

    /// <summary>
    /// Pola towaru, na które mapuje się pola nexo (KonwerterTw_ErpShop).
    /// </summary>
    public enum EFields
    {
        Brak,
        EAN,
        Hurt,
        Meta_description,
        Meta_title,
        Nazwa,
        Opis_HTML,
        Opis_krotki
    }

    /// <summary>
    /// Po czym Products.Wyszukaj szuka produktów.
    /// </summary>
    public enum EFindBy
    {
        kod,
        ean,
        nazwa
    }

    /// <summary>
    /// Postęp pracy: idx z suma, z opisem.
    /// </summary>
    public delegate void PostepPracHandler(int idx, int suma, string opis);
}
