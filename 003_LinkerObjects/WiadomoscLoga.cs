/// <summary>
/// Rodzaj wpisu logu. FunkcjeUI.DodajLogListBox koloruje Blad, Ostrzezenie, Sukces i BrakAkcji;
/// pozostałe nazwy używane w plikach są aliasami tych rodzajów.
/// </summary>
public enum ERodzajInfo
{
    Informacja = 0,
    Sukces = 1,
    Ostrzezenie = 2,
    Blad = 3,
    BrakAkcji = 4,

    Info = Informacja,
    Debug = Informacja,
    Serwis = Informacja,
    HEADER = BrakAkcji,
    Success = Sukces,
    OK = Sukces,
    OK_INFO = Sukces,
    Warning = Ostrzezenie,
    ObslugaBleduIPropozycji = Ostrzezenie,
    Error = Blad,
    Bladkrytyczny = Blad
}

/// <summary>
/// Wpis logu przekazywany jako userState w BackgroundWorker.ReportProgress.
/// </summary>
public class WiadomoscLoga
{
    public string Wiadomosc { get; set; }
    public ERodzajInfo RodzajInfo { get; set; }

    public WiadomoscLoga(string wiadomosc, ERodzajInfo rodzajInfo)
    {
        Wiadomosc = wiadomosc;
        RodzajInfo = rodzajInfo;
    }
}
