/*
 * Lets the user set, in minutes, how often five automatic synchronizations run between the shop
 * and the ERP (orders in both directions, stock levels, products in both directions), saves those
 * values to application settings and drives the countdowns. Each direction has a static one-second
 * timer and a static seconds counter. ZaladujTimery zeroes the counter and enables the timer only
 * for a positive setting. On each tick the handler starts the matching button handler on the
 * assigned synchronization window once the counter reaches the interval, shows a waiting message
 * while that window's worker is busy, or counts one second and shows the time left. Saving writes
 * the settings and then re-arms every timer.
 */
using QuabeLia;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Input;

namespace eLinker.Ustawienia
{
    public partial class Ustawienia : UserControl
    {
        /// <summary>
        /// These are the synchronization windows whose button handlers and background workers the
        /// tick handlers use. While a window is null, its handlers only count down and show the
        /// remaining time.
        /// </summary>
        public Zamowienia.Synchronizacja SynchroZamowieniaWindow { get; set; }
        public Stany.Synchronizacja SynchroStanyWindow { get; set; }
        public Towary.Synchronizacja SynchroTowaryWindow { get; set; }

        /// <summary>
        /// These static timer and counter pairs are shared by every instance of this control. Each
        /// timer ticks once per second, and its counter holds the seconds counted since the last
        /// trigger or reset.
        /// </summary>
        static Timer timerSyncZamowieniaSklepNexo = new Timer(1000);
        static int timerSyncZamowieniaSklepNexo_Sekund = 0;
        static Timer timerSyncZamowieniaNexoSklep = new Timer(1000);
        static int timerSyncZamowieniaNexoSklep_Sekund = 0;
        static Timer timerSyncStanyNexoSklep = new Timer(1000);
        static int timerSyncStanyNexoSklep_Sekund = 0;
        static Timer timerSyncTowaryNexoSklep = new Timer(1000);
        static int timerSyncTowaryNexoSklep_Sekund = 0;
        static Timer timerSyncTowarySklepNexo = new Timer(1000);
        static int timerSyncTowarySklepNexo_Sekund = 0;

        public Ustawienia()
        {
            InitializeComponent();
            // Handlers are attached at construction, but the timers stay disabled until
            // ZaladujTimery enables them.
            timerSyncZamowieniaSklepNexo.Elapsed += new System.Timers.ElapsedEventHandler(timerSyncZamowieniaSklepNexo_Elapsed);
            timerSyncZamowieniaNexoSklep.Elapsed += new System.Timers.ElapsedEventHandler(timerSyncZamowieniaNexoSklep_Elapsed);
            timerSyncStanyNexoSklep.Elapsed += new System.Timers.ElapsedEventHandler(timerSyncStanyNexoSklep_Elapsed);
            timerSyncTowaryNexoSklep.Elapsed += new System.Timers.ElapsedEventHandler(timerSyncTowaryNexoSklep_Elapsed);
            timerSyncTowarySklepNexo.Elapsed += new System.Timers.ElapsedEventHandler(timerSyncTowarySklepNexo_Elapsed);

            // Fills the text boxes from the saved settings, then arms the timers.
            LadujUstawienia();
        }

        public void LadujUstawienia()
        {
            try
            {
                textBox_SyncTwNexoSklep.Text = Properties.Settings.Default.auto_sync_tw_nexoSklep.ToString();
                textBox_SyncStanyNexoSklep.Text = Properties.Settings.Default.auto_sync_stany_nexoSklep.ToString();
                textBox_SyncZamSklepNexo.Text = Properties.Settings.Default.auto_sync_zam_sklepNexo.ToString();
                textBox_SyncZamNexoSklep.Text = Properties.Settings.Default.auto_sync_zam_nexoSklep.ToString();
                textBox_SyncTwSklepNexo.Text = Properties.Settings.Default.auto_sync_tw_sklepNexo.ToString();
            }
            catch (Exception ex) { }
            // This runs even if filling the text boxes threw, so the timers still follow the saved
            // settings.
            ZaladujTimery();
        }

        /// <summary>
        /// Applies the same steps to each of the five timers: disable it, zero its counter, set
        /// AutoReset so it keeps ticking every second, and enable it only when its minutes setting
        /// is above zero. A setting of 0 leaves that synchronization switched off. Calling this
        /// again restarts every countdown from zero.
        /// </summary>
        private void ZaladujTimery()
        {
            #region Auto z Sklepu do nexo (zamówienia)
            // Disabling first also stops a timer whose setting has just been changed to 0.
            timerSyncZamowieniaSklepNexo.Enabled = false;
            timerSyncZamowieniaSklepNexo_Sekund = 0;
            timerSyncZamowieniaSklepNexo.AutoReset = true;
            if (Properties.Settings.Default.auto_sync_zam_sklepNexo > 0)
            {
                timerSyncZamowieniaSklepNexo.Enabled = true;
            }
            #endregion

            #region Auto z nexo do sklepu (paczka i status zamówienia)
            timerSyncZamowieniaNexoSklep.Enabled = false;
            timerSyncZamowieniaNexoSklep_Sekund = 0;
            timerSyncZamowieniaNexoSklep.AutoReset = true;
            if (Properties.Settings.Default.auto_sync_zam_nexoSklep > 0)
            {
                timerSyncZamowieniaNexoSklep.Enabled = true;
            }
            #endregion

            #region Auto z nexo do sklepu (stany)
            timerSyncStanyNexoSklep.Enabled = false;
            timerSyncStanyNexoSklep_Sekund = 0;
            timerSyncStanyNexoSklep.AutoReset = true;
            if (Properties.Settings.Default.auto_sync_stany_nexoSklep > 0)
            {
                timerSyncStanyNexoSklep.Enabled = true;
            }
            #endregion

            #region Auto z nexo do sklepu (wszystkie towary)
            timerSyncTowaryNexoSklep.Enabled = false;
            timerSyncTowaryNexoSklep_Sekund = 0;
            timerSyncTowaryNexoSklep.AutoReset = true;
            if (Properties.Settings.Default.auto_sync_tw_nexoSklep > 0)
            {
                timerSyncTowaryNexoSklep.Enabled = true;
            }
            #endregion

            #region Auto ze sklepu do nexo (towary)
            timerSyncTowarySklepNexo.Enabled = false;
            timerSyncTowarySklepNexo_Sekund = 0;
            timerSyncTowarySklepNexo.AutoReset = true;
            if (Properties.Settings.Default.auto_sync_tw_sklepNexo > 0)
            {
                timerSyncTowarySklepNexo.Enabled = true;
            }
            #endregion
        }

        /// <summary>
        /// Each tick picks one of three outcomes. Example with auto_sync_zam_sklepNexo = 5:
        /// czasSekund is 300. The counter climbs 1, 2, … and the label shows 0d 00g 04m 59s, then
        /// 58s, and so on. At the first tick where the counter is 300 and the order-download worker
        /// is idle, the counter goes back to 0 and the download is started.
        /// </summary>
        void timerSyncZamowieniaSklepNexo_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The setting is read on every tick, so a saved change moves the threshold at once.
            // The counter itself is reset only by ZaladujTimery or by a trigger.
            int czasSekund = Properties.Settings.Default.auto_sync_zam_sklepNexo * 60;

            // Triggers only when the interval has elapsed, the setting is non-zero and the
            // shop-to-ERP worker is idle. The counter is reset here on the timer's thread before
            // the UI call is queued.
            if ((SynchroZamowieniaWindow != null) && (czasSekund <= timerSyncZamowieniaSklepNexo_Sekund) && (czasSekund != 0) && (!SynchroZamowieniaWindow.shopToErpWorker.IsBusy))
            {
                timerSyncZamowieniaSklepNexo_Sekund = 0;
                // Elapsed is raised off the UI thread, so the button handler is queued to this
                // control's Dispatcher and called with a null sender and null event args.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    SynchroZamowieniaWindow.buttonPobierzZamowienia_Click(null,null);
                }));
            }
            else if ((SynchroZamowieniaWindow != null) && (SynchroZamowieniaWindow.shopToErpWorker != null) && (SynchroZamowieniaWindow.shopToErpWorker.IsBusy)){
                // While the worker is busy the counter does not advance. The countdown pauses at
                // its current value, or waits at the threshold, until the operation finishes.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    labelPozostaloZamSklepNexo.Content = "(oczekiwanie na zakończenie operacji)";
                }));
            }
            else
            {
                // Counting happens only in this branch, that is, when nothing was triggered and no
                // worker is busy.
                timerSyncZamowieniaSklepNexo_Sekund++;
                TimeSpan wynik = TimeSpan.FromSeconds(czasSekund - timerSyncZamowieniaSklepNexo_Sekund);
                // Days use D1 and the other parts use D2. For example, 3725 seconds left gives 0d
                // 01g 02m 05s.
                string czas = string.Format("{0:D1}d {1:D2}g {2:D2}m {3:D2}s", wynik.Days, wynik.Hours, wynik.Minutes, wynik.Seconds);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    labelPozostaloZamSklepNexo.Content = "(do następnej pozostało: " + czas + ")";
                }));
            }
        }

        /// <summary>
        /// Uses the same three-way logic as the handler above. It sends order status and parcel
        /// data from the ERP to the shop, using erpToShopWorker, its own counter and its own label.
        /// </summary>
        void timerSyncZamowieniaNexoSklep_Elapsed(object sender, ElapsedEventArgs e)
        {
            int czasSekund = Properties.Settings.Default.auto_sync_zam_nexoSklep * 60;

            if ((SynchroZamowieniaWindow != null) && (czasSekund <= timerSyncZamowieniaNexoSklep_Sekund) && (czasSekund != 0) && (!SynchroZamowieniaWindow.erpToShopWorker.IsBusy))
            {
                timerSyncZamowieniaNexoSklep_Sekund = 0;
                this.Dispatcher.BeginInvoke(new Action(() => {
                    SynchroZamowieniaWindow.buttonSyncStatusyZamowien_Click(null, null);
                }));
            }
            else if ((SynchroZamowieniaWindow != null) && (SynchroZamowieniaWindow.erpToShopWorker != null) && (SynchroZamowieniaWindow.erpToShopWorker.IsBusy))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    labelPozostaloZamNexoSklep.Content = "(oczekiwanie na zakończenie operacji)";
                }));
            }
            else
            {
                timerSyncZamowieniaNexoSklep_Sekund++;
                TimeSpan wynik = TimeSpan.FromSeconds(czasSekund - timerSyncZamowieniaNexoSklep_Sekund);
                string czas = string.Format("{0:D1}d {1:D2}g {2:D2}m {3:D2}s", wynik.Days, wynik.Hours, wynik.Minutes, wynik.Seconds);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    labelPozostaloZamNexoSklep.Content = "(do następnej pozostało: " + czas + ")";
                }));
            }
        }

        /// <summary>
        /// Uses the same three-way logic for stock levels from the ERP to the shop. It works on
        /// SynchroStanyWindow and its erpToShoperWorker.
        /// </summary>
        void timerSyncStanyNexoSklep_Elapsed(object sender, ElapsedEventArgs e)
        {
            int czasSekund = Properties.Settings.Default.auto_sync_stany_nexoSklep * 60;

            if ((SynchroStanyWindow != null) && (czasSekund <= timerSyncStanyNexoSklep_Sekund) && (czasSekund != 0) && (!SynchroStanyWindow.erpToShoperWorker.IsBusy))
            {
                timerSyncStanyNexoSklep_Sekund = 0;
                this.Dispatcher.BeginInvoke(new Action(() => {
                    SynchroStanyWindow.synchronizujButton_Click(null,null);
                }));
            }
            else if ((SynchroStanyWindow != null) && (SynchroStanyWindow.erpToShoperWorker != null) && (SynchroStanyWindow.erpToShoperWorker.IsBusy))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    labelPozostaloStanyNexoSklep.Content = "(oczekiwanie na zakończenie operacji)";
                }));
            }
            else
            {
                timerSyncStanyNexoSklep_Sekund++;
                TimeSpan wynik = TimeSpan.FromSeconds(czasSekund - timerSyncStanyNexoSklep_Sekund);
                string czas = string.Format("{0:D1}d {1:D2}g {2:D2}m {3:D2}s", wynik.Days, wynik.Hours, wynik.Minutes, wynik.Seconds);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    labelPozostaloStanyNexoSklep.Content = "(do następnej pozostało: " + czas + ")";
                }));
            }
        }

        /// <summary>
        /// Uses the same three-way logic for all products from the ERP to the shop. It uses
        /// SynchroTowaryWindow.erpToShoperWorker and starts subiektShoperButton_Click.
        /// </summary>
        void timerSyncTowaryNexoSklep_Elapsed(object sender, ElapsedEventArgs e)
        {
            int czasSekund = Properties.Settings.Default.auto_sync_tw_nexoSklep * 60;

            if ((SynchroTowaryWindow != null) && (czasSekund <= timerSyncTowaryNexoSklep_Sekund) && (czasSekund != 0) && (!SynchroTowaryWindow.erpToShoperWorker.IsBusy))
            {
                timerSyncTowaryNexoSklep_Sekund = 0;
                this.Dispatcher.BeginInvoke(new Action(() => {
                    SynchroTowaryWindow.subiektShoperButton_Click(null, null);
                }));
            }
            else if ((SynchroTowaryWindow != null) && (SynchroTowaryWindow.erpToShoperWorker != null) && (SynchroTowaryWindow.erpToShoperWorker.IsBusy))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    labelPozostaloTwNexoSklep.Content = "(oczekiwanie na zakończenie operacji)";
                }));
            }
            else
            {
                timerSyncTowaryNexoSklep_Sekund++;
                TimeSpan wynik = TimeSpan.FromSeconds(czasSekund - timerSyncTowaryNexoSklep_Sekund);
                string czas = string.Format("{0:D1}d {1:D2}g {2:D2}m {3:D2}s", wynik.Days, wynik.Hours, wynik.Minutes, wynik.Seconds);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    labelPozostaloTwNexoSklep.Content = "(do następnej pozostało: " + czas + ")";
                }));
            }
        }

        /// <summary>
        /// Uses the same three-way logic for products from the shop to the ERP. It shares
        /// SynchroTowaryWindow with the handler above but checks shoperToErpWorker. Saving keeps at
        /// most one of the two product intervals positive, so normally only one of these two timers
        /// runs.
        /// </summary>
        void timerSyncTowarySklepNexo_Elapsed(object sender, ElapsedEventArgs e)
        {
            int czasSekund = Properties.Settings.Default.auto_sync_tw_sklepNexo * 60;

            if ((SynchroTowaryWindow != null) && (czasSekund <= timerSyncTowarySklepNexo_Sekund) && (czasSekund != 0) && (!SynchroTowaryWindow.shoperToErpWorker.IsBusy))
            {
                timerSyncTowarySklepNexo_Sekund = 0;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SynchroTowaryWindow.shoperSubiektButton_Click(null, null);
                }));
            }
            else if ((SynchroTowaryWindow != null) && (SynchroTowaryWindow.shoperToErpWorker != null) && (SynchroTowaryWindow.shoperToErpWorker.IsBusy))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    labelPozostaloTwSklepNexo.Content = "(oczekiwanie na zakończenie operacji)";
                }));
            }
            else
            {
                timerSyncTowarySklepNexo_Sekund++;
                TimeSpan wynik = TimeSpan.FromSeconds(czasSekund - timerSyncTowarySklepNexo_Sekund);
                string czas = string.Format("{0:D1}d {1:D2}g {2:D2}m {3:D2}s", wynik.Days, wynik.Hours, wynik.Minutes, wynik.Seconds);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    labelPozostaloTwSklepNexo.Content = "(do następnej pozostało: " + czas + ")";
                }));
            }
        }

        /// <summary>
        /// Marks typed input as handled when it contains any character outside 0-9, so typing adds
        /// only digits. A box left empty still reaches int.Parse on save and fails there.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens a modal suggestion window with the licence tax number, the shop base URL and
            // this screen's name.
            var okno = new ZglosSugestieWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "Ustawienia");
            okno.ShowDialog();
        }

        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var okno = new ZglosBladWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "Ustawienia");
            okno.ShowDialog();
        }

        /// <summary>
        /// Asks for confirmation of modes that resynchronize everything, checks the product
        /// intervals, writes all five intervals and the shop language to settings, persists them,
        /// and re-arms the timers.
        /// </summary>
        private void zapiszButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult czyZapisac = MessageBoxResult.Yes;
            bool towaryWszystkieOdNowa = false;
            bool zamowieniaWszystkieOdId = false;

            // Reads radio buttons from both the product and the order windows, so both windows
            // must be assigned before saving.
            towaryWszystkieOdNowa = SynchroTowaryWindow.updImpAllRadioButton.IsChecked.Value;
            zamowieniaWszystkieOdId = SynchroZamowieniaWindow.wszystkieOdRadioButton.IsChecked.Value;

            // If either window is set to synchronize everything from scratch each time, the user
            // must answer Yes. Answering No skips saving and leaves the timers unchanged.
            if (towaryWszystkieOdNowa || zamowieniaWszystkieOdId)
            {
                string syncOdNowa = "";
                if (towaryWszystkieOdNowa) { syncOdNowa = syncOdNowa + "Synchronizacja Towarów - wszystkie od nowa.\n"; }
                if (zamowieniaWszystkieOdId) { syncOdNowa = syncOdNowa + "Synchronizacja Zamówień - wszystkie od zadanego ID.\n"; }


                czyZapisac = MessageBox.Show("Poniższe ustawienia sprawią, że za każdym razem będzie synchronizowane wszystko od nowa:\n\n"
                    + syncOdNowa
                    + "\nByć może o nich zapomniałeś, ale dopuszczamy możliwość, że ustawiłeś je świadomie.\n\nCzy na pewno uruchomić odliczanie do atomatycznych synchronizacji z takimi ustawieniami?",
                    "Czy na pewno synchronizocwać za każdym razem od nowa?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            }
            
            if (czyZapisac == MessageBoxResult.Yes)
            {

                // A field that does not parse stops the checks and assignments at that point.
                // Fields already assigned stay changed in memory without being saved.
                try
                {
                    // Product synchronization is allowed in one direction at a time. If both boxes
                    // are positive, for example 10 and 15, both are set to "0", and those zeros
                    // are what gets saved.
                    if ((int.Parse(textBox_SyncTwNexoSklep.Text) > 0) && (int.Parse(textBox_SyncTwSklepNexo.Text) > 0))
                    {
                        MessageBox.Show("Nie można ustawić jednocześnie synchronizacji towarów ze sklepu do nexo i z nexo do sklepu.", "Nie można zapisać ustawienia", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        textBox_SyncTwSklepNexo.Text = "0";
                        textBox_SyncTwNexoSklep.Text = "0";
                    }
                    // A positive product interval is also refused while the products window is in
                    // selected-products mode. Both product boxes are zeroed, and the other three
                    // intervals are still saved.
                    if ((SynchroTowaryWindow.wybraneRadioButton.IsChecked.Value) && ((int.Parse(textBox_SyncTwNexoSklep.Text) > 0) || (int.Parse(textBox_SyncTwSklepNexo.Text) > 0)))
                    {
                        MessageBox.Show("Nie można zapisać ustawień synchronizacji towarów, gdy jako rodzaj synchronizacji towarów ustawiony jest tryb \"Wybrane produkty ze sklepu\"", "Nie można zapisać ustawienia", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        textBox_SyncTwSklepNexo.Text = "0";
                        textBox_SyncTwNexoSklep.Text = "0";
                    }

                    // Values are parsed again here, from the boxes that the checks above may have
                    // zeroed.
                    Properties.Settings.Default.auto_sync_tw_nexoSklep = int.Parse(textBox_SyncTwNexoSklep.Text);
                    Properties.Settings.Default.auto_sync_stany_nexoSklep = int.Parse(textBox_SyncStanyNexoSklep.Text);
                    Properties.Settings.Default.auto_sync_zam_sklepNexo = int.Parse(textBox_SyncZamSklepNexo.Text);
                    Properties.Settings.Default.auto_sync_tw_sklepNexo = int.Parse(textBox_SyncTwSklepNexo.Text);
                    Properties.Settings.Default.auto_sync_zam_nexoSklep = int.Parse(textBox_SyncZamNexoSklep.Text);
                    // A language error is caught here so it does not stop the intervals from being
                    // saved. The setting stores the value as a 64-bit id, while the shop library
                    // gets the same value as a 32-bit one.
                    try {
                        if (comboBoxJezykSklepu.SelectedValue != null)
                        {
                            Properties.Settings.Default.Shop_IdJezyka = Convert.ToInt64(comboBoxJezykSklepu.SelectedValue);
                            ShoperSharp.GlobalSettings.LangID = Convert.ToInt32(comboBoxJezykSklepu.SelectedValue);
                        }
                    }
                    catch (Exception e2) { }
                    
                    // Save persists the values, and Reload reads them back before the timers are
                    // rebuilt.
                    Properties.Settings.Default.Save(); Properties.Settings.Default.Reload();
                    MessageBox.Show("Zapisano ustawienia", "Zapisano", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Błąd podczas zapisu:\n\n" + ex.Message, "Błąd zapisu", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // This runs after both a successful and a failed save, so the countdowns restart
                // from zero using whatever Properties.Settings.Default now holds in memory.
                ZaladujTimery();
            }
        }
    }
}
