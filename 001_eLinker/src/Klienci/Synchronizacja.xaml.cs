/*
 * A WPF control that imports customers from the shop into the nexo ERP on a BackgroundWorker. The
 * click handler checks that the nexo sphere is running and the shop is connected. It then copies
 * the radio-button choice into the importuj and aktualizuj flags, disables the button and starts
 * the worker. For each customer, the worker adds or updates the ERP record as the flags allow. It
 * writes its progress into static fields, which ProgressChanged copies to the labels on the UI
 * thread, and completion enables the button again. Other helpers write product link rows to the
 * local database and find a product's last update date.
 */
using eLinker.eLinkerClasses;
using QuabeLia;
using LinkerObjects;
using ShoperSharp.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace eLinker.Klienci
{
    /// <summary>
    /// Interaction logic for Synchronizacja.xaml
    /// </summary>
    public partial class Synchronizacja : UserControl
    {
        /// <summary>
        /// A single worker set up in the constructor; the IsBusy check before RunWorkerAsync keeps
        /// runs from overlapping.
        /// </summary>
        private BackgroundWorker shoperToErpWorker = new BackgroundWorker();
        List<products> produktyPresta;

        //Event handlery
        public Synchronizacja()
        {
            InitializeComponent();

            //Eventhandlery
            shoperToErpWorker.DoWork += prestaToErpWorker_DoWork;
            shoperToErpWorker.ProgressChanged += shoperToErpWorker_ProgressChanged;
            shoperToErpWorker.RunWorkerCompleted += ShoperToErpWorker_RunWorkerCompleted;

            shoperToErpWorker.WorkerSupportsCancellation = true;
            shoperToErpWorker.WorkerReportsProgress = true;
        }

        /// <summary>
        /// Stores the caller's list reference, so later changes to that list show through
        /// produktyPresta.
        /// </summary>
        public void UstawProduktyPresty(List<products> listaProduktow)
        {
            this.produktyPresta = listaProduktow;
        }

        //Wybór operacji
        private void prestaSubiektButton_Click(object sender, RoutedEventArgs e)
        {
            // If either check fails, the method returns before the connection check, so nothing is
            // started.
            if (!UstawieniaGlobalne.NexoDostosowane || !QuabeLia.NexoHelper.CzySferaUruchomiona())
            {
                MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (UstawieniaGlobalne.StatusPolaczeniaShoper == EStatusPolaczeniaShoper.Polaczony)
            {
                // The flags must be read here on the UI thread before the worker starts, because
                // DoWork uses importuj and aktualizuj and cannot touch the radio buttons from its
                // thread.
                UstawWybranyRodzajSync();

                // Stays disabled until ShoperToErpWorker_RunWorkerCompleted enables it again.
                shoperSubiektButton.IsEnabled = false;

                if (!shoperToErpWorker.IsBusy) { shoperToErpWorker.RunWorkerAsync(); }

            }
            else
            {
                MessageBox.Show("Nie połączono ze sklepem. Ustaw połączenie ze API sklepu w zakładce Start.");
            }
        }

        #region "SYNCHRONIZATION Shop to ERP"

        /// <summary>
        /// Runs on the worker thread and never touches controls. Each ReportProgress(0) only
        /// prompts ProgressChanged, which works out the percentage from customerIdx and
        /// customersSum and ignores the passed value.
        /// </summary>
        private void prestaToErpWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The counters are reset so the labels do not show figures from a previous run.
            customerIdx = 0;
            customersSum = 0;
            opisPrac = "Pobieranie klientów ze sklepu...";
            shoperToErpWorker.ReportProgress(0);
            List<LinkerCustomer> klienci;
            try
            {
                klienci = UstawieniaGlobalne.ShoperHelper.Customers.PobierzKlientow();
            }
            catch (Exception ex)
            {
                // When the fetch fails, the error message is reported and the method returns.
                // customersSum is still 0, so ProgressChanged updates only the text, and
                // completion enables the button again.
                opisPrac = "Błąd pobierania klientów ze sklepu: " + ex.Message;
                shoperToErpWorker.ReportProgress(0);
                return;
            }
            // Set only after a successful fetch. With an empty list the loop does not run and the
            // summary reports zeros.
            customersSum = klienci.Count;
            int dodano = 0, zaktualizowano = 0, bledy = 0;
            string demo = "";
            foreach (LinkerCustomer klient in klienci)
            {
                // Cancellation is checked once per customer, before that customer is processed.
                if (shoperToErpWorker.CancellationPending) break;
                // Jak import produktów: wersja DEMO kończy po 10 klientach.
                if (UstawieniaGlobalne.Demo && customerIdx >= 10)
                {
                    // Because customerIdx is incremented before processing, the check trips on the
                    // eleventh customer after ten have been handled. The message is later prefixed
                    // to the summary.
                    demo = "Wersja DEMO, więc zatrzymanie po 10 klientach. ";
                    break;
                }
                // Incremented before the try block, so customers that fail still count towards
                // progress.
                customerIdx++;
                try
                {
                    opisPrac = klient.Email;
                    // A negative result is treated as "not found"; any other value is the ERP id
                    // passed to Aktualizuj.
                    int idKh = NexoHelper.Klienci.CzyIstnieje(klient);
                    // A missing customer with importuj off, or an existing one with aktualizuj
                    // off, is skipped without changing any counter.
                    if (idKh < 0 && importuj)
                    {
                        NexoHelper.Klienci.Dodaj(klient);
                        dodano++;
                    }
                    else if (idKh >= 0 && aktualizuj)
                    {
                        // A false return from Aktualizuj counts as an error rather than an update.
                        if (NexoHelper.Klienci.Aktualizuj(idKh, klient)) zaktualizowano++;
                        else bledy++;
                    }
                }
                catch (Exception ex)
                {
                    // An exception affects only this customer: it is counted, its message is
                    // shown, and the loop goes on to the next customer.
                    bledy++;
                    opisPrac = klient.Email + ": " + ex.Message;
                }
                shoperToErpWorker.ReportProgress(0);
            }
            opisPrac = demo + "Zakończono. Dodano: " + dodano + ", zaktualizowano: " + zaktualizowano + ", błędy: " + bledy;
            shoperToErpWorker.ReportProgress(0);
        }

        /// <summary>
        /// These static fields are shared by every instance of the control. The worker thread
        /// writes them, and ProgressChanged reads them on the UI thread.
        /// </summary>
        private static int customerIdx = 0;
        private static int customersSum = 0;
        private static string opisPrac = "";

        /// <summary>
        /// Example: with 3 of 8 customers done, the label shows "3/8" and the bar gets 3*100/8 = 37
        /// by integer division.
        /// </summary>
        private void shoperToErpWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (customersSum > 0)
            {
                customersLabel.Content = customerIdx.ToString() + "/" + customersSum.ToString();
                progressBar.Value = customerIdx * 100 / customersSum;
            }
            opisLabel.Content = opisPrac;
        }

        /// <summary>
        /// Runs after every run, including one ended by a fetch error, so the button is always
        /// enabled again.
        /// </summary>
        private void ShoperToErpWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            shoperSubiektButton.IsEnabled = true;
        }

        #endregion
        #region "SYNCHRONIZATION ERP to Shop"
        /// <summary>
        /// Both default to true but are overwritten by UstawWybranyRodzajSync before each run.
        /// </summary>
        private bool importuj = true;
        private bool aktualizuj = true;

        /// <summary>
        /// If no radio button is checked, both flags become false and the worker walks the list
        /// without adding or updating anything.
        /// </summary>
        private void UstawWybranyRodzajSync()
        {
            // Oba "Aktualizuj i importuj" dodają i aktualizują; "Tylko importuj" nie aktualizuje,
            // "Tylko aktualizuj" nie dodaje.
            importuj = updImpRadioButton.IsChecked.Value || impRadioButton.IsChecked.Value || updImpAllRadioButton.IsChecked.Value;
            aktualizuj = updImpRadioButton.IsChecked.Value || updRadioButton.IsChecked.Value || updImpAllRadioButton.IsChecked.Value;
        }
        #endregion

        #region "Towary ERP -> Shop"
        /// <summary>
        /// For each target category, reuses the most specific existing link row: shop+ERP+category,
        /// then ERP+category, then ERP only with a category outside the list, so another target's
        /// row is not taken over. If none exists, it adds a new row. Every field is
        /// overwritten and the shop-to-ERP sync is marked successful now. p.category_id must have a
        /// value, or .Value throws. An empty category list writes nothing.
        /// </summary>
        private void DodajInfoOSynchronizacji_DoERP(ShoperSharp.Entities.products p, int idTw, LinkerCustomer preC, List<int> idKatPowinno)
        {

            for (var x = 0; x < idKatPowinno.Count; x++)
            {
                // This local aktualizuj hides the class field. It records whether the row came
                // from the database and decides between Attach with Modified and Add.
                bool aktualizuj = true;

                var idKat = idKatPowinno[x];
                var postProdukt = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_Sklep == p.product_id && pow.ID_TW_ERP == idTw && pow.ID_Kat_Powinno == idKat).FirstOrDefault();
                if (postProdukt == null)
                {
                    postProdukt = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTw && pow.ID_Kat_Powinno == idKat).FirstOrDefault();
                }
                if (postProdukt == null)
                {
                    // Rows whose category is already in the target list are excluded, so a row
                    // written for one target category in an earlier pass is not overwritten by the
                    // next one.
                    postProdukt = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTw && !idKatPowinno.Contains(pow.ID_Kat_Powinno)).FirstOrDefault();
                }
                if (postProdukt == null)
                {
                    postProdukt = new Powiazanie();
                    aktualizuj = false;
                }

                postProdukt.ID_Kat_Jest = p.category_id.Value;
                postProdukt.ID_TW_ERP = idTw;
                postProdukt.ID_TW_Sklep = p.product_id;
                postProdukt.ID_Kat_Powinno = idKatPowinno[x];
                postProdukt.OstatnieSyncSdoE_Status = true;
                postProdukt.OstatnieSyncSdoE = DateTime.Now;

                if (aktualizuj)
                {
                    UstawieniaGlobalne.db.Powiazania.Attach(postProdukt);
                    UstawieniaGlobalne.db.Entry(postProdukt).State = System.Data.Entity.EntityState.Modified;
                    // SaveChanges runs in every pass, so a row added in one pass is visible to the
                    // database queries in the next.
                    UstawieniaGlobalne.db.SaveChanges();
                }
                else
                {
                    UstawieniaGlobalne.db.Powiazania.Add(postProdukt);
                    UstawieniaGlobalne.db.SaveChanges();
                }
            }
        }


        /// <summary>
        /// For each link row of ERP product idTw, finds a row to overwrite using the same fallback
        /// order as DodajInfoOSynchronizacji_DoERP, except that the last query accepts any row for
        /// idTw. It then marks the ERP-to-shop sync as successful now. If idTw has no rows, nothing
        /// is written.
        /// </summary>
        private void DodajInfoOSynchronizacji_DoSklepu(ShoperSharp.Entities.products p, int idTw, LinkerCustomer preC)
        {
            // The rows are copied into a list before the loop, so saves made inside the loop do
            // not change the count being iterated.
            List<Powiazanie> powinno = new List<Powiazanie>(UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTw).ToList());

            for (var x = 0; x < powinno.Count; x++)
            {
                bool aktualizuj = true;

                var idKat = powinno[x].ID_Kat_Powinno;
                var postProdukt = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_Sklep == p.product_id && pow.ID_TW_ERP == idTw && pow.ID_Kat_Powinno == idKat).FirstOrDefault();
                if (postProdukt == null)
                {
                    postProdukt = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTw && pow.ID_Kat_Powinno == idKat).FirstOrDefault();
                }
                if (postProdukt == null)
                {
                    postProdukt = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_ERP == idTw).FirstOrDefault();
                }
                if (postProdukt == null)
                {
                    postProdukt = new Powiazanie();
                    aktualizuj = false;
                }

                // p.category_id must have a value, or .Value throws.
                postProdukt.ID_Kat_Jest = p.category_id.Value;
                postProdukt.ID_TW_ERP = idTw;
                postProdukt.ID_TW_Sklep = p.product_id;
                postProdukt.ID_Kat_Powinno = powinno[x].ID_Kat_Powinno;
                postProdukt.OstatnieSyncEdoS_Status = true;
                postProdukt.OstatnieSyncEdoS = DateTime.Now;

                if (aktualizuj)
                {
                    UstawieniaGlobalne.db.Powiazania.Attach(postProdukt);
                    UstawieniaGlobalne.db.Entry(postProdukt).State = System.Data.Entity.EntityState.Modified;
                    UstawieniaGlobalne.db.SaveChanges();
                }
                else
                {
                    UstawieniaGlobalne.db.Powiazania.Add(postProdukt);
                    UstawieniaGlobalne.db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns 1900-01-01 when the shop product has no link row, or its most recent ERP-to-shop
        /// sync failed or has no date. Otherwise it returns the earlier of that sync time and the
        /// latest modification date of the linked ERP products. Example: sync at 10:00 and a
        /// modification at 09:00 give 09:00; a modification at 11:00 gives 10:00.
        /// </summary>
        private DateTime PobierzDateOstatniejAktualizacji(ShoperSharp.Entities.products p)
        {
            var ostatnie = UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_Sklep == p.product_id).OrderByDescending(pow => pow.OstatnieSyncEdoS).FirstOrDefault();
            if (ostatnie == null) { return new DateTime(1900, 1, 1); }

            if (!ostatnie.OstatnieSyncEdoS_Status) { return new DateTime(1900, 1, 1); }

            if (ostatnie.OstatnieSyncEdoS.HasValue)
            {
                // Collects the ERP ids of every row linked to this shop product. An ERP id can
                // appear more than once.
                var lista = new List<Powiazanie>(UstawieniaGlobalne.db.Powiazania.Where(pow => pow.ID_TW_Sklep == p.product_id).ToList());
                var idTwPowiazane = lista.Select(pow => pow.ID_TW_ERP).ToList();

                var dataOstModTw = QuabeLia.NexoHelper.Towary.OstatniaDataModyfikacji(idTwPowiazane);

                if (dataOstModTw < ostatnie.OstatnieSyncEdoS.Value) { return dataOstModTw; }

                return ostatnie.OstatnieSyncEdoS.Value;
            }
            return new DateTime(1900, 1, 1);
        }
        #endregion

        /// <summary>
        /// Posts both updates through the dispatcher, so it can be called from any thread. suma
        /// must be nonzero because the percentage divides by it.
        /// </summary>
        private void GUI_OnPostepPrac(int idx, int suma)
        {

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
            {
                progressBar.Value = idx * 100 / suma;
            }));
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
            {
                customersLabel.Content = idx.ToString() + "/" + suma.ToString();
            }));
        }
    }
}
