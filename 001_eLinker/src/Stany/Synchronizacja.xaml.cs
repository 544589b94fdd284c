/*
 * Pushes stock levels from the nexo ERP to a Shoper store and keeps this screen's settings for
 * that sync. LadujUstawienia reads the warehouse list, the stock reduction and the reservations
 * flag from the LinkerDb settings table into the controls, and zapiszButton_Click writes them back
 * in one transaction. synchronizujButton_Click checks the ERP, store and database state, then
 * starts a BackgroundWorker. Its DoWork pulls store data and nexo products, computes each stock,
 * hands it to ShoperHelper.Stocks and sends it in one batch. Progress from the worker and from the
 * shared helpers goes through GUI_OnPostepPrac and the static counters to the labels, progress
 * bars and log list.
 */
using QuabeLia;
using LinkerObjects;
using ShoperSharp;
using ShoperSharp.Entities;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;

namespace eLinker.Stany
{
    /// <summary>
    /// Interaction logic for Synchronizacja.xaml
    /// </summary>
    public partial class Synchronizacja : UserControl
    {
        // ostatni log, ktory zostanie dodany do Listy, jezeli odbywa sie akcja
        private static WiadomoscLoga wiadomoscLog = null;

        /// <summary>
        /// Set by the change handlers once the user edits a control while the control is visible,
        /// and cleared after a load or a save. While it is true, LadujUstawienia does not overwrite
        /// the controls unless forced, and a manual sync first asks whether to save.
        /// </summary>
        private bool edytowany = false;

        /// <summary>
        /// Dla oznaczenia synchronizacji w bazie
        /// </summary>
        private System.Collections.Generic.List<products> produktyShoper = null;

        /// <summary>
        /// Potrzebimy do feedbacku dla usera - harmonogram
        /// </summary>
        private DateTime? syncStart;
        /// <summary>
        /// Index ostatnio przetwarzanego produktu wyświetlany w labelu
        /// </summary>
        private static int stockIdx = 0;

        /// <summary>
        /// Suma produktow do przetworzenia, jako int, wyswietlany w labelu
        /// </summary>
        private static int stockSum = 0;

        /// <summary>
        /// Idx ostatnio przetworzonej kombinacji bieżącego produktu
        /// </summary>
        private static int subProductIdx = 0;

        /// <summary>
        /// Suma w formacie int kombinacji bieżącego produktu
        /// </summary>
        private static int subProductSum = 0;

        /// <summary>
        /// Opis prac wyswietlan w labelu głównego opisu
        /// </summary>
        private static string opisPrac = "";

        /// <summary>
        /// Shared by every instance of this control. It is bound to dgvMagazyny, so ticking a row
        /// sets Checked on the item, and zapiszButton_Click builds the STANY_MAGAZYN value from the
        /// checked items.
        /// </summary>
        public static List<LinkerWarehouse> DostepneMagazyny = new List<LinkerWarehouse>();

        /// <summary>
        /// One worker per control. Its IsBusy state is what synchronizujButton_Click uses to tell
        /// starting a run from stopping one.
        /// </summary>
        public BackgroundWorker erpToShoperWorker = new BackgroundWorker();

        public Synchronizacja()
        {
            // Creating the worker in a field initializer and starting it from the UI thread means
            // ProgressChanged and RunWorkerCompleted run on the UI thread. That is why those
            // handlers can touch controls directly.
            InitializeComponent();

            erpToShoperWorker.DoWork += erpToShoperWorker_DoWork;
            erpToShoperWorker.ProgressChanged += erpToShoperWorker_ProgressChanged;
            erpToShoperWorker.RunWorkerCompleted += erpToShoperWorker_RunWorkerCompleted;
            // Without these two flags, BackgroundWorker throws InvalidOperationException from
            // CancelAsync and from ReportProgress. The stop button and every progress call in
            // DoWork rely on them.
            erpToShoperWorker.WorkerSupportsCancellation = true;
            erpToShoperWorker.WorkerReportsProgress = true;

            WskazowkiPomoc.PobierzPomoc(textBlockPomocy, "Stany");
        }

        /// <summary>
        /// Ładuje ustawienia z bazy LinkerDb i wyświetla w kontrolkach.
        /// </summary>
        /// <param name="odswiez">Jeżeli wymuszono odświeżenie, to ustawienia zostaną nadpisane mimo wykrycia zmiany (flagi edytowany)</param>
        public void LadujUstawienia(Boolean odswiez = false)  // musi byc public
        {
            // A normal reload leaves unsaved edits in place. Passing odswiez = true always
            // replaces the controls with the stored values.
            if (!edytowany || odswiez)
            {
                try
                {
                    //dostępne magazyny
                    DostepneMagazyny = NexoHelper.LadujMagazynyLinkObj();
                    List<string> wybraneMagazyny = null;

                    string wybraneMagazynyString = UstawieniaGlobalne.db.Ustawienia
                        .Where(u => u.Nazwa == "STANY_MAGAZYN")
                        .Select(u => u.Wartosc)
                        .FirstOrDefault();

                    // If STANY_MAGAZYN is missing, no row is checked. The stored value holds
                    // warehouse Index values joined by ';', e.g. "1;3" checks the warehouses whose
                    // Index is "1" or "3".
                    if (wybraneMagazynyString != null)
                    {
                        wybraneMagazyny = wybraneMagazynyString.Split(';').ToList();

                        for (int i = 0; i < DostepneMagazyny.Count; i++)
                        {
                            if (wybraneMagazyny.Contains(DostepneMagazyny[i].Index)) 
                            {
                                DostepneMagazyny[i].Checked = true;
                            }
                        }
                    }

                    // ItemsSource is cleared first because Items.Clear is not allowed while
                    // ItemsSource is set. Re-assigning the new list then rebinds the grid.
                    dgvMagazyny.ItemsSource = null;
                    dgvMagazyny.Items.Clear();

                    dgvMagazyny.ItemsSource = DostepneMagazyny;

                    // pomniejsz stan o
                    pomniejszStanTextBox.Text = UstawieniaGlobalne.db.Ustawienia
                        .Where(u => u.Nazwa == "STANY_POMNIEJSZ")
                        .Select(u => u.Wartosc)
                        .FirstOrDefault();

                    //checkboxy
                    checkBoxUwzgledniajRezerwacje.IsChecked = UstawieniaGlobalne.db.Ustawienia
                        .Where(u => u.Nazwa == "STANY_UWZGLEDNIAJ_REZERWACJE")
                        .Select(u => u.Wartosc)
                        .First() == "1" ? true : false;

                    // Filling the text box and the checkbox above fires their change handlers,
                    // which set edytowany when the control is visible. Resetting it here keeps a
                    // plain load from counting as a user edit.
                    edytowany = false;
                } catch (Exception ex)
                {
                    // A failed load is only reported. Whatever controls were already filled before
                    // the failure keep their new values.
                    MessageBox.Show("Błąd przy wczytywaniu ustawień synchronizacji stanów:\n\n" + ex.Message, "Błąd wczytywania ustawień", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                
            }
        }
        
        /// <summary>
        /// Metoda na klikniecie w button "Synchronizuj katalog".
        /// </summary>
        /// <param name="sender">Jeżeli null, to synchronizacja odbyła się w ramach harmonogramu i eLinker może nie monitorować jej postępu i wyświetlać anialtyki, albo zadawać pytań, np. zapisu ustawień. </param>
        /// <param name="e">Nie używane.</param>
        public void synchronizujButton_Click(object sender, RoutedEventArgs e)
        {
            // While the worker is idle, a click starts a run; while it is busy, the same handler
            // acts as a stop request (see the else branch).
            if (!erpToShoperWorker.IsBusy)
            {
                // The checks run in this order: nexo configured and its sphere running, then the
                // store connected, then the eLinker database installed. Each failure shows a
                // message only on a user click. A scheduled run (sender null) fails without any
                // message.
                if (UstawieniaGlobalne.NexoDostosowane && NexoHelper.CzySferaUruchomiona())
                {
                    if (UstawieniaGlobalne.StatusPolaczeniaShoper == EStatusPolaczeniaShoper.Polaczony)
                    {
                        bool przerwano = false;

                        // The save prompt is only for user clicks. A scheduled run syncs with the
                        // settings already stored, ignoring unsaved edits in the controls.
                        if (edytowany && sender != null)
                        {

                            MessageBoxResult odpowiedz = MessageBox.Show("Zmieniono ustawienia, ale ich nie zapisano. Czy zapisać te ustawienia przed synchronizacją?", "Czy zapisać ustawienia?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                            if (odpowiedz == MessageBoxResult.Yes)
                            {
                                // zapiszButton_Click reloads the settings when it finishes. If the
                                // save fails, the edits are replaced by the stored values, and the
                                // sync still starts.
                                zapiszButton_Click(null, null);
                            }
                            else if (odpowiedz == MessageBoxResult.Cancel)
                            {
                                przerwano = true;
                            }
                        }
                        if (!przerwano)
                        {
                            if (UstawieniaGlobalne.eLinkerZainstalowany)
                            {
                                // The controls are locked before the license check and the worker
                                // start. RunWorkerCompleted unlocks them again.
                                UstawUI(false);
                                UstawieniaGlobalne.CzyWaznaLicencja();

                                // IsBusy is checked again right before RunWorkerAsync, which
                                // throws if the worker is already running.
                                if (!erpToShoperWorker.IsBusy)
                                {
                                    // syncStart is the reference time for the estimate shown in
                                    // ProgressChanged, and it is cleared when the run completes.
                                    syncStart = DateTime.Now;
                                    labelEstymowanyCzas.Content = "";
                                    labelEstymowanyCzas.Visibility = Visibility.Visible;
                                    erpToShoperWorker.RunWorkerAsync();
                                }
                            }
                            else
                            {
                                if (sender != null)
                                {
                                    MessageBox.Show("Baza eLinkera nie jest zainstalowana. Przejdź do sekcji Start i zainstaluj bazę eLinkera (punkt 4.).", "Brak bazy eLinkera", MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                            }
                        }
                    }
                    else {
                        if (sender != null)
                        {
                            MessageBox.Show("Nie połączono ze sklepem. Ustaw połączenie ze API sklepu w zakładce Start.");
                        }
                    }
                }
                else
                {
                    if (sender != null)
                    {
                        MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
            else
            {
                // Cancel is only requested when a user clicks the visible stop button. DoWork
                // polls CancellationPending between items, so the stop takes effect at the next
                // product or combination, not at once.
                if (sender != null && synchronizujButtonPo.Visibility == Visibility.Visible)
                {
                    erpToShoperWorker.CancelAsync();
                    synchronizujButtonPo.Text = "Zatrzymywanie...";
                }
                else
                {
                    if(sender != null)
                        MessageBox.Show("Synchronizacja stanów do Sklepu z Subiekta nadal trwa lub wątek jeszcze nie zakończył się poprawnie. Jeżeli problem będzie występował nadal, uruchom ponownie program.");
                }
            }
        }
        private void erpToShoperWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The lock is released in RunWorkerCompleted. That handler runs whether DoWork returns
            // normally or throws, so the flag is cleared either way.
            UstawieniaGlobalne.ZablokujBaze = true;

            opisPrac = "Pobieranie ustawień synchronizacji...";
            erpToShoperWorker.ReportProgress(1);

            UstawieniaGlobalne.ShoperHelper.Stocks.Worker = erpToShoperWorker;
            // The helpers are shared objects that outlive a single run. Removing the handler
            // before adding it keeps exactly one subscription from this control, so repeated syncs
            // do not call GUI_OnPostepPrac several times per event.
            UstawieniaGlobalne.ShoperHelper.Stocks.OnPostepPrac -= GUI_OnPostepPrac;
            UstawieniaGlobalne.ShoperHelper.Stocks.OnPostepPrac += GUI_OnPostepPrac;

            UstawieniaGlobalne.ShoperHelper.Executor.Worker = erpToShoperWorker;
            UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac -= GUI_OnPostepPrac;
            UstawieniaGlobalne.ShoperHelper.Executor.OnPostepPrac += GUI_OnPostepPrac;

            NexoHelper.Towary.Worker = erpToShoperWorker;
            NexoHelper.Towary.OnPostepPracZOpisem -= GUI_OnPostepPrac;
            NexoHelper.Towary.OnPostepPracZOpisem += GUI_OnPostepPrac;

            // This call and the store downloads below sit outside the try block. If they throw,
            // DoWork ends and the error reaches RunWorkerCompleted through e.Error, instead of
            // being logged here.
            BazaHelper.PobierzUstawieniaSyncStanow();

            erpToShoperWorker.ReportProgress(1, new WiadomoscLoga("Rozpoczęto wysyłanie stanów Subiekt nexo => Shoper", ERodzajInfo.Success));

            opisPrac = "Pobieranie danych ze sklepu";
            erpToShoperWorker.ReportProgress(1, new WiadomoscLoga("Pobieranie danych ze sklepu", ERodzajInfo.Success));

                UstawieniaGlobalne.ShoperHelper.Stocks.PobierzStany();

                UstawieniaGlobalne.ShoperHelper.Stocks.PobierzSlownikCzasowDostawy();

            try
            {
                opisPrac = "Pobieranie towarów z nexo... (to może chwilę potrwać)";
                List<LinkerProduct> products = new List<LinkerProduct>();

                try
                {
                    products = NexoHelper.Towary.PobierzLinkerProducts();
                }
                catch (Exception ex)
                {
                    throw new Exception("Nie udało się pobrać towarów z nexo: " + ex.Message);
                }

                // An empty list is turned into an error and logged by the outer catch. The run
                // then ends without sending anything.
                if (products.Count == 0)
                    throw new Exception("Nie znaleziono żadnych towarów do sklepu internetowego w nexo.\nSprawdź, czy asortymenty mają ustawiony parametr \"Pozycja do sklepu internetowego\".");

                int stalaDoZmniejszeniaStanu = 0;

                try
                {
                    // If the STANY_POMNIEJSZ row is missing or not a whole number, First or Parse
                    // throws. The value then stays 0 and no stock is reduced.
                    stalaDoZmniejszeniaStanu = Int32.Parse(UstawieniaGlobalne.db.Ustawienia
                        .Where(u => u.Nazwa == "STANY_POMNIEJSZ").First().Wartosc);
                }
                catch (Exception)
                {
                    // Nie udalo sie, wiec stan nie zostanie pomniejszony
                }

                // Phase one handles only combinations. Their stock is queued together with the
                // parent's ProductData, and phase two skips any product that has combinations.
                LinkerProductBase kombinacja = null;

                // najpierw etap analizy kombinacji (mają prawo nie mieć stanu)
                for (int i = 0; i < products.Count; i++)
                {
                    // Cancelling breaks the inner loop. The outer loop then stops at its next
                    // check, so at most the current combination finishes.
                    if (erpToShoperWorker.CancellationPending)
                        break;

                    for (int kom = 0; kom < products[i].Combinations.Count; kom++)
                    {
                        if (erpToShoperWorker.CancellationPending)
                            break;

                        // GUI_OnPostepPrac is called directly on the worker thread here. Progress
                        // counts products (i + 1 of products.Count), not combinations.
                        GUI_OnPostepPrac(i + 1, products.Count, "Analiza kombinacji "
                            + products[i].Combinations[kom].ProductData.Reference + " " + products[i].Combinations[kom].ProductData.Name);
                        try
                        {
                            kombinacja = products[i].Combinations[kom].ProductData;
                            kombinacja = KonwerterTw_ErpShop.KonwertujDlaSklepu(kombinacja);
                            string magazyn = "";
                            decimal stan = NexoHelper.Towary.PobierzStanSumaryczny(kombinacja.ErpID, eLinker_ParametryStanow.Magazyny, out magazyn);

                            // pomniejszamy stan o wartosc ustalona
                            stan = ((int)stan - stalaDoZmniejszeniaStanu) < 0 ? 0 : (int)stan - stalaDoZmniejszeniaStanu;

                            UstawieniaGlobalne.ShoperHelper.Stocks.DodajDoWyslania(stan, products[i].ProductData, kombinacja);

                        } catch (Exception ex)
                        {
                            // A failing combination is only logged as an error. The loop goes on
                            // with the next combination.
                            erpToShoperWorker.ReportProgress(1, new WiadomoscLoga("Błąd mapowania kombinacji " + products[i].Combinations[kom].ProductData.Reference
                                + "  produktu " + products[i].ProductData.Name + ": " + ex.Message, ERodzajInfo.Error));
                        }
                    } // koniec analizy kombinacji 
                } // koniec wszyskich produktów z nexo

                // etap analizy produktów
                LinkerProduct product = null;

                for (int i = 0; i < products.Count; i++)
                {
                    // Progress is reported before the cancel check, so the label shows the product
                    // at which the stop happened.
                    GUI_OnPostepPrac(i + 1, products.Count, "Analiza " + products[i].ProductData.Reference + " " + products[i].ProductData.Name);

                    if (erpToShoperWorker.CancellationPending)
                        break;

                    // Only products without combinations are queued here, with null as the
                    // combination. Products with combinations were already handled in phase one.
                    if (products[i].Combinations.Count == 0)
                    {
                        try
                        {
                            product = products[i];

                            try
                            {
                                // The converted data replaces product.ProductData, so the ErpID
                                // read below is the one after conversion.
                                product.ProductData = KonwerterTw_ErpShop.KonwertujDlaSklepu(product.ProductData);
                            } catch (Exception conv)
                            {
                                throw conv;
                            }

                            decimal stan = 0;
                            try
                            {
                                string magazyn = "";
                                stan = NexoHelper.Towary.PobierzStanSumaryczny(products[i].ProductData.ErpID, eLinker_ParametryStanow.Magazyny, out magazyn);

                                // pomniejszamy stan o wartosc ustalona
                                stan = ((int)stan - stalaDoZmniejszeniaStanu) < 0 ? 0 : (int)stan - stalaDoZmniejszeniaStanu;

                            }
                            catch (Exception stanEx)
                            {
                                throw new Exception("Błąd podczas pobierania stanu z nexo: " + stanEx.Message);
                            }

                            try
                            {
                                UstawieniaGlobalne.ShoperHelper.Stocks.DodajDoWyslania(stan, product.ProductData, null);
                            }
                            catch (Exception executorEx)
                            {
                                throw new Exception("Błąd podczas pobierania stanu produktu ze sklepu: " + executorEx.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure for this product (conversion, stock read or queuing) is
                            // logged once with its wrapped message, and the loop continues.
                            erpToShoperWorker.ReportProgress(1, new WiadomoscLoga("Błąd mapowania produktu: " + ex.Message, ERodzajInfo.Error));
                        }
                    }

                    // product is set only when this iteration processed a product without
                    // combinations. Disposing it and resetting it to null means each product is
                    // disposed at most once and never carried into the next iteration.
                    if (product != null)
                    {
                        product.Dispose();
                        product = null;
                    }
                }

                // After a cancel, nothing queued is sent. The cleanup below still runs.
                if (!erpToShoperWorker.CancellationPending)
                {
                    try
                    {
                        // All stock levels queued in both phases are sent in this one call, after
                        // every product has been analysed.
                        UstawieniaGlobalne.ShoperHelper.Stocks.WyslijStany();
                    }
                    catch (Exception ex)
                    {
                        // zabezpieczenie przed wyciekiem pamieci, ktora nie zostanie zwolniona
                        try
                        {
                            // On a send failure, the product list and the Stocks buffers are
                            // cleared before the error is rethrown. The normal cleanup further
                            // down is skipped by the throw, so it has to happen here.
                            if (products != null)
                            {
                                products.Clear();
                                products = null;
                            }
                            UstawieniaGlobalne.ShoperHelper.Stocks.CzyscPamiec();
                        } catch(Exception) { }

                        // The rethrow is caught by the outer catch and written to the log, so
                        // e.Error stays null for this case.
                        throw new Exception("Błąd podczas wysyłki stanów: " + ex.Message);
                    }
                }

                // Reached after a successful send or a cancel. Errors during cleanup are ignored.
                try
                {
                    if (products != null)
                    {
                        products.Clear();
                        products = null;
                    }
                    UstawieniaGlobalne.ShoperHelper.Stocks.CzyscPamiec();
                }
                catch (Exception ) { }

                
            }
            catch (Exception ex)
            {
                // Errors caught here go to the log list as ERodzajInfo.Error. The run still ends
                // normally, and RunWorkerCompleted adds "ZAKOŃCZONO".
                erpToShoperWorker.ReportProgress(1, new WiadomoscLoga(ex.Message, ERodzajInfo.Error));
            }
        }
        /// <summary>
        /// Runs on the UI thread for each ReportProgress call. It shows the static counters last
        /// set by GUI_OnPostepPrac, not the percentage passed to ReportProgress, which is always 1
        /// here.
        /// </summary>
        private void erpToShoperWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // produkty
            if (stockSum > 0)
            {
                productsLabel.Content = "Synchronizacja: " + stockIdx + "/" + stockSum;
                // Integer percentage, e.g. product 37 of 120 gives 3700 / 120 = 30. The guard on
                // stockSum avoids dividing by zero before the first progress report.
                productsProgressBar.Value = stockIdx * 100 / stockSum;
            }

            // podprodukty = kombinacje
            if (subProductSum > 0)
            {
                subProductsProgressBar.Value = subProductIdx * 100 / subProductSum;
            }
            opisLabel.Content = opisPrac;

            // wyswietl w labelu
            if (e.UserState != null)
            {
                // Only WiadomoscLoga payloads are logged. Calls without a payload just refresh the
                // labels.
                WiadomoscLoga wiadomosc = e.UserState as WiadomoscLoga;
                if (wiadomosc != null)
                {
                    FunkcjeUI.DodajLogListBox(listBoxLogi, wiadomosc, ETypyLogow.STANY_ErpToShop);
                }
            }
            if (wiadomoscLog != null)
            {
                FunkcjeUI.DodajLogListBox(listBoxLogi, wiadomoscLog, ETypyLogow.STANY_ErpToShop);
                wiadomoscLog = null;
            }

            if (syncStart != null)
            {
                // The estimate comes from the elapsed time since syncStart and the product
                // counters.
                labelEstymowanyCzas.Content = "Szacunkowy czas do końca: " + LinkFunctions.EstymowanyCzas(syncStart.Value, stockIdx, stockSum);
            }
        }
        private void erpToShoperWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork ends by any path. It releases the database lock
            // taken in DoWork and restores the idle look of the controls.
            syncStart = null;
            labelEstymowanyCzas.Visibility = Visibility.Hidden;
            UstawieniaGlobalne.ZablokujBaze = false;
            UstawUI(true);
            opisLabel.Content = "Zakończono";
            productsLabel.Content = "";
            productsProgressBar.Value = 0;
            subProductsProgressBar.Value = 0;

            // e.Error is set only by exceptions thrown outside DoWork's own try block, such as a
            // failure while loading settings or downloading store data.
            if (e.Error != null)
                FunkcjeUI.DodajLogListBox(listBoxLogi, new WiadomoscLoga(e.Error.Message, ERodzajInfo.Error), ETypyLogow.STANY_ErpToShop);
            FunkcjeUI.DodajLogListBox(listBoxLogi, new WiadomoscLoga("ZAKOŃCZONO", ERodzajInfo.Success), ETypyLogow.STANY_ErpToShop);
            // The log items are saved without awaiting, so the handler returns before the write
            // finishes.
            Logs.Zapisz_Stock_ErpToShop(listBoxLogi.Items).ConfigureAwait(false);
        }
        private void DodajInfoOSynchronizacji_EdoS(int idTwSklep, int idTwErp, bool status)
        {
            // dodaj informacje, że ta para produktów (ta synchronizacja dotyczy pary!) już były zsynchronizowane
            Powiazanie powiazanie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTwErp && pow.ID_TW_Sklep == idTwSklep).FirstOrDefault();
            if (powiazanie != null)
            {
                powiazanie.OstatnieSyncStanow = DateTime.Now;
                powiazanie.OstatnieSyncStanowStatus = status;  // czy synchro sie powiodła
                UstawieniaGlobalne.db.Powiazania.Attach(powiazanie);
                UstawieniaGlobalne.db.Entry(powiazanie).State = EntityState.Modified;
                UstawieniaGlobalne.db.SaveChanges();
            }
        }

        /// <summary>
        /// Metoda wywoływana przez komponenty QuabeLia i SklepShopera poprzez ich eventy i odświeżająca UI.
        /// </summary>
        private void GUI_OnPostepPrac(int idx, int suma, string opisPrac = null)
        {
            // Called on the worker thread directly from DoWork and through the helpers' events.
            // All control changes are therefore sent to the UI thread with BeginInvoke, and any
            // exception is ignored.
            try
            {
                // Only a positive index and total update the shared counters used by
                // ProgressChanged. A call with idx 0 still updates the label but leaves the
                // counters as they were.
                if (idx > 0 && suma > 0)
                {
                    stockIdx = idx;
                    stockSum = suma;
                }

                if (suma > 0)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        productsProgressBar.Value = LinkFunctions.CalcPercent(idx, suma);
                    }));
                }

                // The label is updated even when suma is 0, so a call like (0, 0) shows "0/0".
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    productsLabel.Content = idx + "/" + suma;
                }));

                // The lambda captures this call's opisPrac parameter, which hides the static field
                // of the same name. The static field itself is changed only by DoWork.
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

        private void zapiszButton_Click(object sender, RoutedEventArgs e)
        {
            // Saving needs the nexo sphere running. Without it, only a warning is shown, even if
            // nothing was edited.
            if (UstawieniaGlobalne.NexoDostosowane && NexoHelper.CzySferaUruchomiona())
            {
                // With no edits, the click does nothing, which is also what happens when
                // synchronizujButton_Click calls it.
                if (edytowany)
                {
                    if (UstawieniaGlobalne.db != null)
                    {
                        using (var transaction = UstawieniaGlobalne.db.Database.BeginTransaction())
                        {
                            try
                            {
                                Ustawienie ustMagazyn = UstawieniaGlobalne.db.Ustawienia
                                    .Where(u => u.Nazwa.Equals("STANY_MAGAZYN")).FirstOrDefault();

                                // Builds the warehouse list from checked rows, e.g. checked
                                // indexes "1" and "3" give "1;3". No checked row gives "", which
                                // throws and rolls back the transaction.
                                string wybraneMagazyny = String.Join(";", (from m in DostepneMagazyny where m.Checked == true select m.Index).ToArray());

                                if (wybraneMagazyny == null || wybraneMagazyny == "")
                                    throw new Exception("Musisz wybrać przynajmniej jeden magazyn");
                                if (ustMagazyn != null && wybraneMagazyny != null)
                                    ustMagazyn.Wartosc = wybraneMagazyny;

                                UstawieniaGlobalne.db.Entry(ustMagazyn).State = EntityState.Modified;

                                Ustawienie ustPomniejsz = UstawieniaGlobalne.db.Ustawienia
                                    .Where(u => u.Nazwa.Equals("STANY_POMNIEJSZ")).FirstOrDefault();

                                Int32 pomniejszenie = -1;
                                // A value is stored only if the text parses as an Int32.
                                // NumberValidationTextBox allows digits only, so an empty box or a
                                // number too large for Int32 leaves the stored value unchanged.
                                if (Int32.TryParse(pomniejszStanTextBox.Text, out pomniejszenie))
                                {
                                    ustPomniejsz.Wartosc = pomniejszenie.ToString();
                                    UstawieniaGlobalne.db.Entry(ustPomniejsz).State = EntityState.Modified;
                                }

                                Ustawienie ustRezerwacje = UstawieniaGlobalne.db.Ustawienia
                                    .Where(u => u.Nazwa.Equals("STANY_UWZGLEDNIAJ_REZERWACJE")).FirstOrDefault();
                                // Unlike the other two keys, a missing
                                // STANY_UWZGLEDNIAJ_REZERWACJE row is created here. That lets
                                // LadujUstawienia's First() find it on later loads.
                                if (ustRezerwacje != null)
                                {
                                    ustRezerwacje.Wartosc = checkBoxUwzgledniajRezerwacje.IsChecked.Value ? "1" : "0";
                                    UstawieniaGlobalne.db.Entry(ustRezerwacje).State = EntityState.Modified;
                                }
                                else
                                {
                                    ustRezerwacje = new Ustawienie();
                                    ustRezerwacje.Nazwa = "STANY_UWZGLEDNIAJ_REZERWACJE";
                                    ustRezerwacje.Wartosc = checkBoxUwzgledniajRezerwacje.IsChecked.Value ? "1" : "0";
                                    UstawieniaGlobalne.db.Ustawienia.Add(ustRezerwacje);
                                }
                                UstawieniaGlobalne.db.SaveChanges();
                                // Commit comes after SaveChanges, so any exception before this
                                // point rolls back all three settings together.
                                transaction.Commit();
                                edytowany = false;

                                MessageBox.Show("Zapisano ustawienia", "Zapisano", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                            catch (Exception ex)
                            {
                                transaction.Rollback();
                                MessageBox.Show("Błąd zapisu:\n\n" + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            finally
                            {
                                transaction.Dispose();
                            }
                        }

                        // Runs after both success and failure. Since edytowany is now false, the
                        // reload always refreshes the controls, and after a failed save they
                        // return to the stored values.
                        edytowany = false;
                        LadujUstawienia(false);
                    }
                    else
                    {
                        MessageBox.Show("Nie można zapisać ustawień, ponieważ eLinker nie jest zainstalowany lub wystąpił problem z połączeniem z jego bazą danych.", "Nie można zapisać", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            else
            {
                MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // IsVisible keeps changes made while the control is hidden from counting as user
            // edits. CheckBox_CheckChanged routes here with null arguments for the same effect.
            if (this.IsVisible)
                edytowany = true;
        }

        private void CheckBox_CheckChanged(object sender, RoutedEventArgs e)
        {
            Combo_SelectionChanged(null, null);
        }

        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
                edytowany = true;
        }

        private void pomniejszStanTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.IsVisible)
                edytowany = true;
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Marks the input as handled, so it is not inserted, whenever the typed text holds any
            // non-digit. For example "5" is accepted, but "-" or "5a" is rejected.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void buttonWyczyscLogi_Click(object sender, RoutedEventArgs e)
        {
            listBoxLogi.Items.Clear();
        }
        /// <summary>
        /// True restores editing and shows the start button; false locks the settings and shows the
        /// stop button. The stop caption is reset on every call, so the "Zatrzymywanie..." text set
        /// on cancel does not carry into the next run.
        /// </summary>
        private void UstawUI(bool statusObiektow)
        {
            dgvMagazyny.IsEnabled = statusObiektow;
            pomniejszStanTextBox.IsEnabled = statusObiektow;
            zapiszButton.IsEnabled = statusObiektow;
            synchronizujButtonPo.Text = "ZATRZYMAJ";
            checkBoxUwzgledniajRezerwacje.IsEnabled = statusObiektow;

            if (!statusObiektow)
            {
                synchronizujButtonPrzed.Visibility = Visibility.Hidden;
                synchronizujButtonPo.Visibility = Visibility.Visible;
            }
            else
            {
                synchronizujButtonPrzed.Visibility = Visibility.Visible;
                synchronizujButtonPo.Visibility = Visibility.Hidden;
            }
        }

        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ZglosSugestieWindow zglosSugestieWindow = new ZglosSugestieWindow(UstawieniaGlobalne.LicencjaNIP,  UstawieniaGlobalne.ShopBaseUrl, "Stany");
            zglosSugestieWindow.ShowDialog();
        }

        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ZglosBladWindow window = new ZglosBladWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "Stany");
            window.ShowDialog();
        }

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

        private void control_MouseEnter(object sender, MouseEventArgs e)
        {
            WskazowkiPomoc.PobierzPomoc(textBlockPomocy, sender as Control);
        }

        private void textBoxKatalogLogi_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Checks the logs folder first so that the shell can open Logs.Path. Errors while
                // opening are ignored.
                Logs.SprawdzFolderLogow();
                Process.Start(new ProcessStartInfo(Logs.Path) { UseShellExecute = true });
            }
            catch (Exception)
            { }
        }
    }
}
