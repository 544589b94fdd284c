/*
 * Provides a WPF dialog where the user searches the shop for products by ID, code, EAN or name,
 * then moves chosen results into a second list that stays readable on the window object after it
 * closes. The search button copies the filter boxes into fields and starts a BackgroundWorker. Its
 * DoWork runs each non-empty filter through UstawieniaGlobalne.ShoperHelper.Products, or loads
 * every product when all filters are empty, and gathers the results into ListaProduktow. Step text
 * travels through the opisPrac field and ReportProgress, while the helpers' progress events arrive
 * through UI_OnPostepPrac and are queued to the dispatcher. On completion the handlers are
 * detached, any stored error is shown and both grids are rebound.
 */
using LinkerObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace eLinker.Towary
{
    /// <summary>
    /// Interaction logic for WybierzProduktyWindow.xaml
    /// </summary>
    public partial class WybierzProduktyWindow : Window
    {
        /// <summary>
        /// Set to true only by buttonAnuluj_Click; confirming, or closing the window any other way,
        /// leaves it false.
        /// </summary>
        public bool Anulowano = false;
        /// <summary>
        /// Results of the latest search, shown in dataGridSklep. DoWork replaces it with a new
        /// list, so the grid shows the new contents only after DataGridSklepReload rebinds it.
        /// </summary>
        public List<LinkerProductBase> ListaProduktow = new List<LinkerProductBase>();
        /// <summary>
        /// Products picked by the user, kept unique by ShopID in buttonDodaj_Click and bound to
        /// dataGridWybrane.
        /// </summary>
        public List<LinkerProductBase> ListaWybranychProduktow = new List<LinkerProductBase>();

        private BackgroundWorker bgWorkerProduktow = new BackgroundWorker();
        /// <summary>
        /// Error text written by the worker and read in RunWorkerCompleted; an empty or whitespace
        /// value means success. Each failing step overwrites it, so only the last error is shown.
        /// </summary>
        private string bladBgWorkerProduktow = "";
        /// <summary>
        /// Status text written on the worker thread just before ReportProgress(0), then copied into
        /// labelOpisPrac by the ProgressChanged handler.
        /// </summary>
        string opisPrac = "";

        /// <summary>
        /// The four filter fields are copied from the text boxes on the UI thread before the worker
        /// starts, so DoWork never reads the controls themselves.
        /// </summary>
        string Szukane_ID = "";

        string Szukany_Kod = "";
        string Szukany_EAN = "";
        string Szukana_Nazwa = "";

        public WybierzProduktyWindow()
        {
            InitializeComponent();

            //Ustawienie BGWorkera
            bgWorkerProduktow.DoWork += BgWorkerProduktow_DoWork;
            bgWorkerProduktow.ProgressChanged += BgWorkerProduktow_ProgressChanged;
            bgWorkerProduktow.RunWorkerCompleted += BgWorkerProduktow_RunWorkerCompleted;
            // Cancellation lets the search button stop a running search. Progress reporting must
            // be on because DoWork calls ReportProgress, which throws when it is disabled.
            bgWorkerProduktow.WorkerSupportsCancellation = true;
            bgWorkerProduktow.WorkerReportsProgress = true;

            labelOpisPrac.Content = "";
            labelOpisPrac2.Content = "";
        }

        /// <summary>
        /// Binds both grids once the window is first shown, displaying whatever the lists hold at
        /// that moment.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            DataGridSklepReload();
            DataGridWybraneReload();
        }

        #region WĄTEK Pobierania danych ze sklepu

        /// <summary>
        /// Runs off the UI thread. Each search step has its own try, so a failing ID lookup does
        /// not stop the code, EAN or name searches. Cancellation is checked only between steps, so
        /// a step already running finishes first.
        /// </summary>
        private void BgWorkerProduktow_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                //Pobranie Produktów
                UstawieniaGlobalne.ShoperHelper.Products.OnPostepPrac += UI_OnPostepPrac;
                // The handlers added here on every run are removed again in RunWorkerCompleted, so
                // one run holds a single subscription at a time.
                UstawieniaGlobalne.ShoperHelper.Products.Worker = bgWorkerProduktow;

                UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac += UI_OnPostepPrac;
                UstawieniaGlobalne.ShoperHelper.Executor.Worker = bgWorkerProduktow;

                //Pobranie produktów
                bladBgWorkerProduktow = "";

                // Starts from an empty list so results of an earlier search are dropped; the
                // per-filter lists below are appended to it in a fixed order at the end.
                ListaProduktow = new List<LinkerProductBase>();

                //Wyszukiwanie
                var listaTMP_ID = new List<LinkerProductBase>();
                var listaTMP_Kod = new List<LinkerProductBase>();
                var listaTMP_Ean = new List<LinkerProductBase>();
                var listaTMP_Nazwa = new List<LinkerProductBase>();

                if (!bgWorkerProduktow.CancellationPending)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(Szukane_ID))
                        {
                            opisPrac = "Wyszukiwanie po ID";
                            bgWorkerProduktow.ReportProgress(0);

                            // int.Parse throws for text that is not a whole number or does not fit
                            // in an int, for example "99999999999", and the catch turns that into
                            // an error message. A null from CzyIstnieje leaves the ID list empty.
                            var produktShoper = UstawieniaGlobalne.ShoperHelper.Products.CzyIstnieje(int.Parse(Szukane_ID));
                            if (produktShoper != null) listaTMP_ID.Add(UstawieniaGlobalne.ShoperHelper.Products.PobierzProdukt(produktShoper, true).ProductData);
                        }
                    }
                    catch (Exception err)
                    {
                        bladBgWorkerProduktow = $"Błąd podczas wyszukiwania wg ID: {err.Message}";
                    }
                }

                if (!bgWorkerProduktow.CancellationPending)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(Szukany_Kod))
                        {
                            opisPrac = "Wyszukiwanie po Kodzie";
                            bgWorkerProduktow.ReportProgress(0);

                            // Each hit from Wyszukaj is fetched again with PobierzProdukt so the
                            // grid gets its ProductData; an exception midway keeps the products
                            // already added for this filter.
                            foreach (var produkt in UstawieniaGlobalne.ShoperHelper.Products.Wyszukaj(Szukany_Kod, ShoperSharp.EFindBy.kod))
                                listaTMP_Kod.Add(UstawieniaGlobalne.ShoperHelper.Products.PobierzProdukt(produkt, true).ProductData);
                        }
                    }
                    catch (Exception err)
                    {
                        bladBgWorkerProduktow = $"Błąd podczas wyszukiwania wg Kodu produktu: {err.Message}";
                    }
                }

                if (!bgWorkerProduktow.CancellationPending)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(Szukany_EAN))
                        {
                            opisPrac = "Wyszukiwanie po EAN";
                            bgWorkerProduktow.ReportProgress(0);

                            foreach (var produkt in UstawieniaGlobalne.ShoperHelper.Products.Wyszukaj(Szukany_EAN, ShoperSharp.EFindBy.ean))
                                listaTMP_Ean.Add(UstawieniaGlobalne.ShoperHelper.Products.PobierzProdukt(produkt, true).ProductData);
                        }
                    }
                    catch (Exception err)
                    {
                        bladBgWorkerProduktow = $"Błąd podczas wyszukiwania wg Kodu EAN: {err.Message}";
                    }
                }

                if (!bgWorkerProduktow.CancellationPending)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(Szukana_Nazwa))
                        {
                            opisPrac = "Wyszukiwanie po Nazwie";
                            bgWorkerProduktow.ReportProgress(0);

                            foreach (var produkt in UstawieniaGlobalne.ShoperHelper.Products.Wyszukaj(Szukana_Nazwa, ShoperSharp.EFindBy.nazwa))
                                listaTMP_Nazwa.Add(UstawieniaGlobalne.ShoperHelper.Products.PobierzProdukt(produkt, true).ProductData);
                        }
                    }
                    catch (Exception err)
                    {
                        bladBgWorkerProduktow = $"Błąd podczas wyszukiwania wg nazwy produktu: {err.Message}";
                    }
                }

                // The whole shop is loaded only when every filter is empty, the case
                // buttonSzukaj_Click asks the user to confirm first.
                if (!bgWorkerProduktow.CancellationPending)
                {
                    if (!bgWorkerProduktow.CancellationPending)
                    {
                        try
                        {
                            if (WszystkieFiltryPuste())
                            {
                                opisPrac = $"Pobieranie wszystkich produktów...";
                                bgWorkerProduktow.ReportProgress(0);

                                ListaProduktow = UstawieniaGlobalne.ShoperHelper.Products.PobierzProdukty_DanePodstawowe(0);
                            }
                        }
                        catch (Exception err)
                        {
                            bladBgWorkerProduktow = $"Błąd podczas wyszukiwania wg nazwy produktu: {err.Message}";
                        }
                    }
                }

                if (listaTMP_ID?.Count > 0) ListaProduktow.AddRange(listaTMP_ID); //Najpierw wyszukiwane produkty wg ID, bo tylko 1-1, więc musi widnieć u góry
                if (listaTMP_Kod?.Count > 0) ListaProduktow.AddRange(listaTMP_Kod);
                if (listaTMP_Ean?.Count > 0) ListaProduktow.AddRange(listaTMP_Ean);
                if (listaTMP_Nazwa?.Count > 0) ListaProduktow.AddRange(listaTMP_Nazwa);
            }
            catch (Exception err)
            {
                // Catches failures outside the per-step blocks, such as while attaching to the
                // helpers.
                bladBgWorkerProduktow = err.Message;
            }
        }

        /// <summary>
        /// Runs on the UI thread. Every ReportProgress call in DoWork passes 0, so the bar resets
        /// to 0 while the label shows the current step.
        /// </summary>
        private void BgWorkerProduktow_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage >= 0 && e.ProgressPercentage <= 100)
                progressBar.Value = e.ProgressPercentage;

            labelOpisPrac.Content = opisPrac;
        }

        private void BgWorkerProduktow_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The next search subscribes again, so a closed window is not kept by the helpers.
            UstawieniaGlobalne.ShoperHelper.Products.OnPostepPrac -= UI_OnPostepPrac;
            UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac -= UI_OnPostepPrac;
            // An error from any step is shown once the work ends; the grids are still rebound
            // below with whatever was found.
            if (!string.IsNullOrWhiteSpace(bladBgWorkerProduktow))
                MessageBox.Show($"Błąd podczas pobierania danych ze sklepu:\n\n{bladBgWorkerProduktow}", "Błąd pobierania danych", MessageBoxButton.OK, MessageBoxImage.Error);

            labelOpisPrac.Content = "Zakończono";
            buttonSzukaj.Content = "Szukaj";

            // Rebinding here, on the UI thread, is what makes the new ListaProduktow visible.
            DataGridSklepReload();
            DataGridWybraneReload();
        }
        #endregion

        private void buttonSzukaj_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same button starts and stops the search; while busy, a click only requests
                // cancellation, and the caption returns to "Szukaj" in RunWorkerCompleted.
                if (bgWorkerProduktow.IsBusy)
                {
                    bgWorkerProduktow.CancelAsync();
                    buttonSzukaj.Content = "Zatrzymywanie...";
                }
                else
                {
                    Szukane_ID = textBoxFiltrID.Text;
                    Szukany_Kod = textBoxFiltrKod.Text;
                    Szukana_Nazwa = textBoxFiltrNazwa.Text;
                    Szukany_EAN = textBoxFiltrEan.Text;

                    var Wynik = MessageBoxResult.Yes;

                    // With no filter at all the user must confirm; answering No leaves the worker
                    // idle and the button caption unchanged.
                    if (WszystkieFiltryPuste()) Wynik = MessageBox.Show("Nie wpisano żadnych wartości, więc zostaną wyświetlone wszystkie produty ze sklep, a to może chwilę potrwać.\n\nCzy na pewno chcesz wyświetlić wszystkie produkty?", "Czy na pewno wyświetlić wszystkie?", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                    if (Wynik == MessageBoxResult.Yes)
                    {
                        bgWorkerProduktow.RunWorkerAsync();
                        buttonSzukaj.Content = "Zatrzymaj";
                    }
                }

            }
            catch (Exception err)
            {
                MessageBox.Show($"Błąd podczas filtrowania:\n\n{err.Message}");
            }
        }

        private void buttonDodaj_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var zaznaczone = dataGridSklep.SelectedItems;

                if (zaznaczone != null && zaznaczone.Count > 0)
                {
                    for (int i = 0; i < zaznaczone.Count; i++)
                    {
                        // Duplicates are detected by ShopID rather than by reference, so a product
                        // found again by a later search is not added twice.
                        if (zaznaczone[i] is LinkerProductBase prod && !ListaWybranychProduktow.Any(p => p.ShopID == prod.ShopID))
                            ListaWybranychProduktow.Add(prod);
                    }
                    DataGridWybraneReload();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show($"Błąd:\n\n{err.Message}");
            }
        }

        private void buttonUsun_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var zaznaczone = dataGridWybrane.SelectedItems;

                if (zaznaczone != null && zaznaczone.Count > 0)
                {
                    for (int i = 0; i < zaznaczone.Count; i++)
                    {
                        if (zaznaczone[i] is LinkerProductBase prod && ListaWybranychProduktow.Any(p => p.ShopID == prod.ShopID))
                            ListaWybranychProduktow.Remove(prod);
                    }
                    DataGridWybraneReload();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show($"Błąd:\n\n{err.Message}");
            }
        }

        private void DataGridSklepReload()
        {
            // Clearing ItemsSource before assigning the same list again forces the grid to rebuild
            // its rows, since List<T> raises no change notifications.
            dataGridSklep.ItemsSource = null;
            dataGridSklep.ItemsSource = ListaProduktow;

            // Reports 1 of 1, which sets the bar to 100 and then replaces the "Pobieranie: 1/1"
            // text with "Pobrano produkty", because the queued dispatcher actions run in order.
            UI_OnPostepPrac(1, 1, "Pobrano produkty");
        }

        private void DataGridWybraneReload()
        {
            dataGridWybrane.ItemsSource = null;
            dataGridWybrane.ItemsSource = ListaWybranychProduktow;
        }

        /// <summary>
        /// Called by the helpers from the worker thread, so every UI change is queued through the
        /// dispatcher. The percentage uses integer division: idx 3 of suma 8 gives 300 / 8 = 37.
        /// When suma is 0 or less, the bar and counter are skipped and only the optional text is
        /// shown.
        /// </summary>
        public void UI_OnPostepPrac(int idx, int suma, string opisPrac2 = null)
        {
            if (suma > 0)
            {
                int procent = (idx * 100) / suma;

                if (procent <= 100)
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => { progressBar.Value = procent > 100 ? 100 : procent; }));

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => { labelOpisPrac2.Content = $"Pobieranie: {idx}/{suma}"; }));
            }

            if (opisPrac2 != null)
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => { labelOpisPrac2.Content = opisPrac2; }));

        }

        /// <summary>
        /// Rejects typed text containing any non-digit: "7" passes, while "7a" or "-" sets Handled
        /// and is not inserted.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void buttonZatwierdz_Click(object sender, RoutedEventArgs e)
        {
            // The dialog cannot be confirmed with an empty selection; the user has to use the
            // cancel button instead.
            if (ListaWybranychProduktow == null || (ListaWybranychProduktow != null && ListaWybranychProduktow.Count == 0))
            {
                MessageBox.Show("Nie wybrany żadnych produktów.\n\nJeżeli chcesz wyjść, kliknij w przycisk \"Anuluj\".", "Nie wybrano produktów", MessageBoxButton.OK);
                return;
            }
            else
                Close();
        }

        private void buttonAnuluj_Click(object sender, RoutedEventArgs e)
        {
            Anulowano = true;
            Close();
        }

        private void textBoxFiltr_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in a filter box acts like a click on the search button, including stopping a
            // running search; the handler does not use the null sender and arguments.
            if (e.Key == Key.Return)
                buttonSzukaj_Click(null, null);
        }

        /// <summary>
        /// Sprawdza czy wszystkie filtry są puste, jeżeli tak to zwraca true, jeżeli chociaż jeden nie jest, to false
        /// </summary>
        /// <returns></returns>
        private bool WszystkieFiltryPuste()
        {
            // Whitespace-only text counts as empty, matching the IsNullOrWhiteSpace checks that
            // decide which searches DoWork runs.
            if (string.IsNullOrWhiteSpace(Szukane_ID) && string.IsNullOrWhiteSpace(Szukany_Kod) && string.IsNullOrWhiteSpace(Szukany_EAN) && string.IsNullOrWhiteSpace(Szukana_Nazwa))
                return true;

            return false;
        }
    }
}
