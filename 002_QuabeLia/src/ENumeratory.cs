namespace QuabeLia
{
    /// <summary>
    /// Enumeratory dla Klientów
    /// </summary>
    public enum ERozpoznaj_KlientowWg
    {
        /// <summary>
        /// Rozpoznaj Kontrahenta Subiekta GT, podając Jego unikatowy Symbol.
        /// </summary>
        Symbol,

        /// <summary>
        /// Rozpoznaj Kontrahenta Subiekta GT, podając Jego unikatowy NIP.
        /// </summary>
        NIP,

        /// <summary>
        /// Rozpoznaj Kontrahenta Subiekta GT, podając Jego unikatową Nazwę (pierwsza linia adresu).
        /// </summary>
        Nazwa,

        /// <summary>
        /// Rozpoznaj Kontrahenta Subiekta GT, podając Jego unikatowy Email. 
        /// </summary>
        Email
    }


    /// <summary>
    /// Enumeratory dla towarów
    /// </summary>
    public enum ERozpoznaj_TowaryWg
    {
        /// <summary>
        /// Towar powinien zostać Rozpoznany na podstawie SYMBOLU.
        /// </summary>
        Symbol,

        /// <summary>
        /// Towar powinien zostać Rozpoznany na podstawie NAZWY.
        /// </summary>
        Nazwa,

        /// <summary>
        /// Towar powinien zostać Rozpoznany na podstawie KODU KRESKOWEGO.
        /// </summary>
        KodKreskowy
    }

    /// <summary>
    /// Typ dokumentu. Nexo Ogniwo obsługuje faktury ZK. Nexo Pro+ obsługuje również faktury sprzedaży.
    /// </summary>
    public enum ERodzajDokumentu
    {
        /// <summary>
        /// Faktura zakupu bez VAT.
        /// </summary>
        ZK,

        /// <summary>
        /// Faktura sprzedażowa (Nexo Pro i Nexo Pro+).
        /// </summary>
        FS,

        /// <summary>
        /// Zamówienie od odbiorcy, czyli ZK.
        /// </summary>
        ZamowienieOdbiorcy = ZK

    }


    /// <summary>
    /// Według, jakiego wskaźnika zostają dopasowane kolumny plikowe do pól programu Nexo Ogniwo/Nexo Pro/Nexo Pro+ przy imporcie towarów.
    /// </summary>
    public enum EPolaNexo
    {
        /// <summary>
        /// Underlying values follow declaration order (Symbol is 0, PW8 is 14); inserting or
        /// reordering members changes any stored or mapped numbers.
        /// </summary>
        Symbol,
        Nazwa,
        Opis,
        Charakterystyka,
        SymbolUPodstDostawcy,
        Uwagi,
        KodKreskowyPodstawowy,
        /// <summary>
        /// PW1 to PW8 are consecutive (7 to 14), so a PW number n maps to value n + 6.
        /// </summary>
        PW1,
        PW2,
        PW3,
        PW4,
        PW5,
        PW6,
        PW7,
        PW8
    }
}
