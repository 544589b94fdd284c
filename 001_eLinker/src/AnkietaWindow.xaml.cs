/*
 * Collects a survey from the window's yes/no question controls and text boxes into an Ankieta
 * object and sends it through ApiZenrilor.WyslijAnkiete when the send button is clicked. Wynik
 * scores each yes/no question as 1, 0 or -1, and the question's notes are copied next to the
 * score. Uzywa_Innych is the exception and is stored as a plain bool. If the server accepts the
 * survey the window closes; if it rejects it or an exception occurs, the window stays open with a
 * message so the user can try again.
 */
using eLinker.Ankiety;
using System;
using System.Windows;

namespace eLinker
{
    /// <summary>
    /// Ankieta: pytania tak/nie z uwagami, wysyłane przez ApiZenrilor.WyslijAnkiete.
    /// </summary>
    public partial class AnkietaWindow : Window
    {
        public AnkietaWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tak = 1, Nie = 0, bez odpowiedzi = -1.
        /// </summary>
        private static int Wynik(AnkietaTakNie pytanie)
        {
            // Odpowiedz is nullable, so it is checked first; reading .Value on an unanswered
            // question would throw.
            if (pytanie.Odpowiedz == null) return -1;
            return pytanie.Odpowiedz.Value ? 1 : 0;
        }

        /// <summary>
        /// Builds the whole survey from the current control state in one pass with no validation,
        /// so empty text boxes are sent as empty strings and unanswered questions as -1.
        /// </summary>
        private void buttonWyslij_Click(object sender, RoutedEventArgs e)
        {
            Ankieta ankieta = new Ankieta();
            ankieta.Wygoda_UI = Wynik(pytanieWygodaUI);
            ankieta.Wygoda_UI_Note = pytanieWygodaUI.Uwagi;
            ankieta.Obsluga_UI = Wynik(pytanieObslugaUI);
            ankieta.Obsluga_UI_Note = pytanieObslugaUI.Uwagi;
            ankieta.Support = Wynik(pytanieSupport);
            ankieta.Support_Note = pytanieSupport.Uwagi;
            ankieta.Zrozumialosc_UI = Wynik(pytanieZrozumialoscUI);
            ankieta.Zrozumialosc_UI_Note = pytanieZrozumialoscUI.Uwagi;
            ankieta.Synchro_Tw = Wynik(pytanieSynchroTw);
            ankieta.Synchro_Tw_Note = pytanieSynchroTw.Uwagi;
            ankieta.Synchro_Stany = Wynik(pytanieSynchroStany);
            ankieta.Synchro_Stany_Note = pytanieSynchroStany.Uwagi;
            ankieta.Synchro_Zam = Wynik(pytanieSynchroZam);
            ankieta.Synchro_Zam_Note = pytanieSynchroZam.Uwagi;
            ankieta.Cena = Wynik(pytanieCena);
            ankieta.Cena_Note = pytanieCena.Uwagi;
            ankieta.Wspomaganie_Pracy = Wynik(pytanieWspomaganiePracy);
            ankieta.Wspomaganie_Pracy_Note = pytanieWspomaganiePracy.Uwagi;
            // Unlike the other questions this field is a bool: both No and no answer become false,
            // so the -1 distinction is lost here.
            ankieta.Uzywa_Innych = pytanieUzywaInnych.Odpowiedz == true;
            ankieta.Uzywa_Innych_Note = pytanieUzywaInnych.Uwagi;
            ankieta.Ocena_Ogolna = Wynik(pytanieOcenaOgolna);
            // The overall rating's notes go to Opinia rather than to a _Note field.
            ankieta.Opinia = pytanieOcenaOgolna.Uwagi;
            ankieta.Skad_Znaja = textBoxSkadZnaja.Text;
            ankieta.Wybrane_Poniewaz = textBoxWybranePoniewaz.Text;
            ankieta.Imie_Nazwisko = textBoxImieNazwisko.Text;
            ankieta.Stanowisko = textBoxStanowisko.Text;
            ankieta.Firma = textBoxFirma.Text;
            ankieta.Email = textBoxEmail.Text;
            // IsChecked is a nullable bool; comparing with true turns both unchecked and
            // indeterminate into false.
            ankieta.Zgoda = checkBoxZgoda.IsChecked == true;
            try
            {
                // WyslijAnkiete signals rejection by returning false, while other failures arrive
                // as exceptions caught below; the window closes only on true.
                if (ApiZenrilor.WyslijAnkiete(ankieta))
                {
                    MessageBox.Show("Wysłano ankietę. Dziękujemy!", "Wysłano", MessageBoxButton.OK, MessageBoxImage.Information);
                    Close();
                }
                else
                {
                    MessageBox.Show("Serwer nie przyjął ankiety. Spróbuj ponownie później.", "Nie wysłano", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie udało się wysłać ankiety:\n\n" + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void buttonAnuluj_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
