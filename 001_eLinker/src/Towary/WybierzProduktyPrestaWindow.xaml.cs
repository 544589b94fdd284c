/*
 * Loads the shop's category tree and product list in two chained background workers, then lets the
 * user filter products and build a chosen subset. Once the window has rendered, the tree worker
 * starts. When it completes, it binds the tree and starts the product worker, which fills
 * ListaProduktow. When that worker completes, both grids are refreshed. Progress events from the
 * shop helper are routed through UI_OnPostepPrac, which posts every control update to the
 * dispatcher. After the window closes, the public fields ListaWybranychProduktow and Anulowano
 * hold the user's result.
 */
using LinkerObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace eLinker.Towary
{
    /// <summary>
    /// Logika interakcji dla klasy WybierzProduktyPrestaWindow.xaml
    /// </summary>
    public partial class WybierzProduktyPrestaWindow : Window
    {
        /// <summary>
        /// Lista produktów - do wyświetlenia
        /// </summary>
        public List<LinkerProductBase> ListaProduktow = new List<LinkerProductBase>();

        /// <summary>
        /// Lista wybranych produktów
        /// </summary>
        public List<LinkerProductBase> ListaWybranychProduktow = new List<LinkerProductBase>();

        /// <summary>
        /// Drzewka
        /// </summary>
        public List<KategoriaDrzewka> kategorieZbudowane;

        /// <summary>
        /// Worker exceptions are caught inside DoWork and their message is stored here; the
        /// completion handler shows it when it is not blank, so no exception reaches
        /// RunWorkerCompleted through e.Error.
        /// </summary>
        private BackgroundWorker bgWorkerDrzewka = new BackgroundWorker();
        private string bladBgWorkerDrzewka = "";
        private BackgroundWorker bgWorkerProduktow = new BackgroundWorker();
        private string bladBgWorkerProduktow = "";

        /// <summary>
        /// Set to true only by the cancel button; closing through the confirm button leaves it
        /// false.
        /// </summary>
        public bool Anulowano;

        /// <summary>
        /// Opis prac
        /// </summary>
        private string opisPrac = "";

        /// <summary>
        /// Both workers report progress and accept cancellation; their ProgressChanged and
        /// RunWorkerCompleted handlers run on the UI thread, which is why they can touch controls
        /// directly.
        /// </summary>
        public WybierzProduktyPrestaWindow()
        {
            InitializeComponent();

            bgWorkerDrzewka.DoWork += BgWorkerDrzewka_DoWork;
            bgWorkerDrzewka.ProgressChanged += BgWorkerDrzewka_ProgressChanged;
            bgWorkerDrzewka.RunWorkerCompleted += BgWorkerDrzewka_RunWorkerCompleted;
            bgWorkerDrzewka.WorkerSupportsCancellation = true;
            bgWorkerDrzewka.WorkerReportsProgress = true;

            bgWorkerProduktow.DoWork += BgWorkerProduktow_DoWork;
            bgWorkerProduktow.ProgressChanged += BgWorkerProduktow_ProgressChanged;
            bgWorkerProduktow.RunWorkerCompleted += BgWorkerProduktow_RunWorkerCompleted;
            bgWorkerProduktow.WorkerSupportsCancellation = true;
            bgWorkerProduktow.WorkerReportsProgress = true;
        }

        /// <summary>
        /// The IsBusy check stops a second RunWorkerAsync call, which would throw
        /// InvalidOperationException while the worker is still running.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (!bgWorkerDrzewka.IsBusy)
                bgWorkerDrzewka.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a pool thread, so it must not touch controls; it reports status through opisPrac
        /// and ReportProgress, and the helper's own progress arrives through UI_OnPostepPrac.
        /// </summary>
        private void BgWorkerDrzewka_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                bladBgWorkerDrzewka = "";
                UstawieniaGlobalne.ShoperHelper.Products.Worker = null;
                // Subscribed here and removed after the try/catch, so the handlers are detached
                // whether or not the download fails.
                UstawieniaGlobalne.ShoperHelper.Products.OnPostepPrac += UI_OnPostepPrac;
                UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac += UI_OnPostepPrac;

                // opisPrac is read by the ProgressChanged handler on the UI thread;
                // ReportProgress(0) is what makes the new text appear.
                opisPrac = "Pobieranie kategorii...";
                bgWorkerDrzewka.ReportProgress(0);

                List<ShoperSharp.Entities.category_tree_filled> drzewko = UstawieniaGlobalne.ShoperHelper.Products.PobierzDrzewkoKategorii();
                // Passing 1 of 1 sets the bar to 100 and replaces the secondary label with the
                // given text.
                UI_OnPostepPrac(1, 1, "Pobrano kategorie");
                // Created before the null check, so a null download leaves an empty list rather
                // than a stale tree.
                kategorieZbudowane = new List<KategoriaDrzewka>();

                if (drzewko != null)
                {
                    // Roots are ordered by ascending id, which fixes their display order in the
                    // tree.
                    drzewko = drzewko.OrderBy(k => k.id).ToList();

                    opisPrac = "Budowanie drzewka kategorii";
                    // Główna część drzewka
                    for (int i = 0; i < drzewko.Count; i++)
                    {
                        ShoperSharp.Entities.category_tree_filled c = drzewko[i];
                        // A root uses its own id as parent id and is marked as main; every node
                        // gets position 1.
                        KategoriaDrzewka kategoriaDrzewka = new KategoriaDrzewka(c.id, c.name, c.id , true, 1);
                        kategorieZbudowane.Add(kategoriaDrzewka);

                        for (int x = 0; x < c.subCategories.Count; x++)
                        {
                            // Builds the whole subtree under this child recursively before moving
                            // on to the next child.
                            KategoriaDrzewka podKatDrzewka = GetSubKatDrzewka(c.subCategories[x], c.id);
                            kategoriaDrzewka.Podkategorie.Add(podKatDrzewka);

                            // Values outside 0 to 100 are discarded by the ProgressChanged
                            // handler, so only valid percentages move the bar.
                            bgWorkerDrzewka.ReportProgress(LinkFunctions.CalcPercent(x, c.subCategories.Count-1));
                        }

                        bgWorkerDrzewka.ReportProgress(LinkFunctions.CalcPercent(i, drzewko.Count-1));
                    }
                }
                else
                    throw new Exception("Nie udało się pobrać danych o kategoriach");


            }
            catch (Exception ec)
            {
                // If the download itself threw, kategorieZbudowane keeps whatever it held before
                // (null on the first run), and the completion handler binds that.
                bladBgWorkerDrzewka = ec.Message;
            }
            UstawieniaGlobalne.ShoperHelper.Products.OnPostepPrac -= UI_OnPostepPrac;
            UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac -= UI_OnPostepPrac;

            opisPrac = "Zakończono pobieranie kategorii";
            // The final report resets the bar to 0 and shows the finished text, on both success
            // and failure.
            bgWorkerDrzewka.ReportProgress(0);
        }

        private void BgWorkerDrzewka_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Guards the bar against out-of-range percentages; the label is updated regardless.
            if (e.ProgressPercentage >= 0 && e.ProgressPercentage <= 100)
                progressBar.Value = e.ProgressPercentage;
            labelOpisPrac.Content = opisPrac;
        }

        private void BgWorkerDrzewka_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Jeżeli był błąd to wyświetl w oknie
            if (!string.IsNullOrWhiteSpace(bladBgWorkerDrzewka))
                MessageBox.Show("Błąd podczas budowania drzewka kategorii:\n\n" + bladBgWorkerDrzewka, "Błąd drzewka kategorii", MessageBoxButton.OK, MessageBoxImage.Error);

            // Setting null first forces the tree to re-read the list, because List<T> raises no
            // change notifications.
            shopCategoryTree.ItemsSource = null;
            shopCategoryTree.ItemsSource = kategorieZbudowane;

            // Products are loaded only after the tree worker has finished, and this happens even
            // when the tree failed.
            if (bgWorkerProduktow.IsBusy != true)
                bgWorkerProduktow.RunWorkerAsync();
        }

        private void BgWorkerProduktow_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs the initial full load on the worker thread; PobierzProdukty assigns
                // ListaProduktow itself and wraps any error it throws.
                PobierzProdukty(-1, true);
            }
            catch (Exception ec)
            {
                bladBgWorkerProduktow = ec.Message;
            }
        }

        private void BgWorkerProduktow_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage >= 0 && e.ProgressPercentage <= 100)
                progressBar.Value = e.ProgressPercentage;
            labelOpisPrac.Content = opisPrac;
        }

        private void BgWorkerProduktow_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Jeżeli był błąd to wyświetl w oknie
            if (!string.IsNullOrWhiteSpace(bladBgWorkerProduktow))
                MessageBox.Show("Błąd podczas budowania drzewka kategorii:\n\n" + bladBgWorkerProduktow, "Błąd drzewka kategorii", MessageBoxButton.OK, MessageBoxImage.Error);

            // Rebinding the shop grid also sets the secondary label to the finished text through
            // UI_OnPostepPrac.
            DataGridSklepReload();
            DataGridWybraneReload();
        }

        /// <summary>
        /// Pobranie podkategorii drzewka
        /// </summary>
        /// <param name="c"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        private KategoriaDrzewka GetSubKatDrzewka(ShoperSharp.Entities.category_tree_filled c, int parentId)
		{
            // Each nested node records the id of the node directly above it; for example, root 5
            // with child 7 and grandchild 9 gives 9 a parent id of 7. Nested nodes are never
            // marked as main.
            KategoriaDrzewka kategoriaDrzewka = new KategoriaDrzewka(c.id, c.name, parentId, false, 1);
            KategoriaDrzewka podKatDrzewka = null;

            for (int z = 0; z < c.subCategories.Count; z++)
            {
                podKatDrzewka = GetSubKatDrzewka(c.subCategories[z], c.id);
                kategoriaDrzewka.Podkategorie.Add(podKatDrzewka);
            }

            return kategoriaDrzewka;
        }

        /// <summary>
        /// Pobiera listę dostępnych produktów ze sklepu w zależności od podanej kategorii
        /// </summary>
        /// <param name="idCategory">Id kategorii</param>
        /// <param name="startowe">Na początek pobieramy wszystkie produkty - wolniejsze, ale potem mniej zapytań</param>
        public void PobierzProdukty(int idCategory = -1, bool startowe = false)
        {
            // Runs synchronously on the calling thread, which is either the product worker or the
            // UI thread from a click. In the click case, progress posted with BeginInvoke is
            // queued until the handler returns.
            try
            {
                UstawieniaGlobalne.ShoperHelper.Products.Worker = null;
                UstawieniaGlobalne.ShoperHelper.Products.OnPostepPrac += UI_OnPostepPrac;
                UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac += UI_OnPostepPrac;

                // Replaces the list with the helper's result for the given category; -1 is passed
                // for the initial load and when no category is selected.
                ListaProduktow = UstawieniaGlobalne.ShoperHelper.Products.PobierzProdukty_DanePodstawowe(idCategory);
                
            }
            catch (Exception ec)
            {
                // Rethrows with a prefixed message; the worker stores it, and the click handlers
                // show it in a message box.
                throw new Exception("Błąd podczas pobierania listy produktów:\n\n" + ec.Message);
            }
            finally
            {
                // Detaching in finally keeps repeated calls from stacking duplicate handlers on
                // the helper's events.
                UstawieniaGlobalne.ShoperHelper.Products.OnPostepPrac -= UI_OnPostepPrac;
                UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac -= UI_OnPostepPrac;
            }
        }


        // ==========================================================
        //                      Wind
        // ==========================================================
        #region WINDOW

        private void buttonFiltruj_Click(object sender, RoutedEventArgs e)
        {
            // Each filter pass first reloads from the shop (the selected category or everything),
            // then narrows the result locally.
            try
            {
                // Pobranie aktualnie wybrane kategorii
                KategoriaDrzewka kat = shopCategoryTree.SelectedItem as KategoriaDrzewka;
                if (kat != null)
                    PobierzProdukty(kat.ID);
                else
                    PobierzProdukty(-1, true);


                int filterId = -1;
                // A positive ID takes precedence and the text filters are ignored. For example,
                // "42" keeps only ShopID 42, while an empty box or "0" falls through to the text
                // filters.
                if (int.TryParse(textBoxFiltrID.Text, out filterId) && filterId > 0)
                {
                    ListaProduktow = ListaProduktow.Where(p => p.ShopID == filterId).ToList();
                    DataGridSklepReload();
                }
                else
                {
                    // Both conditions must hold and case is ignored; an empty text box matches
                    // every product, because Contains("") is true.
                    ListaProduktow = ListaProduktow.Where(p => p.Reference.ToLower().Contains(textBoxFiltrIndeks.Text.ToLower()) && 
                                                               p.Name.ToLower().Contains(textBoxFiltrNazwa.Text.ToLower())).ToList();
                    DataGridSklepReload();
                }

            }
            catch (Exception ec)
            {
                MessageBox.Show("Błąd podczas filtrowania:\n\n" + ec.Message);
            }
        }

        private void buttonDodaj_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Several rows can be added at once; a product whose ShopID is already in the
                // chosen list is skipped, so duplicates never appear.
                var selected = dataGridSklep.SelectedItems;
                if (selected != null && selected.Count > 0)
                {
                    for (int i = 0; i < selected.Count; i++)
                    {
                        LinkerProductBase prod = selected[i] as LinkerProductBase;
                        if (prod != null && !ListaWybranychProduktow.Any(p => p.ShopID == prod.ShopID))
                            ListaWybranychProduktow.Add(prod);
                    }

                    DataGridWybraneReload();
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show("Błąd:\n\n" + ec.Message);
            }
        }

        private void buttonUsun_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The rows come from the grid bound to ListaWybranychProduktow, so they are the
                // list's own instances and Remove finds them.
                var selected = dataGridWybrane.SelectedItems;
                if (selected != null && selected.Count > 0)
                {
                    for (int i = 0; i < selected.Count; i++)
                    {
                        LinkerProductBase prod = selected[i] as LinkerProductBase;
                        if (prod != null && ListaWybranychProduktow.Any(p => p.ShopID == prod.ShopID))
                            ListaWybranychProduktow.Remove(prod);
                    }

                    // Rebinding after the loop shows the shortened list, since the grid is bound
                    // to a plain List.
                    DataGridWybraneReload();
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show("Błąd:\n\n" + ec.Message);
            }
        }

        #endregion

        
        // ==========================================================
        //                      Metody pomocnicze
        // ==========================================================
        #region METODY POMOCNICZE

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handles a click on a category label in the tree; the category id is carried in the
            // TextBlock's ToolTip.
            if (sender != null)
			{
                TextBlock textBlock = sender as TextBlock;
                if (textBlock != null)
				{
                    int id = -1;
                    // TryParse overwrites id with 0 when the text is not a number, so the initial
                    // -1 does not survive a failed parse.
                    int.TryParse(textBlock.ToolTip.ToString(), out id);

                    try
                    {
                        // Unlike the filter button, this loads the category without applying the
                        // ID, reference or name filters.
                        PobierzProdukty(id);
                        DataGridSklepReload();
                    }
                    catch (Exception ec)
                    {
                        MessageBox.Show("Błąd podczas pobierania produktów:\n\n" + ec.Message);
                    }
                }
            }
        }

        

        /// <summary>
        /// Reload tabeli produktów ze sklepu
        /// </summary>
        private void DataGridSklepReload()
        {
            // Setting null first makes the grid drop its old view and re-read the list.
            dataGridSklep.ItemsSource = null;
            dataGridSklep.ItemsSource = ListaProduktow;
            UI_OnPostepPrac(1, 1, "Pobrano produkty");
        }

        /// <summary>
        /// Reload tabeli wybrancyh produktów
        /// </summary>
        private void DataGridWybraneReload()
        {
            dataGridWybrane.ItemsSource = null;
            // Same null-then-assign rebind as for the shop grid.
            dataGridWybrane.ItemsSource = ListaWybranychProduktow;
        }


        /// <summary>
        /// Wstawia postęp prac w help, aby uiknąć błędu Cross-thread access
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="suma"></param>
        public void UI_OnPostepPrac(int idx, int suma, string opisPrac2 = null)
        {
            // Can be called from the helper's thread, so every control update is posted with
            // BeginInvoke at Render priority. A suma of 0 skips the percentage and avoids division
            // by zero.
            if (suma > 0)
            {
                // Integer division truncates; for example, idx 3 and suma 12 give 25, and the
                // label reads "Pobieranie: 3/12".
                int proc = (idx * 100) / suma;

                // progressBar
                if (proc <= 100)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Render,
                            new Action(
                                delegate ()
                                {
                                    progressBar.Value = proc > 100 ? 100 : proc;
                                }
                            )
                        );
                }

                Application.Current.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Render,
                        new Action(
                            delegate ()
                            {
                                labelOpisPrac2.Content = "Pobieranie: " + idx.ToString() + "/" + suma.ToString();
                            }
                        )
                    );
            }
            // Posted after the counter text at the same priority, so when a description is given
            // it is what ends up in the label.
            if (opisPrac2 != null)
			{
                Application.Current.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Render,
                        new Action(
                            delegate ()
                            {
                                labelOpisPrac2.Content = opisPrac2;
                            }
                        )
                    );
            }
        }


        #endregion


        // ==========================================================
        //                      Walidatory
        // ==========================================================
        #region WALIDATORY

        // Wymusza jedynie wpisanie tylko cyfr
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
		{
            // Matches any run of non-digit characters; marking the event handled blocks that
            // input, so "a" is rejected and "7" is accepted.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }


        #endregion



        // ==========================================================
        //                      Zdarzenia
        // ==========================================================
        #region ZDARZENIA

        private void buttonZatwierdz_Click(object sender, RoutedEventArgs e)
        {
            // At least one product must be chosen before the window closes through this button;
            // otherwise the user is told to use cancel instead.
            if (ListaWybranychProduktow == null || (ListaWybranychProduktow != null && ListaWybranychProduktow.Count == 0))
            {
                MessageBox.Show("Nie wybrany żadnych produktów.\n\nJeżeli chcesz wyjść, kliknij w przycisk \"Anuluj\".", "Nie wybrano produktów", MessageBoxButton.OK);
                return;
            }

            // Closes with Anulowano still false, so the chosen list counts as confirmed.
            Close();
        }
        private void buttonAnuluj_Click(object sender, RoutedEventArgs e)
        {
            Anulowano = true;
            Close();
        }

        private void textBoxFiltr_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in a filter box runs the same filter as the button; the handler ignores the
            // null sender and arguments.
            if (e.Key == Key.Return)
            {
                buttonFiltruj_Click(null, null);
            }
        }

        #endregion
    }

    /// <summary>
    /// Node shown in the category tree. Podkategorie is an ObservableCollection, so children added
    /// after binding appear in the tree. The window itself leaves Powiazania and ErpIDTowarow
    /// empty.
    /// </summary>
    public class KategoriaDrzewka
    {
        public int ID { get; set; }                     // Id kategorii
        public string Nazwa { get; set; }               // Nazwa kategorii
        public int IdRodzica { get; set; }              // ID rodzica
        public bool Glowna { get; set; }                // Czy główna kategoria
        public int Pozycja { get; set; }                // Pozycja pokazywania się na drzewku
        public bool Expand { get; set; }                // Czy rozwinięta
        public bool Selected { get; set; }              // Czy jest aktualnie zaznaczona
        public System.Collections.ObjectModel.ObservableCollection<KategoriaDrzewka> Podkategorie { get; set; }    // Podkategorie
        public List<PowiazanieDrzewko> Powiazania { get; set; }      // Powiązania erp z shopem
        public List<int> ErpIDTowarow { get; set; }     // Powiązane towary z erp

        /// <summary>
        /// All collections are created here, so code that walks a node never finds them null; ID -1
        /// marks a node with no category.
        /// </summary>
        public KategoriaDrzewka()
        {
            ID = -1;
            Nazwa = "";
            IdRodzica = 0;
            Glowna = false;
            Pozycja = 0;
            Expand = false;
            Selected = false;
            Podkategorie = new System.Collections.ObjectModel.ObservableCollection<KategoriaDrzewka>();
            Powiazania = new List<PowiazanieDrzewko>();
            ErpIDTowarow = new List<int>();
        }

        /// <summary>
        /// Expand and Selected always start false, and the collections start empty.
        /// </summary>
        public KategoriaDrzewka(int id, string nazwa, int rodzicId, bool glowna, int pozycja)
        {
            ID = id;
            Nazwa = nazwa;
            IdRodzica = rodzicId;
            Glowna = glowna;
            Pozycja = pozycja;
            Expand = false; 
            Selected = false;
            Podkategorie = new System.Collections.ObjectModel.ObservableCollection<KategoriaDrzewka>();
            Powiazania = new List<PowiazanieDrzewko>();
            ErpIDTowarow = new List<int>();
        }
    }
}
