/*
 * Runs two background synchronisations for shop orders: importing shop orders into nexo as
 * customer-order documents, and pushing order statuses changed in nexo back to the shop. Settings
 * are read from the Ustawienia table into the controls, saved back in one transaction, and copied
 * into eLinker_ParametryZamowien by PobierzUstawieniaImportuZamowien just before each run starts.
 * Each run happens in a BackgroundWorker's DoWork on a pool thread, which writes static counters,
 * descriptions and pending log messages. The matching ProgressChanged handler reads and shows them
 * on the UI thread. The outcome of each imported order is stored in the Zamowienia table, and the
 * Smart mode and the re-import date check read those records on later runs.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;

using ShoperSharp;
using System.Data.Entity;
using System.Windows.Media.Animation;

namespace eLinker.Zamowienia
{
    /// <summary>
    /// Logika interakcji dla klasy Synchronizacja.xaml
    /// </summary>
    public partial class Synchronizacja : UserControl
    {
        /// <summary>
        /// Holds at most one pending import log message. DoWork assigns it and then calls
        /// ReportProgress. The ProgressChanged handler adds it to the log list and sets it back to
        /// null so it is shown only once.
        /// </summary>
        static WiadomoscLoga wiadomoscLog = null;
        static WiadomoscLoga wiadomoscLogStatusy = null;

        /// <summary>
        /// The number of orders handled so far and the total for the current import run.
        /// ProgressChanged turns them into the label text and the bar percentage. Both are static,
        /// so every instance of the control shares them.
        /// </summary>
        static int orderIdx = 0;
        static int ordersSum = 0;

        /// <summary>
        /// Row counters for the order being imported. They are reset before each order and advanced
        /// once per product row.
        /// </summary>
        static int rowOrderIdx = 0;
        static int rowsOrderSum = 0;

        /// <summary>
        /// The description shown in opisLabel on each import progress report. DoWork and
        /// PobierzZamowieniaDoImportu set it before a slow step, so the label names the step that
        /// is running.
        /// </summary>
        static string opisPrac = "";

        /// <summary>
        /// The counterparts of orderIdx, ordersSum and opisPrac for the status run.
        /// erpToShopWorker_DoWork writes them and erpToShopWorker_ProgressChanged reads them.
        /// </summary>
        static int orderStatusIdx = 0;
        static int orderStatusSum = 0;
        static string opisPracStatusy = "";


        /// <summary>
        /// True after the user changes a combo or checkbox while the control is visible. It becomes
        /// false after settings are loaded or saved successfully. While it is true, LadujUstawienia
        /// keeps the controls as they are unless forced, and the start buttons offer to save first.
        /// </summary>
        private bool edytowany = false;
        private List<ShoperSharp.Entities.products> produktyShoper;
        /// <summary>
        /// The names of the ZK custom fields read from nexo. They are the items of comboBoxPwAdvZK.
        /// </summary>
        private List<string> dostepnePwAdvZK;

        /// <summary>
        /// shopToErpWorker imports orders from the shop into nexo, and erpToShopWorker sends nexo
        /// statuses to the shop. Each one runs a single job at a time, and IsBusy is checked before
        /// every start.
        /// </summary>
        public BackgroundWorker shopToErpWorker = new BackgroundWorker();
        public BackgroundWorker erpToShopWorker = new BackgroundWorker();

        public Synchronizacja()
        {
            InitializeComponent();
            // Progress reporting and cancellation are switched on because both DoWork methods call
            // ReportProgress and check CancellationPending. With the flags off, ReportProgress and
            // CancelAsync throw InvalidOperationException.
            this.shopToErpWorker.DoWork += new DoWorkEventHandler(shopToErpWorker_DoWork);
            this.shopToErpWorker.ProgressChanged += new ProgressChangedEventHandler(shopToErpWorker_ProgressChanged);
            this.shopToErpWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(shopToErpWorker_RunWorkerCompleted);
            this.shopToErpWorker.WorkerSupportsCancellation = true;
            this.shopToErpWorker.WorkerReportsProgress = true;

            this.erpToShopWorker.DoWork += new DoWorkEventHandler(erpToShopWorker_DoWork);
            this.erpToShopWorker.ProgressChanged += new ProgressChangedEventHandler(erpToShopWorker_ProgressChanged);
            this.erpToShopWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(erpToShopWorker_RunWorkerCompleted);
            this.erpToShopWorker.WorkerSupportsCancellation = true;
            this.erpToShopWorker.WorkerReportsProgress = true;
            // Fills the help panel with the hints stored for the "Zamowienia" module.
            WskazowkiPomoc.PobierzPomoc(textBlockPomocy, "Zamowienia");
        }

        public void LadujUstawienia(bool odswiez = false)
        {
            // Reloads only when there are no unsaved edits or when odswiez is true. This way a
            // plain reload, such as the one after a failed save, leaves the user's edits in place.
            // Each nexo list is loaded in its own try, so one failing source shows a warning and
            // the other combos are still filled.
            if (!edytowany || odswiez)
            {
                try
                {
                    // ItemsSource is set to null first so the combo drops its old items and binds
                    // again, even when the helper returns the same list instance.
                    comboBoxMagazyn.ItemsSource = null;
                    comboBoxMagazyn.ItemsSource = QuabeLia.NexoHelper.LadujMagazyny();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Błąd przy pobieraniu magazynów z nexo:\n\n" + e.Message, "Błąd wczytywania z nexo", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                try
                {
                    comboBoxKategoria.ItemsSource = null;
                    comboBoxKategoria.ItemsSource = QuabeLia.NexoHelper.LadujKategorieDokumentow();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Błąd przy pobieraniu kategorii z nexo:\n\n" + e.Message, "Błąd wczytywania z nexo", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                try
                {
                    comboBoxStatus.ItemsSource = null;
                    comboBoxStatus.ItemsSource = QuabeLia.NexoHelper.MozliweStatusyZK();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Błąd przy pobieraniu kategorii z nexo:\n\n" + e.Message, "Błąd wczytywania z nexo", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                try
                {
                    dostepnePwAdvZK = QuabeLia.NexoPwAdvManager.PobierzPwAdvZK();
                    comboBoxPwAdvZK.ItemsSource = null;
                    comboBoxPwAdvZK.ItemsSource = dostepnePwAdvZK;
                }
                catch (Exception e)
                {
                    MessageBox.Show("Błąd przy pobieraniu pól własnych ZK z nexo:\n\n" + e.Message, "Błąd wczytywania z nexo", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                try
                {
                    // The start ID is copied only when a value is stored. Otherwise the text box
                    // keeps whatever it already holds.
                    if(UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa == "ZAM_ID_OD").Select(u => u.Wartosc).FirstOrDefault() != null)
                    {
                        idZamOdTextBox.Text = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa == "ZAM_ID_OD").Select(u => u.Wartosc).FirstOrDefault();
                    }
                    // The stored text is set as SelectedItem, so a selection appears only when an
                    // item in the loaded list equals it. If none matches, nothing is selected, and
                    // a later start fails in PobierzUstawieniaImportuZamowien with "Nie wybrano
                    // magazynu" or "Nie wybrano kategorii".
                    comboBoxMagazyn.SelectedItem = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa == "ZAM_MAGAZYN").Select(u => u.Wartosc).FirstOrDefault();
                    comboBoxKategoria.SelectedItem = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa == "ZAM_KATEGORIA").Select(u => u.Wartosc).FirstOrDefault();
                    // With no ZAM_STATUS row, the first status in the list becomes the default.
                    // Otherwise the stored name is selected in the same way as the warehouse.
                    if(UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa == "ZAM_STATUS").Select(u => u.Wartosc).FirstOrDefault() == null)
                    {
                        comboBoxStatus.SelectedIndex = 0;
                    }
                    else
                    {
                        comboBoxStatus.SelectedItem = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa == "ZAM_STATUS").Select(u => u.Wartosc).FirstOrDefault();
                    }

                    // Flags are stored as "1" or "0". Any other value, and a missing row, leave
                    // the checkbox unchecked.
                    string autoDodajTw = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa == "ZAM_AUTO_DOD_TW").Select(u => u.Wartosc).FirstOrDefault();
                    if (autoDodajTw != null && autoDodajTw == "1") checkBoxDodajBrakujaceTw.IsChecked = true;
                    else checkBoxDodajBrakujaceTw.IsChecked = false;

                    string pominBledneWczesniej = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa == "ZAM_POMIN_BLEDNE").Select(u => u.Wartosc).FirstOrDefault();
                    if (pominBledneWczesniej != null && pominBledneWczesniej == "1") checBoxPominBledne.IsChecked = true;
                    else checBoxPominBledne.IsChecked = false;

                    // The combo is editable, so the saved name is restored as text.
                    comboBoxPwAdvZK.Text = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa == "ZAM_PW_ADV_STATUSY").Select(u => u.Wartosc).FirstOrDefault() ?? "";
                }
                catch (Exception e)
                {
                    MessageBox.Show("Błąd przy wczytywaniu ustawień synchronizacji zamówień:\n\n" + e.Message, "Błąd wczytywania ustawień", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                // Setting SelectedItem and IsChecked above fires Combo_SelectionChanged and
                // CheckBox_CheckChanged. While the control is visible, those set edytowany to
                // true, so it is cleared here after loading.
                edytowany = false;
            }
        }

        //Pobieranie zamówień

        public void buttonPobierzZamowienia_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same button starts and stops the import. When the worker is idle, a click
                // starts it. When it is busy, a click requests cancellation. A null sender means a
                // call from code, and then every message box is skipped, so a failed check just
                // returns quietly.
                if (!this.shopToErpWorker.IsBusy)
                {
                    // Without a configured and running nexo sphere, nothing can be written to
                    // nexo, so the run does not start.
                    if (!UstawieniaGlobalne.NexoDostosowane || !QuabeLia.NexoHelper.CzySferaUruchomiona())
                    {
                        if (sender != null) MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    if (UstawieniaGlobalne.StatusPolaczeniaShoper == EStatusPolaczeniaShoper.Polaczony)
                    {
                        bool wyjdz = false;
                        // The prompt appears only for a user click with unsaved edits. Yes saves
                        // first, Cancel aborts, and No goes on. The run always uses the current
                        // control values, because PobierzUstawieniaImportuZamowien reads the
                        // controls and not the database.
                        if (edytowany && sender != null)
                        {
                            MessageBoxResult result = MessageBox.Show("Zmieniono ustawienia, ale ich nie zapisano. Czy zapisać te ustawienia przed synchronizacją?", "Czy zapisać ustawienia?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                            if (result == MessageBoxResult.Yes) zapiszButton_Click(null, null);
                            else if (result == MessageBoxResult.Cancel) wyjdz = true;
                        }

                        if (!wyjdz)
                        {
                            if (UstawieniaGlobalne.eLinkerZainstalowany)
                            {
                                try
                                {
                                    // Missing warehouse or category selections throw here. The
                                    // rethrow goes to the outer catch, which shows the error, so
                                    // the worker is never started.
                                    this.PobierzUstawieniaImportuZamowien();
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Błąd podczas pobierania ustawień importu zamówień: " + ex.Message);
                                }

                                // Swaps the start button for the stop button and disables the left
                                // panel before the worker starts. RunWorkerCompleted reverses
                                // this.
                                this.UstawUI(false, this.buttonPobierzZamowienia.Name);
                                UstawieniaGlobalne.CzyWaznaLicencja();

                                // IsBusy is checked again because RunWorkerAsync throws
                                // InvalidOperationException on a worker that is still running.
                                if (!this.shopToErpWorker.IsBusy)
                                    this.shopToErpWorker.RunWorkerAsync();

                                this.tabItemSklepNexo.IsSelected = true;
                            }
                            else
                            {
                                if (sender != null) MessageBox.Show("Baza eLinkera nie jest zainstalowana. Przejdź do sekcji Start i zainstaluj bazę eLinkera (punkt 4.).", "Brak bazy eLinkera", MessageBoxButton.OK, MessageBoxImage.Stop);
                            }
                        }
                    }
                    else
                    {
                        if (sender != null) MessageBox.Show("Nie połączono ze sklepem. Ustaw połączenie z API sklepu w zakładce Start.");
                    }
                }
                else
                {
                    // A cancel request is only a flag. DoWork checks CancellationPending between
                    // steps, so the run stops at the next check. The "stopping" text stays until
                    // RunWorkerCompleted resets it.
                    if (sender != null && this.buttonPobierzZamPo.Visibility == Visibility.Visible)
                    {
                        this.shopToErpWorker.CancelAsync();
                        this.buttonPobierzZamPo.Text = "Zatrzymywanie...";
                    }
                    else if (sender != null)
                    {
                        MessageBox.Show("Synchronizacja zamówień nadal trwa lub wątek jeszcze nie zakończył się poprawnie. Jeżeli problem będzie występował nadal, uruchom ponownie program.");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd:\n\n" + ex.Message, "Wystąpił błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void shopToErpWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread, so the UI is touched only through ReportProgress and the
            // dispatcher calls in GUI_OnPostepPrac. ZablokujBaze stays true for the whole run and
            // is cleared in RunWorkerCompleted, which fires after DoWork ends, including after an
            // exception.
            opisPrac = "Pobieranie ustawień synchronizacji...";
            shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Rozpoczęto import zamówień Shoper -> Subiekt nexo", ERodzajInfo.Success));
            UstawieniaGlobalne.ZablokujBaze = true;
            try
            {
                // Removing the handler before adding it keeps exactly one subscription, however
                // many runs the control has started. The Worker properties let the helpers report
                // and check cancellation on this worker.
                UstawieniaGlobalne.ShoperHelper.Orders.OnPostepPrac -= GUI_OnPostepPrac;
                UstawieniaGlobalne.ShoperHelper.Orders.OnPostepPrac += GUI_OnPostepPrac;
                UstawieniaGlobalne.ShoperHelper.Orders.Worker = shopToErpWorker;
                UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac -= GUI_OnPostepPrac;
                UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac += GUI_OnPostepPrac;
                UstawieniaGlobalne.ShoperHelper.Executor.Worker = shopToErpWorker;
                QuabeLia.NexoHelper.Zamowienia.OnPostepPracZOpisem -= GUI_OnPostepPrac;
                QuabeLia.NexoHelper.Zamowienia.OnPostepPracZOpisem += GUI_OnPostepPrac;
                QuabeLia.NexoHelper.Zamowienia.Worker = shopToErpWorker;

                // The order sync settings and the product sync schema, built with nexo's price
                // names, are loaded before any order is read. The import condition and the
                // product-adding path depend on them.
                BazaHelper.PobierzUstawieniaSyncZamowien();
                BazaHelper.PobierzSchematSyncTowarow(QuabeLia.NexoHelper.Towary.PobierzNazwyCen());

                //Pobranie zamówień z Shopera wg ustawień i zaznaczonego trybu synchronizacji
                List<ShoperSharp.Entities.orders> zamowienia = PobierzZamowieniaDoImportu();

                // The shop's statuses are read first. Their list is then passed to ImportujFlagi,
                // so PrzypiszFlage can later match an order's status name to a nexo flag.
                UstawieniaGlobalne.ShoperHelper.Orders.StatusesManager.GetAll();

                QuabeLia.NexoHelper.Zamowienia.ImportujFlagi(UstawieniaGlobalne.ShoperHelper.Orders.PobierzLinkerStatusyZamowien());

                // The totals are set only once the order list is known, so the progress bar counts
                // against the real number of orders.
                ordersSum = zamowienia.Count;
                orderIdx = 0;

                shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Ilość zamówień do synchronizacji: " + zamowienia.Count.ToString(), ERodzajInfo.Info));
                int licznikZamOk = 0;
                for (int i = 0; i < zamowienia.Count; i++)
                {
                    // In demo mode the run stops after five orders have gone through the import
                    // branch. Orders discarded for having no matching rows count too, because
                    // licznikZamOk is raised for them as well.
                    if (UstawieniaGlobalne.Demo && licznikZamOk >= 5)
                    {
                        shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Wersja DEMO, więc zatrzymanie po 5 zamówieniach", ERodzajInfo.Warning));
                        break;
                    }
                    // Every failure inside this try becomes one error log line for this order, and
                    // the loop moves on to the next order. A thrown order skips
                    // DodajInfoOSynchronizacji_SdoE, so no record is written for it in this run.
                    try
                    {
                        // Stays -1 unless the order reaches saving. It becomes 0 when the order
                        // had no matching rows, or the id that Zapisz returns. Only a value above
                        // 0 gives a successful SyncSdoE_Status.
                        int idNexo = -1;

                        //pobranie zamówienia ze sklepu
                        ShoperSharp.Entities.orders preZamShop = null;
                        try
                        {
                            // Each order is read again from the shop by its id. A failure is
                            // rethrown with the id so the log names the order.
                            preZamShop = UstawieniaGlobalne.ShoperHelper.Orders.OrdersManager.Get(zamowienia[i].order_id);
                        }
                        catch (Exception e2)
                        {
                            throw new Exception("Nie udało się pobrać zamówienia " + zamowienia[i].order_id.ToString() + ": " + e2.Message);
                        }

                        //Sprawdzenie czy nie istnieje już takie zamówienie w nexo w wybranym magazynie i typie dokumentu
                        string sygnaturaIstniejacego = QuabeLia.NexoHelper.Zamowienia.CzyIstnieje(preZamShop.order_id.ToString());
                        // A non-empty signature means nexo already has an order with this shop id
                        // in the chosen warehouse and document type. Throwing logs that signature
                        // and skips the order, so no duplicate is written.
                        if (!string.IsNullOrWhiteSpace(sygnaturaIstniejacego))
                        {
                            throw new Exception("Istnieje już zamówienie z tym ID na tym magazynie: " + sygnaturaIstniejacego);
                        }

                        // This break sits inside a try, not a loop, so it leaves the for loop over
                        // orders and ends the run.
                        if (shopToErpWorker.CancellationPending) break;

                        //import, sprawdzenie czy zamowienie wymagało modyfikacji
                        DateTime dateConfirm = DateTime.MinValue;
                        // TryParse sets dateConfirm to DateTime.MinValue when confirm_date is
                        // empty or cannot be parsed. Then only the order date can pass the check
                        // below.
                        DateTime.TryParse(preZamShop.confirm_date, out dateConfirm);
                        DateTime dataOstatniejAktualizacji = PobierzDateOstatniejAktualizacji(preZamShop);
                        // The order is imported when it was created or confirmed after the
                        // reference time dataOstatniejAktualizacji, or when products are synced in
                        // AktualizujImportuj_Wszystkie mode. Otherwise nothing is written to nexo
                        // for it.
                        if ((preZamShop.date > dataOstatniejAktualizacji || dateConfirm > dataOstatniejAktualizacji ||
                            eLinker_ParametryTowarow.RodzajSynchronizacjiTw == ERodzajSynchroTowarow.AktualizujImportuj_Wszystkie))
                        {
                            rowOrderIdx = 0;
                            opisPrac = "Pobieranie zamówienia ID: " + preZamShop.order_id.ToString() + "...";
                            shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Pobieranie zamówienia ID: " + preZamShop.order_id.ToString(), ERodzajInfo.Info));
                            //Pobranie zamówienia z Shoper
                            LinkerObjects.LinkerOrder zamowienie = null;
                            try
                            {
                                // Like the check above, this break leaves the whole order loop.
                                if (shopToErpWorker.CancellationPending) break;
                                zamowienie = UstawieniaGlobalne.ShoperHelper.Orders.PobierzZamowienie(preZamShop);
                                shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Pobrano dane zamówienia z Shopera", ERodzajInfo.Info));
                            }
                            catch (Exception e2)
                            {
                                // A shop error whose text contains "NotFound" is reworded to say
                                // required data is missing. Any other error keeps its own message.
                                if (e2.Message.Contains("NotFound")) throw new Exception("Błąd przy pobieraniu danych o zamówieniu " + preZamShop.order_id.ToString() + ":  Brak wymaganych danych w bazie Shopera");
                                else throw new Exception("Błąd przy pobieraniu danych o zamówieniu " + preZamShop.order_id.ToString() + ": " + e2.Message);
                            }

                            //Dostosowanie zamówienia pod nexo
                            try
                            {
                                if (shopToErpWorker.CancellationPending) break;
                                // Prepares a new customer-order document from the shop order. The
                                // calls that follow, such as DodajPozycje, PrzypiszFlage and
                                // UstawStatusZK, act on it until Zapisz or Skasuj.
                                QuabeLia.NexoHelper.Zamowienia.Przygotuj(zamowienie, QuabeLia.ERodzajDokumentu.ZamowienieOdbiorcy);
                                shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Przygotowano zamówienie pod nexo", ERodzajInfo.Info));
                            }
                            catch (Exception e2)
                            {
                                throw new Exception("Błąd podczas dostosowywania zamówienia do nexo: " + e2.Message);
                            }

                            rowOrderIdx = 0;
                            rowsOrderSum = zamowienie.Products.Count;

                            foreach (LinkerObjects.LinkerOrderRow wierszZamowienia in zamowienie.Products)
                            {
                                //gdy koszt dostawy równa się kwocie zapłaconej, pozycje mają wartość 0
                                if(zamowienie.CarrierCostsBrutto == zamowienie.TotalPaidBrutto)
                                {
                                    // When the shipping cost equals the amount paid, every product
                                    // line gets a price of 0, so the document's value is the
                                    // shipping line alone. For example, 15.00 shipping and 15.00
                                    // paid makes all rows 0.00.
                                    wierszZamowienia.UnitPriceBrutto_WithDiscount = 0;
                                    wierszZamowienia.UnitPriceNetto_WithDiscount = 0;
                                }

                                int idNexoTW;

                                if (shopToErpWorker.CancellationPending) break;

                                // A positive result is the id of the nexo product matched to the
                                // shop product. Any other value means no match.
                                idNexoTW = QuabeLia.NexoHelper.Towary.CzyIstnieje(wierszZamowienia.Product);

                                //Jeżeli towar istnieje, dodaj do zamówienia
                                if (idNexoTW > 0)
                                {
                                    try
                                    {
                                        // A row that cannot be added aborts the whole order. The
                                        // rethrow names the product's code and name.
                                        QuabeLia.NexoHelper.Zamowienia.DodajPozycje(idNexoTW, wierszZamowienia);
                                    }
                                    catch (Exception e3)
                                    {
                                        throw new Exception("Błąd podczas dodawania pozycji [" + wierszZamowienia.Product.Reference + "] " + wierszZamowienia.Product.Name + ": " + e3.Message);
                                    }
                                }
                                else
                                {
                                    //Jeżeli nie znaleziono towaru to:
                                    if (eLinker_ParametryZamowien.DodajBrakujaceTowary)
                                    {
                                        // With adding missing products switched on, the product is
                                        // created in nexo from the shop's data. If it still has no
                                        // id, the row is logged as an error, left out, and the
                                        // order continues.
                                        idNexoTW = DodajTowar(wierszZamowienia);
                                        if (idNexoTW > 0)
                                        {
                                            if (shopToErpWorker.CancellationPending) break;
                                            QuabeLia.NexoHelper.Zamowienia.DodajPozycje(idNexoTW, wierszZamowienia);
                                        }
                                        else shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Nie dodano pozycji do zamówienia: [" + wierszZamowienia.Product.Reference + "] " + wierszZamowienia.Product.Name, ERodzajInfo.Error));
                                    }
                                    else shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Nie dodano pozycji: [" + wierszZamowienia.Product.Reference + "] " + wierszZamowienia.Product.Name + " - brak towaru w Subiekcie", ERodzajInfo.Warning));
                                }
                                // After each row the counter moves on, and an empty ReportProgress
                                // refreshes the labels and bars.
                                rowOrderIdx++;
                                shopToErpWorker.ReportProgress(1);
                                // The break here and the one above leave only the row loop. The
                                // check after the loop is what leaves the order loop.
                                if (shopToErpWorker.CancellationPending) break;
                            }

                            // This check comes before anything about the order is saved. A run
                            // cancelled during the row loop ends here without calling Zapisz.
                            if (shopToErpWorker.CancellationPending) break;

                            //Zapis zamówienia
                            if (QuabeLia.NexoHelper.Zamowienia.IlePozycji() == 0)
                            {
                                // A document with no rows is discarded instead of saved. With
                                // idNexo at 0, the order is recorded as not synced.
                                QuabeLia.NexoHelper.Zamowienia.Skasuj();
                                shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Zamówienie nie zawierało żadnych zgodnych towarów", ERodzajInfo.Warning));
                                idNexo = 0;
                            }
                            else
                            {
                                //dodawanie usługi transportu
                                if (!string.IsNullOrWhiteSpace(zamowienie.Carrier))
                                {
                                    // The shipping line is considered only when the order has a
                                    // carrier name. DodajUslugeTransportu also skips it when the
                                    // net cost is not above zero.
                                    DodajUslugeTransportu(zamowienie.Carrier, zamowienie.CarrierCostsNetto, zamowienie.CarrierCostsBrutto);
                                }

                                try
                                {
                                    // The flag is set by the shop status name. A failure is only a
                                    // warning, and the order is still saved.
                                    QuabeLia.NexoHelper.Zamowienia.PrzypiszFlage(
                                        UstawieniaGlobalne.ShoperHelper.Orders.PobierzNazweStatusu(preZamShop.status_id)
                                        );
                                }
                                catch (Exception ex)
                                {
                                    shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Błąd podczas przypisywania w nexo flagi ze statusem zamówienia: " + ex.Message, ERodzajInfo.Warning));
                                }

                                //dodawanie adresu dostawy
                                try
                                {
                                    // Unlike the flag, a failure to add the delivery address
                                    // aborts this order.
                                    QuabeLia.NexoHelper.Zamowienia.DodajAdresDostawy(zamowienie);
                                }
                                catch (Exception e2)
                                {
                                    throw new Exception("Błąd podczas dodawania adresu dostawy: " + e2.Message);
                                }

                                //kwota do zapłaty
                                try
                                {
                                    // A failure to set the amount due is ignored and leaves no log
                                    // entry.
                                    QuabeLia.NexoHelper.Zamowienia.UstawKwoteDoZaplaty(zamowienie.TotalPaidBrutto);
                                }
                                catch (Exception) { }

                                //dodawanie formy płatności z wpłatą
                                try
                                {
                                    // The payment form is added using the shop's paid amount. A
                                    // failure here is logged as a warning and the order is still
                                    // saved.
                                    QuabeLia.NexoHelper.Zamowienia.DodajFormePlatnosci(zamowienie, preZamShop.paid);
                                }
                                catch (Exception e2)
                                {
                                    shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Błąd przy pobieraniu/ustawianiu wartości wpłaty do zamówienia: " + e2.Message, ERodzajInfo.Warning));
                                }

                                //ustawienie statusu ZK
                                try
                                {
                                    // The ZK status comes from the settings. A failure is only a
                                    // warning.
                                    QuabeLia.NexoHelper.Zamowienia.UstawStatusZK(eLinker_ParametryZamowien.StatusZK);
                                }
                                catch(Exception ex)
                                {
                                    shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Błąd podczas ustawiania statusu ZK: " + ex.Message, ERodzajInfo.Warning));
                                }

                                // Zapisz returns the new document's id, and a positive value means
                                // success. The message goes into wiadomoscLog, and the
                                // ReportProgress after it makes the handler show it.
                                idNexo = QuabeLia.NexoHelper.Zamowienia.Zapisz(zamowienie);
                                if (idNexo > 0)
                                    wiadomoscLog = new WiadomoscLoga("Zaimportowano zamówienie: " + preZamShop.order_id.ToString(), ERodzajInfo.Info);
                                else if (idNexo <= 0)
                                    wiadomoscLog = new WiadomoscLoga("Nie zaimportowano zamówienia: " + preZamShop.order_id.ToString(), ERodzajInfo.Error);
                                shopToErpWorker.ReportProgress(1);
                            }

                            // Counted for every order that entered the import branch, whether it
                            // was saved, failed to save, or was discarded as empty.
                            licznikZamOk++;

                            if (shopToErpWorker.CancellationPending) break;
                        }

                        try
                        {
                            // Records the result in the Zamowienia table for later Smart runs and
                            // date checks. Errors while writing the record are ignored, so they
                            // never turn the order into a logged failure.
                            DodajInfoOSynchronizacji_SdoE(preZamShop, idNexo);
                        }
                        catch (Exception) { }
                    }
                    catch (Exception e2)
                    {
                        // The id comes from the list entry, because preZamShop is still null when
                        // the first fetch fails.
                        wiadomoscLog = new WiadomoscLoga("Błąd importu zamówienia ID=" + zamowienia[i].order_id.ToString() + ": " + e2.Message, ERodzajInfo.Error);
                        shopToErpWorker.ReportProgress(1);
                    }

                    // Raised for every order, including failed and skipped ones, so the bar
                    // reaches 100 when the loop finishes normally.
                    orderIdx++;
                    shopToErpWorker.ReportProgress(1);
                    if (shopToErpWorker.CancellationPending) break;
                }
            }
            catch (Exception e3)
            {
                // Catches failures outside the per-order try, such as loading settings or the
                // order list. Such a failure ends the run after one error line.
                wiadomoscLog = new WiadomoscLoga("Błąd synchronizacji: " + e3.Message, ERodzajInfo.Error);
                shopToErpWorker.ReportProgress(1);
            }
        }

        private List<ShoperSharp.Entities.orders> PobierzZamowieniaDoImportu()
        {
            // Chooses which shop orders to import. OdNowa clears the stored records and starts
            // from ZacznijOd. Smart continues after the last good order and also retries earlier
            // failures, unless skipping them is switched on.
            opisPrac = "Pobieranie danych o zamówieniach w sklepie...";
            shopToErpWorker.ReportProgress(1);
            List<ShoperSharp.Entities.orders> zamowienia = new List<ShoperSharp.Entities.orders>();
            if (eLinker_ParametryZamowien.RodzajSynchronizacji == ERodzajSynchronizacjiZamowien.OdNowa)
            {
                // Clearing the records first makes PobierzDateOstatniejAktualizacji return
                // 1900-01-01 for every order, so each one passes the date check. Orders already in
                // nexo are still rejected by CzyIstnieje.
                BazaHelper.Zamowienia_Czysc();
                zamowienia = UstawieniaGlobalne.ShoperHelper.Orders.PobierzZamowienia(eLinker_ParametryZamowien.ZacznijOd);
            }
            else
            {
                List<int> zlePobrane = new List<int>();
                // When PominBledneWczesniej is true, the list of failed orders stays empty, so
                // earlier failures are not retried.
                if (!eLinker_ParametryZamowien.PominBledneWczesniej)
                {
                    try
                    {
                        zlePobrane = BazaHelper.Zamowienia_PobierzBledniePobrane();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd pobierania błędnych zamówień z bazy: " + ex.Message);
                    }
                }
                int ostatnieOk = 0;
                try
                {
                    ostatnieOk = BazaHelper.Zamowienia_OstatnieDobrzePobrane();
                }
                catch (Exception ex)
                {
                    throw new Exception("Błąd pobierania dobrze pobranych zamówień z bazy: " + ex.Message);
                }

                int zacznijOd = ostatnieOk;

                // The Count check comes first because Min() on an empty list throws. For example,
                // with the last good order 120 and no failures, the start is 121. If ZacznijOd is
                // 200, the start is 200. With failures {130}, 120 < 130 also starts at 121, which
                // covers 130.
                if (zlePobrane.Count == 0 || (ostatnieOk < zlePobrane.Min()))
                {
                    // The configured start wins only when it is past the last good order, so a
                    // Smart run never goes back before ZacznijOd. Otherwise it starts just after
                    // the last good order.
                    zacznijOd = (ostatnieOk < eLinker_ParametryZamowien.ZacznijOd) ? eLinker_ParametryZamowien.ZacznijOd : (ostatnieOk + 1);
                    try
                    {
                        zamowienia = UstawieniaGlobalne.ShoperHelper.Orders.PobierzZamowienia(zacznijOd);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd pobierania ID zamówień ze sklepu: " + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        // At least one failure comes before the last good order, so the fetch
                        // starts at the lowest failure. For example, failures {95, 130} and last
                        // good 120 fetch from 95.
                        zamowienia = UstawieniaGlobalne.ShoperHelper.Orders.PobierzZamowienia(zlePobrane.Min());
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd pobierania ID zamówień ze sklepu: " + ex.Message);
                    }
                    // Keeps failed orders and everything after the last good one. It drops the
                    // good orders in between. With failures {95, 130} and last good 120, order 100
                    // is removed, while 95, 130 and 121 stay.
                    zamowienia.RemoveAll((zam) => { return (!zlePobrane.Contains(zam.order_id) && zam.order_id <= ostatnieOk); });   //usunięcie ze zleconych zakresu, który jest już zsynchronizowany
                }
            }
            return zamowienia;
        }

        private int DodajTowar(LinkerObjects.LinkerOrderRow prePozycja)
        {
            int idNexo = -1;
            // The missing product is taken from the shop by its code and added to nexo as in
            // the product import. A code the shop does not know gives -1.
            ShoperSharp.Entities.products produktSklepu = UstawieniaGlobalne.ShoperHelper.Products.ZnajdzPoKodzie(prePozycja.Product.Reference);
            if (produktSklepu != null)
            {
                // The shop product is read in full and converted to nexo's product form. Dodaj
                // returns the new nexo id.
                LinkerObjects.LinkerProduct produkt = UstawieniaGlobalne.ShoperHelper.Products.PobierzProdukt(produktSklepu, false);
                idNexo = QuabeLia.NexoHelper.Towary.Dodaj(KonwerterTw_ErpShop.KonwertujDlaERP(produkt.ProductData));
            }
            return idNexo;
        }

        /// <summary>
        /// Adds the carrier as a one-unit service line on the open document. Nothing is added when
        /// the net cost is zero or below. The service is found by name, and if it is missing it is
        /// created with the code "eL:" plus the name. An error while adding the line is rethrown,
        /// and the caller lets it abort the order.
        /// </summary>
        private void DodajUslugeTransportu(string nazwaUslugiTransportu, decimal kosztNetto, decimal? kosztBrutto)
        {
            if (kosztNetto > 0)
            {
                QuabeLia.NexoHelper.Towary.Worker = shopToErpWorker;
                int idTw = QuabeLia.NexoHelper.Towary.CzyIstnieje(nazwaUslugiTransportu, QuabeLia.ERozpoznaj_TowaryWg.Nazwa);
                if (idTw < 0)
                {
                    try
                    {
                        // If creating the service fails, the error is logged and idTw stays
                        // negative. The branch below then logs a second error that no service was
                        // found.
                        idTw = QuabeLia.NexoHelper.Towary.DodajUsluge("eL:" + nazwaUslugiTransportu, nazwaUslugiTransportu, 0);
                    }
                    catch (Exception ex)
                    {
                        shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania usługi transportu " + nazwaUslugiTransportu + ": " + ex.Message, ERodzajInfo.Error));
                    }
                }

                // The workers are set again here. They are the same ones DoWork assigned, so
                // reports and cancellation still go to the import worker.
                UstawieniaGlobalne.ShoperHelper.Orders.Worker = shopToErpWorker;
                QuabeLia.NexoHelper.Zamowienia.Worker = shopToErpWorker;
                if (idTw > 0)
                {
                    try
                    {
                        // One unit, priced with the shop's net and gross shipping costs.
                        QuabeLia.NexoHelper.Zamowienia.DodajPozycje(idTw, 1, kosztNetto, kosztBrutto);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas dodawania pozycji: " + ex.Message);
                    }
                }
                else
                {
                    shopToErpWorker.ReportProgress(1, new WiadomoscLoga("Nie znaleziono w nexo usługi dla dostawy o nazwie: " + nazwaUslugiTransportu, ERodzajInfo.Error));
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread for each ReportProgress. The counts are used only when ordersSum
        /// is positive, which prevents a division by zero. Integer division gives the percentage,
        /// for example 3 of 12 orders shows "3/12" and 25. A log message can come from UserState
        /// and from wiadomoscLog in the same call, and both are shown.
        /// </summary>
        private void shopToErpWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            //tabela główna
            if (ordersSum > 0)
            {
                productsLabel.Content = orderIdx.ToString() + "/" + ordersSum.ToString();
                productsProgressBar.Value = (orderIdx * 100) / ordersSum;
            }
            opisLabel.Content = opisPrac;
            if (e.UserState != null)
            {
                object stan = e.UserState;
                if (stan is WiadomoscLoga)
                {
                    FunkcjeUI.DodajLogListBox(this.listBoxLogi, (WiadomoscLoga)stan, ETypyLogow.ZAM_ShopToErp);
                }
            }
            if (wiadomoscLog != null)
            {
                FunkcjeUI.DodajLogListBox(this.listBoxLogi, wiadomoscLog, ETypyLogow.ZAM_ShopToErp);
                wiadomoscLog = null;
            }
        }

        /// <summary>
        /// Fires after DoWork ends, whether it finished, was cancelled or failed. It unlocks the
        /// database, restores the buttons and panel, resets the bars, and adds the closing log
        /// line. The log file write returns a task that is not awaited, so the handler returns
        /// before the write ends.
        /// </summary>
        private void shopToErpWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UstawieniaGlobalne.ZablokujBaze = false;
            UstawUI(true, this.buttonPobierzZamowienia.Name);
            productsProgressBar.Value = 0;
            subProductsProgressBar.Value = 0;
            opisLabel.Content = "Zakończono";
            buttonPobierzZamPo.Text = "ZATRZMYAJ";
            FunkcjeUI.DodajLogListBox(this.listBoxLogi, new WiadomoscLoga("ZAKOŃCZONO", ERodzajInfo.Success), ETypyLogow.ZAM_ShopToErp);
            Logs.Zapisz_Orders_ShopToErp(this.listBoxLogi.Items).ConfigureAwait(false);
        }

        //Synchronizacja statusów zamówień

        public void buttonSyncStatusyZamowien_Click(object sender, RoutedEventArgs e)
        {
            // Starts or stops the status run, with the same checks as the import button. A
            // settings error here shows a message and returns, because this handler has no
            // surrounding try.
            if (!this.erpToShopWorker.IsBusy)
            {
                if (!UstawieniaGlobalne.NexoDostosowane || !QuabeLia.NexoHelper.CzySferaUruchomiona())
                {
                    if (sender != null) MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (UstawieniaGlobalne.StatusPolaczeniaShoper == EStatusPolaczeniaShoper.Polaczony)
                {
                    bool wyjdz = false;
                    if (edytowany && sender != null)
                    {
                        MessageBoxResult result = MessageBox.Show("Zmieniono ustawienia, ale ich nie zapisano. Czy zapisać te ustawienia przed synchronizacją?", "Czy zapisać ustawienia?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Yes) zapiszButton_Click(null, null);
                        else if (result == MessageBoxResult.Cancel) wyjdz = true;
                    }

                    if (!wyjdz)
                    {
                        if (UstawieniaGlobalne.eLinkerZainstalowany)
                        {
                            try
                            {
                                this.PobierzUstawieniaImportuZamowien();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Błąd podczas pobierania ustawień importu zamówień: " + ex.Message, "Wystąpił błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            this.UstawUI(false, this.buttonSyncStatusyZamowien.Name);
                            UstawieniaGlobalne.CzyWaznaLicencja();

                            if (!this.erpToShopWorker.IsBusy)
                                this.erpToShopWorker.RunWorkerAsync();

                            this.tabItemNexoSklep.IsSelected = true;
                        }
                        else
                        {
                            if (sender != null) MessageBox.Show("Baza eLinkera nie jest zainstalowana. Przejdź do sekcji Start i zainstaluj bazę eLinkera (punkt 4.).", "Brak bazy eLinkera", MessageBoxButton.OK, MessageBoxImage.Stop);
                        }
                    }
                }
                else
                {
                    if (sender != null) MessageBox.Show("Nie połączono ze sklepem. Ustaw połączenie z API sklepu w zakładce Start.");
                }
            }
            else
            {
                if (sender != null && this.buttonStatusyZamPo.Visibility == Visibility.Visible)
                {
                    this.erpToShopWorker.CancelAsync();
                    this.buttonStatusyZamPo.Text = "Zatrzymywanie...";
                }
                else if (sender != null)
                {
                    MessageBox.Show("Synchronizacja zamówień z nadal trwa lub wątek jeszcze nie zakończył się poprawnie. Jeżeli problem będzie występował nadal, uruchom ponownie program.");
                }
            }
        }

        private void erpToShopWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Pushes statuses of nexo orders changed since the last status sync to the shop.
            // Progress handlers are re-registered in the same way as for the import, but only on
            // Orders and Zamowienia.
            opisPracStatusy = "Pobieranie ustawień synchronizacji...";
            erpToShopWorker.ReportProgress(1, new WiadomoscLoga("Rozpoczęto synchronizację zamówień Subiekt nexo -> Shoper", ERodzajInfo.Success));
            UstawieniaGlobalne.ZablokujBaze = true;
            try
            {
                UstawieniaGlobalne.ShoperHelper.Orders.OnPostepPrac -= GUI_OnPostepPrac;
                UstawieniaGlobalne.ShoperHelper.Orders.OnPostepPrac += GUI_OnPostepPrac;
                UstawieniaGlobalne.ShoperHelper.Orders.Worker = erpToShopWorker;
                QuabeLia.NexoHelper.Zamowienia.OnPostepPracZOpisem -= GUI_OnPostepPrac;
                QuabeLia.NexoHelper.Zamowienia.OnPostepPracZOpisem += GUI_OnPostepPrac;
                QuabeLia.NexoHelper.Zamowienia.Worker = erpToShopWorker;

                BazaHelper.PobierzUstawieniaSyncZamowien();
                BazaHelper.PobierzSchematSyncTowarow(QuabeLia.NexoHelper.Towary.PobierzNazwyCen());

                opisPracStatusy = "Pobieranie statusów zamówień ze sklepu...";
                erpToShopWorker.ReportProgress(1);
                // Loads the shop's statuses, so PobierzNazweStatusu and ZnajdzStatus can match
                // them by name below.
                UstawieniaGlobalne.ShoperHelper.Orders.PobierzStatusyZamowien();

                //zamówienia zmienione w nexo od ostatniej synchronizacji statusów
                DateTime dataSyncStatusow = BazaHelper.PobierzDateSyncStatusow();
                // Only orders modified in nexo after the stored status-sync date are checked. Each
                // returned order carries its nexo and shop ids.
                List<LinkerObjects.LinkerOrder> zamowieniaNexo = QuabeLia.NexoHelper.Zamowienia.ZamowieniaModyfikowanePo(dataSyncStatusow);

                orderStatusSum = zamowieniaNexo.Count;
                orderStatusIdx = 0;

                for (int i = 0; i < zamowieniaNexo.Count; i++)
                {
                    if (erpToShopWorker.CancellationPending) break;
                    try
                    {
                        // The status name stored in nexo for this ZK. If it is empty, the order is
                        // skipped with an error that names the custom field from the settings.
                        string statusNexo = QuabeLia.NexoHelper.Zamowienia.PobierzStatusFlaga(zamowieniaNexo[i].ErpID);
                        if (string.IsNullOrEmpty(statusNexo))
                            throw new Exception("Nie udało się pobrać statusu dla ZK o ID=" + zamowieniaNexo[i].ErpID.ToString() + " i pola własnego " + eLinker_ParametryZamowien.NazwaPwAdvZK);

                        opisPracStatusy = "Pobieranie zamówienia o ID=" + zamowieniaNexo[i].ShopID.ToString() + " ze sklepu...";
                        erpToShopWorker.ReportProgress(1);
                        ShoperSharp.Entities.orders zamShop = UstawieniaGlobalne.ShoperHelper.Orders.OrdersManager.Get(zamowieniaNexo[i].ShopID);
                        if (zamShop == null)
                            throw new Exception("Nie udało się pobrać zamówienia z Shopera o ID=" + zamowieniaNexo[i].ShopID.ToString());

                        string statusShop = UstawieniaGlobalne.ShoperHelper.Orders.PobierzNazweStatusu(zamShop.status_id);
                        if (string.IsNullOrEmpty(statusShop))
                            throw new Exception("W sklepie nie znaleziono statusu zamówienia o nazwie \"" + statusNexo + "\"");

                        // The names are compared as plain strings. Only when they differ is the
                        // shop order switched to the shop status with nexo's name and updated. For
                        // example, nexo "B" against shop "A" sends "B". Equal names leave the shop
                        // order untouched and write no record.
                        if (statusNexo != statusShop)
                        {
                            opisPracStatusy = "Trwa zmiana statusu zamówienia w sklepie...";
                            erpToShopWorker.ReportProgress(1);
                            ShoperSharp.Entities.statuses nowyStatus = UstawieniaGlobalne.ShoperHelper.Orders.ZnajdzStatus(statusNexo);
                            if (nowyStatus == null)
                                throw new Exception("Nie znaleziono w sklepie statusu o nazwie " + statusNexo);

                            zamShop.status_id = nowyStatus.status_id;
                            UstawieniaGlobalne.ShoperHelper.Orders.OrdersManager.Update(zamShop);
                            erpToShopWorker.ReportProgress(1, new WiadomoscLoga("Zaktualizowano status ZK o ID=" + zamowieniaNexo[i].ShopID.ToString(), ERodzajInfo.Info));

                            try
                            {
                                // The record is updated only after a successful change. A failure
                                // while writing it is ignored.
                                DodajInfoOSynchronizacji_EdoS(zamowieniaNexo[i].ErpID, true);
                            }
                            catch (Exception) { }
                        }
                    }
                    catch (Exception ex)
                    {
                        erpToShopWorker.ReportProgress(1, new WiadomoscLoga("Błąd przy aktualizacji statusu dla ZK o ID=" + zamowieniaNexo[i].ErpID.ToString() + ": " + ex.Message, ERodzajInfo.Error));
                    }

                    // Runs after every order, failed ones included, so the stored status-sync date
                    // moves forward throughout the run.
                    BazaHelper.ZapiszDateSyncStatusow();
                    orderStatusIdx++;
                    erpToShopWorker.ReportProgress(1);
                }
            }
            catch (Exception ex)
            {
                erpToShopWorker.ReportProgress(1, new WiadomoscLoga("Błąd synchronizacji: " + ex.Message, ERodzajInfo.Error));
            }
        }

        private void erpToShopWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (orderStatusSum > 0)
            {
                labelStatusy.Content = labelStatusy.Content?.ToString() + " (" + orderStatusIdx.ToString() + "/" + orderStatusSum.ToString() + ")";
                // Integer percentage of orders checked, used only when the total is positive, for
                // example 1 of 4 gives 25.
                progressBarStatusy.Value = (orderStatusIdx * 100) / orderStatusSum;
            }
            labelStatusy.Content = opisPracStatusy;
            if (e.UserState != null)
            {
                object stan = e.UserState;
                if (stan is WiadomoscLoga)
                {
                    FunkcjeUI.DodajLogListBox(this.listBoxLogiNexoSklep, (WiadomoscLoga)stan, ETypyLogow.ZAM_ErpToShop);
                }
            }
            // Shows and clears the pending status message in the same way as the import handler.
            if (wiadomoscLogStatusy != null)
            {
                FunkcjeUI.DodajLogListBox(this.listBoxLogiNexoSklep, wiadomoscLogStatusy, ETypyLogow.ZAM_ErpToShop);
                wiadomoscLogStatusy = null;
            }
        }

        private void erpToShopWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Mirrors the import completion for the status run. It unlocks the database, restores
            // the buttons, resets the bar, and saves the status log without waiting for the write.
            UstawieniaGlobalne.ZablokujBaze = false;
            UstawUI(true, this.buttonSyncStatusyZamowien.Name);
            progressBarStatusy.Value = 0;
            labelStatusy.Content = "Zakończono";
            buttonStatusyZamPo.Text = "ZATRZYMAJ";
            FunkcjeUI.DodajLogListBox(this.listBoxLogiNexoSklep, new WiadomoscLoga("ZAKOŃCZONO", ERodzajInfo.Success), ETypyLogow.ZAM_ErpToShop);
            Logs.Zapisz_Orders_ErpToShop(this.listBoxLogiNexoSklep.Items).ConfigureAwait(false);
        }

        private void PobierzUstawieniaImportuZamowien()
        {
            // Text that is not a number, including an empty box, leaves ZacznijOd unchanged.
            // NumberValidationTextBox keeps typed input to digits.
            int zacznijOd = 0;
            if (int.TryParse(this.idZamOdTextBox.Text, out zacznijOd))
            {
                eLinker_ParametryZamowien.ZacznijOd = zacznijOd;
            }

            // The Smart radio button selects Smart, and any other state of it selects OdNowa.
            // IsChecked.Value throws if the box is in the null state.
            if (this.smartRadioButton.IsChecked.Value)
            {
                eLinker_ParametryZamowien.RodzajSynchronizacji = ERodzajSynchronizacjiZamowien.Smart;
            }
            else
            {
                eLinker_ParametryZamowien.RodzajSynchronizacji = ERodzajSynchronizacjiZamowien.OdNowa;
            }

            eLinker_ParametryZamowien.DodajBrakujaceTowary = this.checkBoxDodajBrakujaceTw.IsChecked.Value;
            eLinker_ParametryZamowien.PominBledneWczesniej = this.checBoxPominBledne.IsChecked.Value;

            // A missing warehouse or category throws, and the start is cancelled. The same values
            // are copied to NexoUstawienia so the nexo helpers use them too.
            if (comboBoxMagazyn.SelectedItem == null) throw new Exception("Nie wybrano magazynu");
            eLinker_ParametryZamowien.Magazyn = comboBoxMagazyn.SelectedItem.ToString();
            if (comboBoxKategoria.SelectedItem == null) throw new Exception("Nie wybrano kategorii");
            eLinker_ParametryZamowien.Kategoria = comboBoxKategoria.SelectedItem.ToString();

            eLinker_ParametryZamowien.NazwaPwAdvZK = this.comboBoxPwAdvZK.Text;

            QuabeLia.NexoUstawienia.Zamowienia_Kategoria = eLinker_ParametryZamowien.Kategoria;
            QuabeLia.NexoUstawienia.Zamowienia_Magazyn = eLinker_ParametryZamowien.Magazyn;
        }

        private void zapiszButton_Click(object sender, RoutedEventArgs e)
        {
            // Saving requires a running nexo sphere, the same as starting a run.
            if (!UstawieniaGlobalne.NexoDostosowane || !QuabeLia.NexoHelper.CzySferaUruchomiona())
            {
                MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // All rows are changed in one transaction, so a failure leaves none of them saved.
            // ZAM_PW_ADV_STATUSY, ZAM_STATUS and ZAM_ID_OD are created when missing. The other
            // keys are only updated in existing rows.
            var dbTran = UstawieniaGlobalne.db.Database.BeginTransaction();
            try
            {
                var daneZakladki = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZAM_MAGAZYN")).FirstOrDefault();
                if (daneZakladki != null && comboBoxMagazyn.SelectedItem != null)
                {
                    daneZakladki.Wartosc = comboBoxMagazyn.SelectedItem.ToString();
                }
                UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Modified;

                daneZakladki = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZAM_KATEGORIA")).FirstOrDefault();
                if (daneZakladki != null && comboBoxKategoria.SelectedItem != null)
                {
                    daneZakladki.Wartosc = comboBoxKategoria.SelectedItem.ToString();
                }
                UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Modified;

                daneZakladki = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZAM_BEZ_R_STATUS")).FirstOrDefault();
                if (daneZakladki != null && this.dlaBezRezerwacjiCombo.SelectedItem != null)
                {
                    daneZakladki.Wartosc = this.dlaBezRezerwacjiCombo.SelectedItem.ToString();
                }
                UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Modified;

                daneZakladki = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZAM_R_STATUS")).FirstOrDefault();
                if (daneZakladki != null && this.dlaRezerwacjaStanuCombo.SelectedItem != null)
                {
                    daneZakladki.Wartosc = this.dlaRezerwacjaStanuCombo.SelectedItem.ToString();
                }
                UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Modified;

                daneZakladki = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZAM_ZREAL_STATUS")).FirstOrDefault();
                if (daneZakladki != null && this.dlaZrealizowaneCombo.SelectedItem != null)
                {
                    daneZakladki.Wartosc = this.dlaZrealizowaneCombo.SelectedItem.ToString();
                }
                UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Modified;

                daneZakladki = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZAM_AUTO_DOD_TW")).FirstOrDefault();
                if (daneZakladki != null)
                {
                    daneZakladki.Wartosc = this.checkBoxDodajBrakujaceTw.IsChecked.Value ? "1" : "0";
                }
                UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Modified;

                daneZakladki = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZAM_ROZP_KH_ZAM")).FirstOrDefault();
                if (daneZakladki != null && this.rozpoznajKhPoCombo.SelectedItem != null)
                {
                    daneZakladki.Wartosc = this.rozpoznajKhPoCombo.SelectedItem.ToString();
                }
                UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Modified;

                daneZakladki = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZAM_POMIN_BLEDNE")).FirstOrDefault();
                if (daneZakladki != null)
                {
                    daneZakladki.Wartosc = this.checBoxPominBledne.IsChecked.Value ? "1" : "0";
                }
                UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Modified;

                daneZakladki = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZAM_PW_ADV_STATUSY")).FirstOrDefault();
                if (daneZakladki != null)
                {
                    daneZakladki.Wartosc = this.comboBoxPwAdvZK.Text;
                    UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Modified;
                }
                else
                {
                    daneZakladki = new Ustawienie();
                    daneZakladki.Nazwa = "ZAM_PW_ADV_STATUSY";
                    daneZakladki.Wartosc = this.comboBoxPwAdvZK.Text;
                    UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Added;
                }

                daneZakladki = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZAM_STATUS")).FirstOrDefault();
                // ZAM_STATUS is written only when a status is selected. With no selection, the
                // existing row stays as it was.
                if (daneZakladki != null && comboBoxStatus != null && comboBoxStatus.SelectedItem != null)
                {
                    daneZakladki.Wartosc = comboBoxStatus.SelectedItem.ToString();
                    UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Modified;
                }
                else if (daneZakladki == null && comboBoxStatus.SelectedItem != null)
                {
                    daneZakladki = new Ustawienie();
                    daneZakladki.Nazwa = "ZAM_STATUS";
                    daneZakladki.Wartosc = comboBoxStatus.SelectedItem.ToString();
                    UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Added;
                }

                daneZakladki = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZAM_ID_OD")).FirstOrDefault();
                if (daneZakladki != null)
                {
                    daneZakladki.Wartosc = this.idZamOdTextBox.Text;
                    UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Modified;
                }
                else
                {
                    daneZakladki = new Ustawienie();
                    daneZakladki.Nazwa = "ZAM_ID_OD";
                    daneZakladki.Wartosc = this.idZamOdTextBox.Text;
                    UstawieniaGlobalne.db.Entry(daneZakladki).State = System.Data.Entity.EntityState.Added;
                }

                // SaveChanges writes all the changes, and Commit makes them final. Any exception
                // rolls everything back, and the transaction is disposed in every case.
                UstawieniaGlobalne.db.SaveChanges();
                dbTran.Commit();
                edytowany = false;
                MessageBox.Show("Zapisano", "Zapisano", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                dbTran.Rollback();
                MessageBox.Show("Błąd zapisu:\n\n" + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                dbTran.Dispose();
            }
            // After a successful save edytowany is false, so the controls are reloaded from the
            // database. After a failed save it is still true, so the user's edits stay on screen.
            this.LadujUstawienia();
        }

        private void buttonSprawdzStatusy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks whether the dictionary of the chosen custom field holds every shop status
                // name, and adds the missing ones if the user agrees.
                string pole = comboBoxPwAdvZK.Text;
                List<string> statusy = UstawieniaGlobalne.ShoperHelper.Orders.PobierzStatusyZamowien()
                    .Select(s => UstawieniaGlobalne.ShoperHelper.Orders.PobierzNazweStatusu(s.status_id)).ToList();
                if (QuabeLia.NexoPwAdvManager.CzyPwAdvZKMaStatusyZamowien(statusy, pole))
                {
                    MessageBox.Show("Słownik pola \"" + pole + "\" zawiera wszystkie statusy zamówień sklepu.", "Statusy", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // Each name is checked on its own to list the missing ones. For example, with
                // three shop statuses and two in the dictionary, one name is listed.
                // UzupelnijPwAdvZK receives the full list.
                List<string> brakujace = statusy.Where(s => !QuabeLia.NexoPwAdvManager.CzyPwAdvZKMaStatusyZamowien(new List<string> { s }, pole)).ToList();
                if (MessageBox.Show("W słowniku pola \"" + pole + "\" brakuje statusów:\n\n" + string.Join("\n", brakujace) + "\n\nDodać je?", "Brakujące statusy", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    QuabeLia.NexoPwAdvManager.UzupelnijPwAdvZK(statusy, pole);
                    MessageBox.Show("Dodano brakujące statusy.", "Statusy", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd sprawdzania statusów:\n\n" + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void DodajInfoOSynchronizacji_SdoE(ShoperSharp.Entities.orders o, int idZamNexo)
        {
            // Finds the record by the shop order id. When it is missing, a new one is created with
            // the nexo id. An existing record keeps its stored nexo id. In both cases the time is
            // set to now, and the status is true only for a nexo id above 0.
            bool edit = true;
            Zamowienie w = UstawieniaGlobalne.db.Zamowienia.Where(z => z.ID_Zam_Sklep == o.order_id).FirstOrDefault();
            if (w == null)
            { 
                w = new Zamowienie();
                w.ID_Zam_ERP = idZamNexo;
                w.ID_Zam_Sklep = o.order_id;
                edit = false;
            }
            w.SyncSdoE_Data = DateTime.Now;
            w.SyncSdoE_Status = (idZamNexo > 0);
            if (edit) { UstawieniaGlobalne.db.Zamowienia.Attach(w); UstawieniaGlobalne.db.Entry(w).State = System.Data.Entity.EntityState.Modified; UstawieniaGlobalne.db.SaveChanges(); }
            else
            {
                UstawieniaGlobalne.db.Zamowienia.Add(w);
                UstawieniaGlobalne.db.SaveChanges();
            }
        }

        private void DodajInfoOSynchronizacji_EdoS(int idZamNexo, bool status)
        {
            // Only an existing record, found by nexo id, is updated. An order with no record is
            // left without one.
            Zamowienie w = UstawieniaGlobalne.db.Zamowienia.Where(z => z.ID_Zam_ERP == idZamNexo).FirstOrDefault();
            if (w != null)
            {
                w.SyncEdoS_Data = DateTime.Now;
                w.SyncEdoS_Status = status;
                UstawieniaGlobalne.db.Zamowienia.Attach(w); UstawieniaGlobalne.db.Entry(w).State = System.Data.Entity.EntityState.Modified; UstawieniaGlobalne.db.SaveChanges();
            }
        }

        /// <summary>
        /// Returns the reference time that an order's dates are compared against to decide on
        /// re-import. It returns 1900-01-01 when the order has no record or its last sync failed,
        /// so such orders are always imported again. Otherwise it returns the earlier of the last
        /// sync time and the date OstatniaDataModyfikacji gives. For example, sync at 10:00 and a
        /// product date of 09:00 give 09:00, so an order confirmed at 09:30 is imported again.
        /// </summary>
        private DateTime PobierzDateOstatniejAktualizacji(ShoperSharp.Entities.orders o)
        {
            UstawieniaGlobalne.RefreshDB();
            // When several records share a shop id, the one with the latest import time is used.
            Zamowienie w = UstawieniaGlobalne.db.Zamowienia.Where(zam => zam.ID_Zam_Sklep == o.order_id).OrderByDescending(zam => zam.SyncSdoE_Data).FirstOrDefault();
            if (w == null || w.SyncSdoE_Status == false) return new DateTime(1900, 1, 1);
            if (w.SyncSdoE_Data != null)
            {
                List<int> idTwERP = (from pow in new List<Powiazanie>(UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_Sklep == o.order_id).ToList()) select pow.ID_TW_ERP).ToList();
                DateTime dataTw = QuabeLia.NexoHelper.Towary.OstatniaDataModyfikacji(idTwERP);
                if (dataTw < w.SyncSdoE_Data) return dataTw;

                return (DateTime)w.SyncSdoE_Data;
            }
            return new DateTime(1900, 1, 1);
        }

        private void UstawIdKategorii(List<LinkerObjects.LinkerProduct> listaTw)
        {
        }

        private void UstawIdKategorii(LinkerObjects.LinkerProduct preTw)
        {
        }

        private void UstawUI(bool statusObiektow, string wywolujacy)
        {
            // Disables the left panel while a run is active. The wywolujacy name picks which pair
            // of start and stop buttons changes. For example, UstawUI(false, the import button's
            // name) shows the import stop button.
            this.lewaStrona.IsEnabled = statusObiektow;

            if (statusObiektow)
            {
                if (this.buttonPobierzZamowienia.Name == wywolujacy)
                {
                    this.buttonPobierzZamPrzed.Visibility = Visibility.Visible;
                    this.buttonPobierzZamPo.Visibility = Visibility.Collapsed;
                }
                if (this.buttonSyncStatusyZamowien.Name == wywolujacy)
                {
                    this.buttonStatusyZamPrzed.Visibility = Visibility.Visible;
                    this.buttonStatusyZamPo.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (this.buttonPobierzZamowienia.Name == wywolujacy)
                {
                    this.buttonPobierzZamPrzed.Visibility = Visibility.Collapsed;
                    this.buttonPobierzZamPo.Visibility = Visibility.Visible;
                }
                if (this.buttonSyncStatusyZamowien.Name == wywolujacy)
                {
                    this.buttonStatusyZamPrzed.Visibility = Visibility.Collapsed;
                    this.buttonStatusyZamPo.Visibility = Visibility.Visible;
                }
            }
        }

        private void GUI_OnPostepPrac(int idx, int suma)
        {
            // Helper events call this from worker threads, so the UI is updated with BeginInvoke
            // at Render priority. The bar is updated only when suma is positive, so a zero total
            // never reaches CalcPercent. The label is always set, for example "0/0".
            if (suma > 0)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Render,
                    new Action(
                        delegate
                        {
                            this.productsProgressBar.Value = LinkerObjects.LinkFunctions.CalcPercent(idx, suma);
                        }
                    )
                );
            }
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Render,
                new Action(
                    delegate
                    {
                        this.productsLabel.Content = idx.ToString() + "/" + suma.ToString();
                    }
                )
            );
        }
        private void GUI_OnPostepPrac(int idx, int suma, string opisPrac)
        {
            // The overload with a description drives the secondary bar. Its opisPrac parameter
            // hides the static field, so the label shows the text passed in.
            if (suma > 0)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Render,
                    new Action(
                        delegate
                        {
                            this.productsLabel.Content = idx.ToString() + "/" + suma.ToString();
                        }
                    )
                );
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Render,
                    new Action(
                        delegate
                        {
                            this.subProductsProgressBar.Value = LinkerObjects.LinkFunctions.CalcPercent(idx, suma);
                        }
                    )
                );
            }
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Render,
                new Action(
                    delegate
                    {
                        this.opisLabel.Content = opisPrac;
                    }
                )
            );
        }


        private void Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only changes made while the control is visible count as edits, so filling the
            // controls while hidden does not mark settings as changed.
            if (this.IsVisible) edytowany = true;
        }

        private void CheckBox_CheckChanged(object sender, RoutedEventArgs e)
        {
            // Checkbox changes are treated the same as combo changes.
            Combo_SelectionChanged(null, null);
        }

        private void wszystkieOdRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The date panel is enabled only while its radio button is checked.
            this.wyborDatyDockPanel.IsEnabled = true;
        }

        private void wszystkieOdRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.wyborDatyDockPanel.IsEnabled = false;
        }

        private void buttonWyczyscLogi_Click(object sender, RoutedEventArgs e)
        {
            this.listBoxLogi.Items.Clear();
        }

        private void buttonKopiujLogi_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every item is cast to ListBoxItem, and its content becomes one line. An item of
                // another type throws, and the empty catch then leaves the clipboard unchanged.
                List<string> tekstyLogow = (from ListBoxItem i in listBoxLogi.Items select i.Content.ToString()).ToArray().ToList();
                Clipboard.SetText(string.Join(Environment.NewLine, tekstyLogow));
            }
            catch (Exception) { }
        }

        private void buttonWyczyscLogiNexoSklep_Click(object sender, RoutedEventArgs e)
        {
            this.listBoxLogiNexoSklep.Items.Clear();
        }

        private void buttonKopiujLogiNexoSklep_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> tekstyLogow = (from ListBoxItem i in listBoxLogiNexoSklep.Items select i.Content.ToString()).ToArray().ToList();
                Clipboard.SetText(string.Join(Environment.NewLine, tekstyLogow));
            }
            catch (Exception) { }
        }

        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The report window gets the licence NIP, the shop URL and the module name.
            ZglosSugestieWindow win = new ZglosSugestieWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "Zamowienia");
            win.ShowDialog();
        }

        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ZglosBladWindow win = new ZglosBladWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "Zamowienia");
            win.ShowDialog();
        }

        void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digit characters. Setting Handled rejects that
            // input, for example "5" is accepted and "a" is not.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void textBoxKatalogLogi_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The log folder is created if needed and then opened by the shell. Errors are
                // ignored.
                Logs.SprawdzFolderLogow();
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Logs.Path) { UseShellExecute = true });
            }
            catch (Exception) { }
        }
    }
}
