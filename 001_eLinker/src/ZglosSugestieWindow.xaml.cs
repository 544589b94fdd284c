/*
 * Sends a free-text report with an optional e-mail and phone through ApiZenrilor.WyslijSugestie,
 * attaching the NIP, shop address and module passed to the constructor. The report category is the
 * rodzajZgloszenia prefix followed by the module, so a subclass can reuse the whole flow by
 * changing only that prefix. The window closes only when the server accepts the report.
 */
using System;
using System.Windows;

namespace eLinker
{
    /// <summary>
    /// Wyślij sugestię: treść i kontakt wysyłane przez ApiZenrilor.WyslijSugestie.
    /// </summary>
    public partial class ZglosSugestieWindow : Window
    {
        /// <summary>
        /// Stored only to be forwarded unchanged with each report.
        /// </summary>
        string nip;
        string www;
        string modul;
        // Czego dotyczy zgłoszenie; ZglosBladWindow zmienia na "blad/".
        protected string rodzajZgloszenia = "sugestia/";

        public ZglosSugestieWindow(string nip, string www, string modul)
        {
            InitializeComponent();
            this.nip = nip;
            this.www = www;
            this.modul = modul;
        }

        private void buttonWyslij_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text is rejected before any network call; the text that gets sent is
            // the untrimmed original.
            if (textBoxTresc.Text.Trim() == "")
            {
                MessageBox.Show("Wpisz treść zgłoszenia.", "Brak treści", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // The version comes from UstawieniaGlobalne and three fixed strings go with every
            // report; with the default prefix and a module value m, the category is "sugestia/" +
            // m.
            try
            {
                // Kategoria mówi, czego dotyczy zgłoszenie i z którego modułu je wysłano.
                if (ApiZenrilor.WyslijSugestie(textBoxTresc.Text, UstawieniaGlobalne.Wersja, "STD", "nexo", "shoper", nip, www, textBoxEmail.Text, textBoxTelefon.Text, rodzajZgloszenia + modul))
                {
                    MessageBox.Show("Wysłano. Dziękujemy!", "Wysłano", MessageBoxButton.OK, MessageBoxImage.Information);
                    Close();
                }
                else
                {
                    MessageBox.Show("Serwer nie przyjął zgłoszenia. Spróbuj ponownie później.", "Nie wysłano", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie udało się wysłać zgłoszenia:\n\n" + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void buttonAnuluj_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
