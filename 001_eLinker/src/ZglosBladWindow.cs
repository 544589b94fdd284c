namespace eLinker
{
    /// <summary>
    /// Zgłoś błąd: to samo okno co sugestia, z innym tytułem i rodzajem zgłoszenia.
    /// </summary>
    public class ZglosBladWindow : ZglosSugestieWindow
    {
        public ZglosBladWindow(string nip, string www, string modul) : base(nip, www, modul)
        {
            Title = "Zgłoś błąd";
            labelTresc.Content = "Opis błędu (co zrobiono, co się stało):";
            rodzajZgloszenia = "blad/";
        }
    }
}
