/*
 * Runs product synchronization in both directions on two BackgroundWorkers: ERP to shop
 * (erpToShoperWorker) and shop to ERP (shoperToErpWorker). The button handlers check the
 * preconditions, lock the UI and start a worker; clicking the same button again while that worker
 * runs asks it to cancel. Each DoWork loops over products and writes its progress into static
 * counters and the opisPrac text, then calls ReportProgress, and worker_ProgressChanged turns
 * these into labels, bars and log entries on the UI thread. Helper components report through
 * GUI_OnPostepPrac via the Dispatcher, and after each product a link row in db.Powiazania records
 * the ids, categories and sync time. RunWorkerCompleted unhooks the helpers, restores the UI,
 * clears UstawieniaGlobalne.ZablokujBaze and saves the log.
 */
using QuabeLia;
using LinkerObjects;
using ShoperSharp.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace eLinker.Towary
{
    /// <summary>
    /// Synchronizacja towarów: nexo => sklep (erpToShoperWorker) i sklep => nexo (shoperToErpWorker).
    /// </summary>
    public partial class Synchronizacja : UserControl
    {
        // ostatni log, ktory zostanie dodany do Listy, jezeli odbywa sie akcja
        private static WiadomoscLoga wiadomoscLog = null;

        /// <summary>
        /// Potrzebimy do feedbacku dla usera - harmonogram
        /// </summary>
        private DateTime? syncStart;

        /// <summary>
        /// Index ostatnio przetwarzanego produktu i suma produktów, wyświetlane w labelu
        /// </summary>
        private static int productIdx = 0;
        /// <summary>
        /// Each DoWork sets this back to 0 at its start. While it is 0, worker_ProgressChanged
        /// leaves the product label and bar alone, so nothing shows until the product count is
        /// known.
        /// </summary>
        private static int productSum = 0;

        /// <summary>
        /// Index i suma kombinacji bieżącego produktu
        /// </summary>
        private static int subProductIdx = 0;
        /// <summary>
        /// Only the shop-to-ERP loop sets this, to the combination count of each imported product.
        /// ZakonczUI resets it to 0, so the variant bar stops updating between runs.
        /// </summary>
        private static int subProductSum = 0;

        /// <summary>
        /// Opis prac wyswietlan w labelu głównego opisu
        /// </summary>
        private static string opisPrac = "";

        /// <summary>
        /// Both workers share one ProgressChanged handler, which tells them apart by sender to
        /// choose the log type. Both also share the static counters above, so the click handlers
        /// only start one when neither is busy.
        /// </summary>
        public BackgroundWorker erpToShoperWorker = new BackgroundWorker();
        public BackgroundWorker shoperToErpWorker = new BackgroundWorker();

        /// <summary>
        /// Cancellation and progress reporting are switched on for both workers. BackgroundWorker
        /// throws InvalidOperationException from CancelAsync or ReportProgress when these flags are
        /// false.
        /// </summary>
        public Synchronizacja()
        {
            InitializeComponent();

            erpToShoperWorker.DoWork += erpToShoperWorker_DoWork;
            erpToShoperWorker.ProgressChanged += worker_ProgressChanged;
            erpToShoperWorker.RunWorkerCompleted += erpToShoperWorker_RunWorkerCompleted;
            erpToShoperWorker.WorkerSupportsCancellation = true;
            erpToShoperWorker.WorkerReportsProgress = true;

            shoperToErpWorker.DoWork += shoperToErpWorker_DoWork;
            shoperToErpWorker.ProgressChanged += worker_ProgressChanged;
            shoperToErpWorker.RunWorkerCompleted += shoperToErpWorker_RunWorkerCompleted;
            shoperToErpWorker.WorkerSupportsCancellation = true;
            shoperToErpWorker.WorkerReportsProgress = true;

            // Fills textBlockPomocy with the help text stored under the key
            // "Towary_Synchronizacja".
            WskazowkiPomoc.PobierzPomoc(textBlockPomocy, "Towary_Synchronizacja");
        }

        /// <summary>
        /// Stores the chosen mode in eLinker_ParametryTowarow.RodzajSynchronizacjiTw, which both
        /// DoWork methods read on every run. Any radio button other than the three compared here
        /// selects the Smart mode.
        /// </summary>
        private void rodzajRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Pola przycisków mogą być jeszcze puste przy InitializeComponent, więc porównujemy z sender.
            if (sender == updImpAllRadioButton)
                eLinker_ParametryTowarow.RodzajSynchronizacjiTw = ERodzajSynchroTowarow.AktualizujImportuj_Wszystkie;
            else if (sender == wybraneRadioButton)
                eLinker_ParametryTowarow.RodzajSynchronizacjiTw = ERodzajSynchroTowarow.Wybrane;
            else if (sender == updImpNowszeRadioButton)
                eLinker_ParametryTowarow.RodzajSynchronizacjiTw = ERodzajSynchroTowarow.AktualizujImport_CzasNewer;
            else
                eLinker_ParametryTowarow.RodzajSynchronizacjiTw = ERodzajSynchroTowarow.AktualizujImportuj_Smart;
        }

        /// <summary>
        /// Sprawdza warunki startu synchronizacji (jak w zakładce Stany). Komunikaty tylko, gdy sender != null.
        /// </summary>
        private bool MoznaSynchronizowac(object sender)
        {
            // Both flags must hold: ERP customization enabled and NexoHelper reporting a running
            // session. The checks run in order, and the first one that fails returns false.
            if (!(UstawieniaGlobalne.NexoDostosowane && NexoHelper.CzySferaUruchomiona()))
            {
                // With a null sender (a scheduled run) every failed check returns false without
                // showing a message box.
                if (sender != null)
                    MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            if (UstawieniaGlobalne.StatusPolaczeniaShoper != EStatusPolaczeniaShoper.Polaczony)
            {
                if (sender != null)
                    MessageBox.Show("Nie połączono ze sklepem. Ustaw połączenie ze API sklepu w zakładce Start.");
                return false;
            }
            if (!UstawieniaGlobalne.eLinkerZainstalowany)
            {
                if (sender != null)
                    MessageBox.Show("Baza eLinkera nie jest zainstalowana. Przejdź do sekcji Start i zainstaluj bazę eLinkera (punkt 4.).", "Brak bazy eLinkera", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wysyłka towarów z nexo do sklepu.
        /// </summary>
        /// <param name="sender">Jeżeli null, to synchronizacja odbyła się w ramach harmonogramu i nie wolno pokazywać okien.</param>
        /// <param name="e">Nie używane.</param>
        public void subiektShoperButton_Click(object sender, RoutedEventArgs e)
        {
            // A start is allowed only when neither worker is busy, because both use the same
            // static progress fields and the same database lock flag.
            if (!erpToShoperWorker.IsBusy && !shoperToErpWorker.IsBusy)
            {
                if (MoznaSynchronizowac(sender))
                {
                    // With false, this disables the mode group and the other direction's button.
                    // This button stays enabled because its "po" text now acts as the stop
                    // control.
                    UstawUI(false, subiektShoperButtonPrzed, subiektShoperButtonPo);
                    // syncStart feeds the remaining-time estimate in worker_ProgressChanged, and
                    // ZakonczUI sets it back to null.
                    syncStart = DateTime.Now;
                    labelEstymowanyCzas.Content = "";
                    labelEstymowanyCzas.Visibility = Visibility.Visible;
                    // No argument is passed; the worker fetches the full ERP product list itself.
                    erpToShoperWorker.RunWorkerAsync();
                }
            }
            else if (sender != null && erpToShoperWorker.IsBusy && subiektShoperButtonPo.Visibility == Visibility.Visible)
            {
                // DoWork checks CancellationPending only at the start of each product, so the
                // product being sent finishes first. UstawUI puts back the "ZATRZYMAJ" text on the
                // next start.
                erpToShoperWorker.CancelAsync();
                subiektShoperButtonPo.Text = "Zatrzymywanie...";
            }
            else if (sender != null)
            {
                // Reached when the other worker is busy, or when this worker is busy but its stop
                // text is hidden.
                MessageBox.Show("Synchronizacja towarów nadal trwa lub wątek jeszcze nie zakończył się poprawnie. Jeżeli problem będzie występował nadal, uruchom ponownie program.");
            }
        }

        /// <summary>
        /// Import towarów ze sklepu do nexo. W trybie "Wybrane" użytkownik wybiera produkty w oknie WybierzProduktyWindow.
        /// </summary>
        /// <param name="sender">Jeżeli null, to synchronizacja odbyła się w ramach harmonogramu i nie wolno pokazywać okien.</param>
        /// <param name="e">Nie używane.</param>
        public void shoperSubiektButton_Click(object sender, RoutedEventArgs e)
        {
            // The same start, cancel and busy rules as subiektShoperButton_Click, plus the product
            // selection dialog in the Wybrane mode.
            if (!erpToShoperWorker.IsBusy && !shoperToErpWorker.IsBusy)
            {
                if (MoznaSynchronizowac(sender))
                {
                    // Stays null except in the Wybrane mode. DoWork reads a null list as an empty
                    // selection.
                    List<LinkerProductBase> wybrane = null;
                    if (eLinker_ParametryTowarow.RodzajSynchronizacjiTw == ERodzajSynchroTowarow.Wybrane)
                    {
                        // Wybór produktów wymaga okna, więc harmonogram go nie uruchamia.
                        if (sender == null)
                            return;

                        // ShowDialog blocks until the user closes the window, and Owner centers
                        // the dialog over the window that hosts this control.
                        WybierzProduktyWindow okno = new WybierzProduktyWindow();
                        okno.Owner = Window.GetWindow(this);
                        okno.ShowDialog();
                        // A cancelled dialog or an empty selection returns before UstawUI, so the
                        // UI is never locked and no worker starts.
                        if (okno.Anulowano || okno.ListaWybranychProduktow.Count == 0)
                            return;
                        // The selection is copied into a new list before being handed to the
                        // worker thread.
                        wybrane = new List<LinkerProductBase>(okno.ListaWybranychProduktow);
                    }

                    UstawUI(false, shoperSubiektButtonPrzed, shoperSubiektButtonPo);
                    syncStart = DateTime.Now;
                    labelEstymowanyCzas.Content = "";
                    labelEstymowanyCzas.Visibility = Visibility.Visible;
                    // The list arrives in shoperToErpWorker_DoWork as e.Argument.
                    shoperToErpWorker.RunWorkerAsync(wybrane);
                }
            }
            else if (sender != null && shoperToErpWorker.IsBusy && shoperSubiektButtonPo.Visibility == Visibility.Visible)
            {
                shoperToErpWorker.CancelAsync();
                shoperSubiektButtonPo.Text = "Zatrzymywanie...";
            }
            else if (sender != null)
            {
                MessageBox.Show("Synchronizacja towarów nadal trwa lub wątek jeszcze nie zakończył się poprawnie. Jeżeli problem będzie występował nadal, uruchom ponownie program.");
            }
        }

        #region nexo => sklep

        /// <summary>
        /// Sends every ERP product flagged for the online shop. Each product is converted, matched
        /// in the shop by its reference code, then added or updated, and a link row is saved for
        /// the base product and for each combination. A failure in one product is logged, and the
        /// loop moves on.
        /// </summary>
        private void erpToShoperWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Blokada zdejmowana w RunWorkerCompleted.
            UstawieniaGlobalne.ZablokujBaze = true;
            // The static counters are reset before the first ReportProgress, so no values from a
            // previous run are shown.
            productIdx = 0;
            productSum = 0;

            // ReportProgress(1) without a state object only refreshes the labels from the static
            // fields.
            opisPrac = "Pobieranie ustawień synchronizacji...";
            erpToShoperWorker.ReportProgress(1);
            // The matching unhook is in RunWorkerCompleted, which runs even when DoWork throws.
            PodlaczPomocnikow(erpToShoperWorker);

            try
            {
                erpToShoperWorker.ReportProgress(1, new WiadomoscLoga("Rozpoczęto wysyłanie towarów Subiekt nexo => Shoper", ERodzajInfo.Success));
                // The sync schema is loaded once per run with the ERP price names, before any
                // product is converted.
                BazaHelper.PobierzSchematSyncTowarow(NexoHelper.Towary.PobierzNazwyCen());

                opisPrac = "Pobieranie towarów z nexo... (to może chwilę potrwać)";
                erpToShoperWorker.ReportProgress(1);
                List<LinkerProduct> products = NexoHelper.Towary.PobierzLinkerProducts();

                // An empty list goes to the outer catch, is logged as Error, and the run ends with
                // no products sent.
                if (products.Count == 0)
                    throw new Exception("Nie znaleziono żadnych towarów do sklepu internetowego w nexo.\nSprawdź, czy asortymenty mają ustawiony parametr \"Pozycja do sklepu internetowego\".");

                productSum = products.Count;
                erpToShoperWorker.ReportProgress(1, new WiadomoscLoga("Znaleziono " + products.Count + " towarów do sklepu w nexo", ERodzajInfo.Serwis));

                // A cancel is checked at the top of each pass, so stopping never leaves a product
                // half sent.
                for (int i = 0; i < products.Count; i++)
                {
                    if (erpToShoperWorker.CancellationPending)
                        break;

                    LinkerProduct product = products[i];
                    // KonwertujDlaSklepu zwalnia swój argument, więc dane z nexo czytamy przed konwersją.
                    int idErp = product.ProductData.ErpID;
                    string nazwa = product.ProductData.Name + " (" + product.ProductData.Reference + ")";
                    // These ids keep the order of product.Combinations, because the link rows
                    // later pair idErpKombinacji[kom] with Combinations[kom].
                    List<int> idErpKombinacji = product.Combinations.Select(c => c.ProductData.ErpID).ToList();
                    // Declared outside the try so that the catch can record the failure under
                    // whatever category was already found.
                    int idKat = 0;

                    try
                    {
                        // Example: the base product has no link with a category, variant 101 has
                        // none, and variant 102 is linked to category 15, so idKat becomes 15.
                        idKat = KategoriaZPowiazan(idErp, idErpKombinacji);
                        opisPrac = "Wysyłanie do sklepu " + nazwa;
                        erpToShoperWorker.ReportProgress(1);

                        product.ProductData = KonwerterTw_ErpShop.KonwertujDlaSklepu(product.ProductData);
                        for (int kom = 0; kom < product.Combinations.Count; kom++)
                        {
                            product.Combinations[kom].ProductData = KonwerterTw_ErpShop.KonwertujDlaSklepu(product.Combinations[kom].ProductData);
                        }

                        // The reference is the key for finding the product in the shop, so an
                        // empty one fails this product only.
                        if (string.IsNullOrEmpty(product.ProductData.Reference))
                            throw new Exception("brak kodu produktu");

                        int idSklep;
                        // A null result means the product is new and must be added. Otherwise its
                        // shop id is reused for the update.
                        products produktSklepu = UstawieniaGlobalne.ShoperHelper.Products.ZnajdzPoKodzie(product.ProductData.Reference);
                        if (produktSklepu == null)
                        {
                            // Adding a product needs a category, but an update passes idKat even
                            // when it is 0.
                            if (idKat <= 0)
                                throw new Exception("brak powiązania z kategorią sklepu (zapisz powiązania kategorii w zakładce Kategorie)");

                            idSklep = UstawieniaGlobalne.ShoperHelper.Products.Dodaj(product, idKat);
                            erpToShoperWorker.ReportProgress(1, new WiadomoscLoga("Dodano do sklepu " + nazwa, ERodzajInfo.Serwis));
                        }
                        else
                        {
                            idSklep = produktSklepu.product_id;
                            UstawieniaGlobalne.ShoperHelper.Products.Aktualizuj(idSklep, product, idKat);
                            erpToShoperWorker.ReportProgress(1, new WiadomoscLoga("Zaktualizowano w sklepie " + nazwa, ERodzajInfo.Serwis));
                        }

                        // The base product gets a row with combination id 0, then each combination
                        // gets its own row keyed by its own ERP id and its ShopAtributeID.
                        DodajInfoOSynchronizacji_EdoS(idSklep, idErp, idKat, 0, true);
                        for (int kom = 0; kom < product.Combinations.Count; kom++)
                        {
                            DodajInfoOSynchronizacji_EdoS(idSklep, idErpKombinacji[kom], idKat, product.Combinations[kom].ProductData.ShopAtributeID, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged as Blad for this product only; the loop continues with the next
                        // one.
                        erpToShoperWorker.ReportProgress(1, new WiadomoscLoga("Nie wysłano do sklepu " + nazwa + ": " + ex.Message, ERodzajInfo.Blad));
                        try
                        {
                            // A shop id of -1 leaves the stored shop ids alone and only marks an
                            // existing row as failed, and no row is created on failure. A database
                            // error here is swallowed so it can't stop the loop.
                            DodajInfoOSynchronizacji_EdoS(-1, idErp, idKat, 0, false);
                        }
                        catch (Exception) { }
                    }

                    // The product is disposed and the counter advanced whether it succeeded or
                    // failed, so productIdx always counts processed products.
                    product.Dispose();
                    productIdx++;
                    erpToShoperWorker.ReportProgress(1);
                }
                products.Clear();
            }
            catch (Exception ex)
            {
                // Only errors from outside the per-product try land here, and they are logged as
                // Error rather than Blad.
                erpToShoperWorker.ReportProgress(1, new WiadomoscLoga(ex.Message, ERodzajInfo.Error));
            }
        }

        /// <summary>
        /// This runs on the UI thread after DoWork returns. e.Error is set only when an exception
        /// left DoWork, which here means one thrown before its try block.
        /// </summary>
        private void erpToShoperWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                FunkcjeUI.DodajLogListBox(listBoxLogi, new WiadomoscLoga(e.Error.Message, ERodzajInfo.Blad), ETypyLogow.TW_ErpToShop);

            // Unhooking comes before ZakonczUI, which also clears the ZablokujBaze flag that
            // DoWork set.
            OdlaczPomocnikow();
            ZakonczUI(subiektShoperButtonPrzed, subiektShoperButtonPo);
            // "ZAKOŃCZONO" is added to the list before the save is started, so the saved items
            // include it.
            FunkcjeUI.DodajLogListBox(listBoxLogi, new WiadomoscLoga("ZAKOŃCZONO", ERodzajInfo.Success), ETypyLogow.TW_ErpToShop);
            // The save is not awaited, so the handler returns before the log is written.
            Logs.Zapisz_Prod_ErpToShop(listBoxLogi.Items).ConfigureAwait(false);
        }

        /// <summary>
        /// Kategoria sklepu, w której powinien być towar, wg powiązań zapisanych w zakładce Kategorie
        /// (ID_Kat_Powinno). Dla modelu, gdy towar bazowy nie ma powiązania, bierze pierwsze z wariantów. 0 = brak.
        /// </summary>
        private int KategoriaZPowiazan(int idErp, List<int> idErpKombinacji)
        {
            // The base id comes first and the variant ids follow in order, so the base product's
            // link wins over any variant's link.
            List<int> idTw = new List<int>();
            idTw.Add(idErp);
            idTw.AddRange(idErpKombinacji);
            foreach (int id in idTw)
            {
                // One query per id; only a positive ID_Kat_Powinno counts as a link with a
                // category.
                int idKat = UstawieniaGlobalne.db.Powiazania
                    .Where(pow => pow.ID_TW_ERP == id && pow.ID_Kat_Powinno > 0)
                    .Select(pow => pow.ID_Kat_Powinno)
                    .FirstOrDefault();
                if (idKat > 0)
                    return idKat;
            }
            // 0 means no category was found. The caller then refuses to add a new product but
            // still allows an update.
            return 0;
        }

        /// <summary>
        /// Zapisuje w powiązaniu towaru nexo jego produkt w sklepie i wynik wysyłki (OstatnieSyncEdoS).
        /// Przy błędzie (idTwSklep = -1) oznacza tylko istniejące powiązanie.
        /// </summary>
        private void DodajInfoOSynchronizacji_EdoS(int idTwSklep, int idTwErp, int idKat, int idKombinacji, bool status)
        {
            // Stays true when an existing row is reused, which decides between marking it Modified
            // and adding a new row.
            bool aktualizacja = true;
            // A row matching both the ERP id and the category is preferred. Otherwise any row for
            // the ERP id is used.
            Powiazanie powiazanie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTwErp && pow.ID_Kat_Powinno == idKat).FirstOrDefault();
            if (powiazanie == null)
            {
                powiazanie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTwErp).FirstOrDefault();
            }
            if (powiazanie == null)
            {
                // A failed send with no existing row returns without saving anything.
                if (!status)
                    return;
                powiazanie = new Powiazanie();
                powiazanie.ID_TW_ERP = idTwErp;
                // A new row with no known category stores -1 in ID_Kat_Powinno.
                powiazanie.ID_Kat_Powinno = idKat > 0 ? idKat : -1;
                aktualizacja = false;
            }

            // A shop id of -1 or 0 keeps the stored shop ids, so a failed send leaves the last
            // successful link in place.
            if (idTwSklep > 0)
            {
                powiazanie.ID_TW_Sklep = idTwSklep;
                // The base product call passes 0, which keeps any combination id already stored on
                // the row.
                if (idKombinacji > 0)
                    powiazanie.ID_TW_Sklep_Komb = idKombinacji;
            }
            // ID_Kat_Jest changes only on success with a known category.
            if (status && idKat > 0)
                powiazanie.ID_Kat_Jest = idKat;

            powiazanie.OstatnieSyncEdoS = DateTime.Now;
            powiazanie.OstatnieSyncEdoS_Status = status;

            // The reused row is marked Modified explicitly; a new row is added to the set.
            if (aktualizacja)
            {
                UstawieniaGlobalne.db.Entry(powiazanie).State = EntityState.Modified;
            }
            else
            {
                UstawieniaGlobalne.db.Powiazania.Add(powiazanie);
            }
            // SaveChanges runs once per call, so there is one database write per product and per
            // combination.
            UstawieniaGlobalne.db.SaveChanges();
        }

        #endregion

        #region sklep => nexo

        /// <summary>
        /// Imports shop products into the ERP. The list of shop ids comes from the selection dialog
        /// or from all shop products. Each id is fetched, may be skipped by modification date, is
        /// converted, and is sent as a base product plus its variants; link rows are then saved.
        /// Errors are logged for each id, and the loop goes on.
        /// </summary>
        private void shoperToErpWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Blokada zdejmowana w RunWorkerCompleted.
            UstawieniaGlobalne.ZablokujBaze = true;
            productIdx = 0;
            productSum = 0;
            // In the Wybrane mode this is the list from the dialog. Otherwise it is null and not
            // used.
            List<LinkerProductBase> listaWybranychProduktow = e.Argument as List<LinkerProductBase>;

            PodlaczPomocnikow(shoperToErpWorker);

            try
            {
                opisPrac = "Pobieranie danych o produktach w sklepie...";
                shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Rozpoczęto pobieranie towarów Shoper => Subiekt nexo", ERodzajInfo.Success));

                List<long> ShopIDProductsIDList;
                // Wybrane uses the ShopID of each chosen product. Every other mode asks the shop
                // for the basic data of all products and keeps their ids.
                if (eLinker_ParametryTowarow.RodzajSynchronizacjiTw == ERodzajSynchroTowarow.Wybrane)
                {
                    ShopIDProductsIDList = listaWybranychProduktow != null ? listaWybranychProduktow.Select(p => p.ShopID).ToList() : new List<long>();
                    shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Wybrano " + ShopIDProductsIDList.Count + " produktów ze sklepu", ERodzajInfo.Serwis));
                }
                else
                {
                    ShopIDProductsIDList = UstawieniaGlobalne.ShoperHelper.Products.PobierzProdukty_DanePodstawowe(0).Select(p => p.ShopID).ToList();
                    shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Znaleziono " + ShopIDProductsIDList.Count + " produktów w sklepie", ERodzajInfo.Serwis));
                }

                // The total is set before the loop, so the progress label shows idx/total from the
                // first report onward.
                productSum = ShopIDProductsIDList.Count;
                productIdx = 0;

                // The sync schema loads after the product list is known and before any conversion.
                BazaHelper.PobierzSchematSyncTowarow(NexoHelper.Towary.PobierzNazwyCen());

                if (eLinker_ParametryTowarow.RodzajSynchronizacjiTw == ERodzajSynchroTowarow.AktualizujImportuj_Wszystkie)
                {
                    // W trybie "wszystkie od nowa" powiązania są budowane od zera.
                    BazaHelper.Powiazania_Czysc();
                    // Links are cleared before the loop, and rows are then recreated only for the
                    // products processed in this run.
                    shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Czyszczenie istniejących powiązań", ERodzajInfo.Ostrzezenie));
                }

                // Each id has its own try, so a failure for one id is logged and the next id is
                // processed.
                foreach (long item in ShopIDProductsIDList)
                {
                    try
                    {
                        // A null result means the shop has no such product. The throw below sends
                        // it to the catch, which logs it, and the counter still advances.
                        products product = UstawieniaGlobalne.ShoperHelper.Products.CzyIstnieje((int)item);

                        if (product != null)
                        {
                            opisPrac = "Pobieranie wariantów produktu " + item + "...";
                            shoperToErpWorker.ReportProgress(1);
                            LinkerProduct lProduct = UstawieniaGlobalne.ShoperHelper.Products.PobierzProdukt(product, true);
                            string nazwa = lProduct.ProductData.Name;

                            DateTime pdataM = lProduct.ProductData.ShopDateUpdated;
                            // Stays MinValue outside the AktualizujImport_CzasNewer mode, and then
                            // the skip test below is never evaluated.
                            DateTime najstMod = DateTime.MinValue; //data ostatniej modyfikacji zaktualizowanego produktu

                            if (eLinker_ParametryTowarow.RodzajSynchronizacjiTw == ERodzajSynchroTowarow.AktualizujImport_CzasNewer)
                            {
                                // MinValue means the ERP has no modification date for this
                                // product. The log then shows "Brak", and the three-minute test
                                // lets the product through.
                                najstMod = NexoHelper.Towary.NajstarszaDataModyfikacji(lProduct.ProductData);
                                if (najstMod.CompareTo(DateTime.MinValue) == 0)
                                {
                                    shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Ostatnia aktualizacja/import " + nazwa + ": Brak", ERodzajInfo.Serwis));
                                }
                                else
                                {
                                    shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Ostatnia modyfikacja " + nazwa + " na sklepie: " + pdataM + ", w nexo: " + najstMod, ERodzajInfo.Serwis));
                                }
                            }

                            // Tylko w trybie "tylko zmienione" produkt jest pomijany; trzy minuty tolerancji:
                            // zmiana w sklepie musi być późniejsza niż 3 minuty po zmianie w nexo.
                            if (eLinker_ParametryTowarow.RodzajSynchronizacjiTw != ERodzajSynchroTowarow.AktualizujImport_CzasNewer || pdataM > najstMod.AddMinutes(3))
                            {
                                // Example of the test above: the ERP changed at 10:00 and the shop
                                // at 10:02, so 10:02 > 10:03 is false and the product is skipped.
                                // A shop change at 10:04 would be imported.
                                subProductIdx = 0;
                                subProductSum = lProduct.Combinations.Count;
                                // Licznik obejmuje też pominięte produkty, więc DEMO kończy po 10 ID.
                                if (UstawieniaGlobalne.Demo && productIdx >= 10)
                                {
                                    // The break skips the Dispose after this block, so the product
                                    // is disposed here first.
                                    shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Wersja DEMO, więc zatrzymanie po 10 produktach", ERodzajInfo.Ostrzezenie));
                                    lProduct.Dispose();
                                    break;
                                }

                                // Import errors for this product are caught here, so lProduct is
                                // still disposed below.
                                try
                                {
                                    opisPrac = "Import do Subiekta " + nazwa;
                                    shoperToErpWorker.ReportProgress(1);

                                    lProduct.ProductData = KonwerterTw_ErpShop.KonwertujDlaERP(lProduct.ProductData);
                                    for (int i = 0; i < lProduct.Combinations.Count; i++)
                                    {
                                        lProduct.Combinations[i].ProductData = KonwerterTw_ErpShop.KonwertujDlaERP(lProduct.Combinations[i].ProductData);
                                    }

                                    if (lProduct.Combinations.Count > 0)
                                    {
                                        // Kod kreskowy wspólny z wariantem zostaje tylko na wariancie.
                                        if (lProduct.ProductData.BarCodes.Count > 0 && lProduct.ProductData.BarCodes.First().ToString() != "")
                                        {
                                            // Only the first barcode of each variant is compared.
                                            // Example: base "A" and variants "A" and "B" give a
                                            // cleared base barcode list, while variants "B" and
                                            // "C" keep it.
                                            string bKodBaza = lProduct.ProductData.BarCodes.First();
                                            if (lProduct.Combinations.Select(c => c.ProductData.BarCodes.FirstOrDefault()).ToList().Contains(bKodBaza))
                                            {
                                                lProduct.ProductData.BarCodes.Clear();
                                            }
                                        }
                                    }

                                    // The base product is sent first. Its ERP id, or -1, is
                                    // written back before the variants and the model use lProduct.
                                    lProduct.ProductData.ErpID = WyslijTowarDoNexo(lProduct.ProductData, product);

                                    foreach (LinkerProductCombination combination in lProduct.Combinations)
                                    {
                                        // A cancel stops between variants, and the check after
                                        // this loop then skips building the model.
                                        if (shoperToErpWorker.CancellationPending)
                                            break;

                                        // subProductIdx counts variants already sent, so the DEMO
                                        // mode stops after 10 variants of one product.
                                        if (UstawieniaGlobalne.Demo && subProductIdx >= 10)
                                        {
                                            shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Wersja DEMO, więc zatrzymano po 10 produktach", ERodzajInfo.Ostrzezenie));
                                            break;
                                        }

                                        // The pre-increment makes the text count from 1 and moves
                                        // subProductIdx before worker_ProgressChanged computes the
                                        // variant bar.
                                        opisPrac = "Import do Subiekta " + nazwa + " w wariancie " + ++subProductIdx;
                                        shoperToErpWorker.ReportProgress(1);

                                        // Every variant goes through WyslijTowarDoNexo with the
                                        // same shop product, so each gets rules and link rows from
                                        // the same categories.
                                        combination.ProductData.ErpID = WyslijTowarDoNexo(combination.ProductData, product);
                                    }

                                    // The model is built only for products with variants and only
                                    // when the run was not cancelled.
                                    if (!shoperToErpWorker.CancellationPending && lProduct.Combinations.Count > 0)
                                    {
                                        NexoHelper.Towary.DodajAktualizujModel(lProduct);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any message containing "notfound", in any letter case, gets
                                    // a fixed text saying the data no longer exists in the shop.
                                    if (ex.Message.ToLower().Contains("notfound"))
                                    {
                                        shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Błąd: wymagane dane już nie istnieją w bazie sklepu", ERodzajInfo.Blad));
                                    }
                                    else
                                    {
                                        shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Błąd: " + ex.Message, ERodzajInfo.Blad));
                                    }
                                }
                            }
                            // Reached for both imported and skipped products.
                            lProduct.Dispose();
                        }
                        else
                            throw new SystemException("Nie udało się pobrać towaru ze sklepu o id: " + item);
                    }
                    catch (Exception ex)
                    {
                        // This catches fetch failures and errors thrown outside the import try,
                        // such as conversion or logging errors.
                        shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Błąd: " + ex.Message, ERodzajInfo.Blad));
                    }

                    // Skipped and failed ids advance the counter too, which is what the DEMO limit
                    // above counts.
                    productIdx++;
                    shoperToErpWorker.ReportProgress(1);
                    // Unlike the ERP-to-shop loop, this one checks for a cancel after each id,
                    // once that id is done.
                    if (shoperToErpWorker.CancellationPending)
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only errors from the setup before the loop, such as fetching the id list or
                // clearing links, reach here.
                shoperToErpWorker.ReportProgress(1, new WiadomoscLoga(ex.Message, ERodzajInfo.Error));
            }
        }

        /// <summary>
        /// The same completion steps as the other direction, with the logs saved through
        /// Zapisz_Prod_ShopToErp.
        /// </summary>
        private void shoperToErpWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                FunkcjeUI.DodajLogListBox(listBoxLogi, new WiadomoscLoga(e.Error.Message, ERodzajInfo.Blad), ETypyLogow.TW_ShopToErp);

            OdlaczPomocnikow();
            ZakonczUI(shoperSubiektButtonPrzed, shoperSubiektButtonPo);
            FunkcjeUI.DodajLogListBox(listBoxLogi, new WiadomoscLoga("ZAKOŃCZONO", ERodzajInfo.Success), ETypyLogow.TW_ShopToErp);
            // The save is not awaited, so the handler returns before the log is written.
            Logs.Zapisz_Prod_ShopToErp(listBoxLogi.Items).ConfigureAwait(false);
        }

        /// <summary>
        /// Aktualizuje pasujący towar nexo albo dodaje nowy, dopisuje cechy/grupy/pola własne wg powiązań
        /// kategorii i zapisuje powiązanie. Zwraca ID towaru w nexo albo -1.
        /// </summary>
        private int WyslijTowarDoNexo(LinkerProductBase preProduct, products p)
        {
            // A positive result is the id of a matching ERP item to update; anything else leads to
            // adding a new one.
            int assortID = NexoHelper.Towary.CzyIstniejeAsor(preProduct);

            if (assortID > 0)
            {
                // A failed update becomes -1, so no attributes, groups or links are written for
                // it.
                if (!AktualizujTowarNexo(assortID, preProduct))
                {
                    assortID = -1;
                }
            }
            else
            {
                // DodajTowarDoNexo returns the new id, or a value of 0 or less when adding fails.
                assortID = DodajTowarDoNexo(preProduct);
            }

            if (assortID > 0)
            {
                // Reguły powiązań dla każdej kategorii sklepu, do której należy produkt.
                List<PowiazanieUstawienie> po = new List<PowiazanieUstawienie>();
                // KategorieProduktu removes duplicate categories, so the rules of one category are
                // not gathered twice.
                foreach (int idK in KategorieProduktu(p))
                {
                    po.AddRange(UstawieniaGlobalne.db.PowiazaniaUstawienia.Where(pu => pu.ID_KatSklep == idK).ToList());
                }
                List<int> idKategoriiDodane = new List<int>();
                // Rodzaj is compared as text: "Cecha", "Grupa", or "PW" followed by one digit from
                // 1 to 8. Example: "PW3" gives field number '3' - '0' = 3. Values such as "PW9" or
                // "Kategoria" are ignored.
                foreach (var dodacPow in po)
                {
                    if (dodacPow.Rodzaj == "Cecha") NexoHelper.Towary.DodajCecheDoTowaru(assortID, dodacPow.Wartosc_Nazwa);
                    if (dodacPow.Rodzaj == "Grupa") NexoHelper.Towary.DodajGrupeDoTowaru(assortID, dodacPow.Wartosc_Nazwa);
                    if (dodacPow.Rodzaj != null && dodacPow.Rodzaj.Length == 3 && dodacPow.Rodzaj.StartsWith("PW") && dodacPow.Rodzaj[2] >= '1' && dodacPow.Rodzaj[2] <= '8')
                        NexoHelper.Towary.DodajWartoscPwTowaru(assortID, dodacPow.Rodzaj[2] - '0', dodacPow.Wartosc_Nazwa);
                    // The category id is added once per rule, not once per category.
                    idKategoriiDodane.Add(dodacPow.ID_KatSklep);
                }
                // When no category of the product has rules, the list is empty, and the method
                // falls back to the product's main category.
                DodajInfoOSynchronizacji_SdoE(p, assortID, idKategoriiDodane, preProduct.ShopAtributeID);
            }

            return assortID;
        }

        /// <summary>
        /// Kategorie sklepu produktu: główna i dodatkowe, bez powtórzeń.
        /// </summary>
        private List<int> KategorieProduktu(products p)
        {
            // Example: category_id 5 and categories [5, 7] give [5, 7]; no main category and null
            // categories give an empty list.
            List<int> idKategorii = new List<int>();
            if (p.category_id.HasValue)
                idKategorii.Add(p.category_id.Value);
            if (p.categories != null)
                idKategorii.AddRange(p.categories);
            return idKategorii.Distinct().ToList();
        }

        private int DodajTowarDoNexo(LinkerProductBase preProduct)
        {
            // Ostrzeżenia i błędy są we wspólnym stanie NexoHelper.Towary, więc czytamy je od razu.
            int assortID = NexoHelper.Towary.Dodaj(preProduct);

            // A positive id with no warning text is logged as Serwis, a positive id with warnings
            // as Ostrzezenie, and anything else as Blad with the error text.
            if (assortID > 0 && NexoHelper.Towary.warningiOperacji == "")
            {
                shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Dodano do NEXO " + preProduct.Name + "(" + preProduct.Reference + ")", ERodzajInfo.Serwis));
            }
            else if (assortID > 0)
            {
                shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Dodano do NEXO " + preProduct.Name + "(" + preProduct.Reference + "): " + NexoHelper.Towary.warningiOperacji, ERodzajInfo.Ostrzezenie));
            }
            else
            {
                shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Nie dodano do NEXO " + preProduct.Name + "(" + preProduct.Reference + "): " + NexoHelper.Towary.erroryOperacji, ERodzajInfo.Blad));
            }

            return assortID;
        }

        private bool AktualizujTowarNexo(int idAsortymentu, LinkerProductBase preProduct)
        {
            // Same three-way logging as DodajTowarDoNexo, based on the bool result and the shared
            // warning and error text.
            bool wynik = NexoHelper.Towary.Aktualizuj(idAsortymentu, preProduct);

            if (wynik)
            {
                if (NexoHelper.Towary.warningiOperacji == "")
                {
                    shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Zaktualizowano w NEXO " + preProduct.Name + "(" + preProduct.Reference + ")", ERodzajInfo.Serwis));
                }
                else
                {
                    shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Zaktualizowano w NEXO " + preProduct.Name + "(" + preProduct.Reference + "): " + NexoHelper.Towary.warningiOperacji, ERodzajInfo.Ostrzezenie));
                }
            }
            else
            {
                shoperToErpWorker.ReportProgress(1, new WiadomoscLoga("Błąd aktualizacji w NEXO " + preProduct.Name + "(" + preProduct.Reference + "): " + NexoHelper.Towary.erroryOperacji, ERodzajInfo.Blad));
            }

            return wynik;
        }

        /// <summary>
        /// Tworzy lub aktualizuje powiązanie towaru (OstatnieSyncSdoE) dla każdej kategorii z reguł;
        /// bez reguł - jedno z kategorią główną produktu (istniejące jest aktualizowane).
        /// </summary>
        private void DodajInfoOSynchronizacji_SdoE(products p, int idTw, List<int> idKatPowinno, int idKombinacji = 0)
        {
            // The main shop category, or -1 when the product has none.
            int idKatJest = p.category_id ?? -1;

            if (idKatPowinno.Count > 0)
            {
                for (int catIdx = 0; catIdx < idKatPowinno.Count; catIdx++)
                {
                    bool aktualizacja = true;

                    int idKat = idKatPowinno[catIdx];
                    // Rows are looked up in order: shop id, ERP id and category; then ERP id and
                    // category; then ERP id with a category outside the list; then a new row.
                    // Example: list [3, 8] and one row in category 5 give that row rewritten to 3,
                    // and then a new row for 8.
                    var powiazanie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_Sklep == p.product_id && pow.ID_TW_ERP == idTw && pow.ID_Kat_Powinno == idKat).FirstOrDefault();
                    if (powiazanie == null)
                    {
                        powiazanie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTw && pow.ID_Kat_Powinno == idKat).FirstOrDefault();
                    }
                    if (powiazanie == null)
                    {
                        // Tylko powiązanie z kategorią spoza listy, aby nie przejąć wiersza innej kategorii.
                        powiazanie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTw && !idKatPowinno.Contains(pow.ID_Kat_Powinno)).FirstOrDefault();
                    }
                    if (powiazanie == null)
                    {
                        powiazanie = new Powiazanie();
                        aktualizacja = false;
                    }

                    // Every key field is overwritten, so a reused row is moved to this product,
                    // shop id and category.
                    powiazanie.ID_Kat_Jest = idKatJest;
                    powiazanie.ID_TW_ERP = idTw;
                    powiazanie.ID_TW_Sklep = p.product_id;
                    if (idKombinacji > 0)
                        powiazanie.ID_TW_Sklep_Komb = idKombinacji;
                    powiazanie.ID_Kat_Powinno = idKat;
                    powiazanie.OstatnieSyncSdoE_Status = true;
                    powiazanie.OstatnieSyncSdoE = DateTime.Now;

                    if (aktualizacja)
                    {
                        UstawieniaGlobalne.db.Entry(powiazanie).State = EntityState.Modified;
                    }
                    else
                    {
                        UstawieniaGlobalne.db.Powiazania.Add(powiazanie);
                    }
                    // Saving inside the loop makes the earlier rows visible to the next category's
                    // queries, as in the [3, 8] example.
                    UstawieniaGlobalne.db.SaveChanges();
                }
            }
            else
            {
                bool aktualizacja = true;
                // Only an exact match on shop id, ERP id and main category is reused here.
                var powiazanie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_Sklep == p.product_id && pow.ID_TW_ERP == idTw && pow.ID_Kat_Powinno == idKatJest).FirstOrDefault();
                if (powiazanie == null)
                {
                    powiazanie = new Powiazanie();
                    aktualizacja = false;
                }
                powiazanie.ID_Kat_Jest = idKatJest;
                powiazanie.ID_TW_ERP = idTw;
                powiazanie.ID_TW_Sklep = p.product_id;
                if (idKombinacji > 0)
                    powiazanie.ID_TW_Sklep_Komb = idKombinacji;
                powiazanie.ID_Kat_Powinno = idKatJest;
                powiazanie.OstatnieSyncSdoE_Status = true;
                powiazanie.OstatnieSyncSdoE = DateTime.Now;

                // A reused row is tracked by the context after the query, so SaveChanges picks up
                // the changed fields without setting its state.
                if (!aktualizacja) UstawieniaGlobalne.db.Powiazania.Add(powiazanie);
                UstawieniaGlobalne.db.SaveChanges();
            }
        }

        #endregion

        #region UI

        /// <summary>
        /// Przekazuje worker pomocnikom sklepu i nexo oraz podpina odświeżanie postępu.
        /// </summary>
        private void PodlaczPomocnikow(BackgroundWorker worker)
        {
            // The same helper objects serve both workers, so each run points them at its own
            // worker. Every call adds one handler, and OdlaczPomocnikow removes one.
            UstawieniaGlobalne.ShoperHelper.Products.Worker = worker;
            UstawieniaGlobalne.ShoperHelper.Products.OnPostepPrac += GUI_OnPostepPrac;
            UstawieniaGlobalne.ShoperHelper.Executor.Worker = worker;
            UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac += GUI_OnPostepPrac;
            NexoHelper.Towary.Worker = worker;
            NexoHelper.Towary.OnPostepPracZOpisem += GUI_OnPostepPrac;
        }

        private void OdlaczPomocnikow()
        {
            try
            {
                // Any exception while removing handlers is ignored, so completion always goes on
                // to ZakonczUI.
                UstawieniaGlobalne.ShoperHelper.Products.OnPostepPrac -= GUI_OnPostepPrac;
                UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac -= GUI_OnPostepPrac;
                NexoHelper.Towary.OnPostepPracZOpisem -= GUI_OnPostepPrac;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started the worker, so the controls can
        /// be updated here directly.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Messages from erpToShoperWorker go to the ERP-to-shop log type, and every other
            // sender goes to the shop-to-ERP type.
            ETypyLogow typLogow = sender == erpToShoperWorker ? ETypyLogow.TW_ErpToShop : ETypyLogow.TW_ShopToErp;

            if (productSum > 0)
            {
                productsLabel.Content = "Synchronizacja: " + productIdx + "/" + productSum;
                productsProgressBar.Value = LinkFunctions.CalcPercent(productIdx, productSum);
            }
            // podprodukty = kombinacje
            if (subProductSum > 0)
            {
                // In the ERP-to-shop run subProductSum stays 0, so only GUI_OnPostepPrac moves
                // this bar.
                subProductsProgressBar.Value = LinkFunctions.CalcPercent(subProductIdx, subProductSum);
            }
            opisLabel.Content = opisPrac;

            // Only the reports that carry a WiadomoscLoga add a log line; the others just refresh
            // labels.
            WiadomoscLoga wiadomosc = e.UserState as WiadomoscLoga;
            if (wiadomosc != null)
            {
                FunkcjeUI.DodajLogListBox(listBoxLogi, wiadomosc, typLogow);
            }
            // The static pending message is added after the reported one and then cleared, so it
            // is logged once.
            if (wiadomoscLog != null)
            {
                FunkcjeUI.DodajLogListBox(listBoxLogi, wiadomoscLog, typLogow);
                wiadomoscLog = null;
            }

            // ZakonczUI sets syncStart to null, so the estimate updates only while a run is
            // active.
            if (syncStart != null)
            {
                labelEstymowanyCzas.Content = "Szacunkowy czas do końca: " + LinkFunctions.EstymowanyCzas(syncStart.Value, productIdx, productSum);
            }
        }

        /// <summary>
        /// Metoda wywoływana przez komponenty QuabeLia i ShoperSharp poprzez ich eventy; odświeża UI z wątku workera.
        /// </summary>
        private void GUI_OnPostepPrac(int idx, int suma, string opisPrac = null)
        {
            // Helper events call this from the worker thread, so UI changes are queued with
            // BeginInvoke, which does not wait. Any exception is ignored so that reporting can't
            // break the sync.
            try
            {
                if (suma > 0)
                {
                    // The bar update is queued at Normal priority, and the label update below at
                    // Render priority.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        subProductsProgressBar.Value = LinkFunctions.CalcPercent(idx, suma);
                    }));
                }

                if (opisPrac != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                    {
                        opisLabel.Content = opisPrac;
                    }));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Example with false and the ERP-to-shop panel: the mode group is disabled,
        /// subiektShoperButton stays enabled, shoperSubiektButton is disabled, "przed" is hidden
        /// and "po" shows ZATRZYMAJ. With true, everything is enabled and "przed" is shown again.
        /// </summary>
        private void UstawUI(bool statusObiektow, StackPanel przed, TextBlock po)
        {
            groupBoxRodzaj.IsEnabled = statusObiektow;
            subiektShoperButton.IsEnabled = statusObiektow || przed == subiektShoperButtonPrzed;
            shoperSubiektButton.IsEnabled = statusObiektow || przed == shoperSubiektButtonPrzed;
            // Przywraca tekst po zatrzymaniu, by kolejny start znów pokazał ZATRZYMAJ.
            po.Text = "ZATRZYMAJ";
            przed.Visibility = statusObiektow ? Visibility.Visible : Visibility.Hidden;
            po.Visibility = statusObiektow ? Visibility.Hidden : Visibility.Visible;
        }

        private void ZakonczUI(StackPanel przed, TextBlock po)
        {
            // Clearing syncStart stops the estimate, and ZablokujBaze is released here, after the
            // worker has finished.
            syncStart = null;
            labelEstymowanyCzas.Visibility = Visibility.Hidden;
            UstawieniaGlobalne.ZablokujBaze = false;
            UstawUI(true, przed, po);
            opisLabel.Content = "Zakończono";
            productsLabel.Content = "";
            productsProgressBar.Value = 0;
            subProductsProgressBar.Value = 0;
            // The variant counters are reset here because neither DoWork resets them at its start.
            subProductIdx = 0;
            subProductSum = 0;
        }

        private void buttonWyczyscLogi_Click(object sender, RoutedEventArgs e)
        {
            // Only the on-screen list is cleared; the logs already saved at the end of each run
            // stay as they are.
            listBoxLogi.Items.Clear();
        }

        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The license tax id, the shop base URL and the section name "Towary" are passed to
            // the window, which opens as a modal dialog.
            ZglosSugestieWindow zglosSugestieWindow = new ZglosSugestieWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "Towary");
            zglosSugestieWindow.ShowDialog();
        }

        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ZglosBladWindow window = new ZglosBladWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "Towary");
            window.ShowDialog();
        }

        /// <summary>
        /// Items that are not ListBoxItem make Cast throw, and like any clipboard error this is
        /// ignored.
        /// </summary>
        private void buttonKopiujLogi_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // kopiuj do schowka
                string[] tekstyLogow = listBoxLogi.Items.Cast<ListBoxItem>().Select(i => i.Content.ToString()).ToArray();
                Clipboard.SetText(String.Join(Environment.NewLine, tekstyLogow));
            }
            catch (Exception)
            { }
        }

        private void textBoxKatalogLogi_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The folder is created if needed before the shell opens it.
                Logs.SprawdzFolderLogow();
                // UseShellExecute makes the shell open the folder path with its default handler.
                Process.Start(new ProcessStartInfo(Logs.Path) { UseShellExecute = true });
            }
            catch (Exception)
            { }
        }

        #endregion
    }
}
