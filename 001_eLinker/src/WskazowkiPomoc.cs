/*
 * Looks up short help texts for the help panel in a fixed dictionary and writes the matching one
 * into a TextBlock. Callers pass either the control under the mouse, whose Name becomes the key,
 * or a tab key string directly; both paths end in the string overload. A null control maps to the
 * empty key, whose entry is the general connection hint.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace eLinker
{
    /// <summary>
    /// Krótkie podpowiedzi do panelu pomocy: po nazwie kontrolki pod myszą albo po kluczu zakładki.
    /// </summary>
    public static class WskazowkiPomoc
    {
        /// <summary>
        /// Keys must match control Name values or tab keys exactly; the lookup is case-sensitive
        /// because the dictionary uses the default string comparer. A hint for a new control needs
        /// only a new entry here.
        /// </summary>
        private static readonly Dictionary<string, string> pomoc = new Dictionary<string, string>
        {
            { "", "Połącz się kolejno z serwerem bazy danych, z API sklepu i z nexo. Najedź na sekcję, by zobaczyć jej opis." },
            { "groupBoxInfo", "Wersja programu i informacja o nowszej wersji do pobrania." },
            { "expanderPolaczenieZBaza", "Adres serwera SQL z bazami nexo oraz sposób logowania. Po teście połączenia wybierz podmiot nexo." },
            { "expanderPolaczenieAPI", "Adres sklepu Shoper oraz użytkownik i hasło API (Konfiguracja > Administracja > Webapi)." },
            { "expanderPolaczenieNexo", "Operator i hasło nexo. Przed pierwszym uruchomieniem dostosuj program do wersji podmiotu." },
            { "expanderPolaczenieELinker", "Baza eLinkera przechowuje powiązania, ustawienia i historię zamówień. Można ją wyeksportować i zaimportować." },
            { "expanderLicencja", "NIP i klucz licencji. Klucz \"demo\" uruchamia wersję demonstracyjną z ograniczeniami." },
            { "expanderCechy", "Separator cech oraz pola własne nexo, których wartości trafiają do sklepu jako cechy." },
            { "expanderAtrybuty", "Separator atrybutów i dodawanie kombinacji; towary z atrybutami można przekonwertować na modele." },
            { "Towary_Kategorie", "Powiąż kategorie sklepu z grupami, cechami lub polami własnymi towarów nexo i zapisz zmiany." },
            { "Towary_Parametry", "Wybierz, które pola towaru nexo trafiają do których pól produktu w sklepie, oraz ceny i zdjęcia." },
            { "Towary_Synchronizacja", "Wyślij towary z nexo do sklepu albo pobierz produkty ze sklepu do nexo. Wynik widać w logu." },
            { "Stany", "Wybierz magazyny, z których liczony jest stan, i wyślij stany towarów do sklepu." },
            { "Zamowienia", "Pobieraj zamówienia ze sklepu jako ZK w nexo i odsyłaj do sklepu zmiany statusów." }
        };

        public static void PobierzPomoc(TextBlock pole, Control kontrolka)
        {
            // In WPF an unnamed control has an empty Name, so it gets the same general hint as a
            // null control.
            PobierzPomoc(pole, kontrolka != null ? kontrolka.Name : "");
        }

        /// <summary>
        /// Nieznany klucz zostawia dotychczasowy tekst.
        /// </summary>
        public static void PobierzPomoc(TextBlock pole, string klucz)
        {
            string tekst;
            // A null pole makes the call do nothing, and a null klucz is treated as the empty key
            // instead of making TryGetValue throw.
            if (pole != null && pomoc.TryGetValue(klucz ?? "", out tekst))
            {
                pole.Text = tekst;
            }
        }
    }
}
