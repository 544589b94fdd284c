/*
 * Main configuration window that ties together three connections: a SQL Server instance holding
 * ERP databases, a shop reached through ShoperHelper, and an in-process ERP session started
 * through NexoHelper. Startup restores saved window and connection settings (UI_Start) and named
 * profiles (Profile), then replays the connection handlers in order: SQL test, shop connect,
 * license check. Once the shop is connected and the ERP session runs, a per-shop eLinker database
 * is found, renamed, installed or reinstalled, and module settings are loaded from it. A
 * background worker runs the adaptation step, and profiles, export and import reuse the same
 * handlers.
 */
using eLinker.eLinkerClasses;
using eLinker.Ustawienia;
using QuabeLia;
using QuabeLia.eLinkerSupport;
using LinkerObjects;
using Microsoft.Win32;
using ShoperSharp;
using ShoperSharp.Entities;
using ShoperSharp.Responses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Serialization;
using eLinker.UI_UserSettings;
using WinForms = System.Windows.Forms;

namespace eLinker
{
    /// <summary>
    /// Logika interakcji dla klasy MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Built by PobierzDanePolaczeniaDB from the SQL text boxes and set to null when the SQL
        /// test fails. Other handlers treat null as "no working database connection", and the value
        /// is handed to BazaHelper and UstawieniaGlobalne.UstawEFeLinkera.
        /// </summary>
        SqlConnectionStringBuilder serverConnBuilder;
        /// <summary>
        /// Shared connection used by the SQL test, WersjaPodmiotu and ZaladujLoginyPodmiotu. Each
        /// of these closes it in a finally block and reopens it only when it finds it closed.
        /// </summary>
        SqlConnection sqlConn = new SqlConnection();
        List<NexoUzytkownik> userzy = new List<NexoUzytkownik>();
        /// <summary>
        /// Set once an ERP launch has been attempted. From then on, buttonDostosujDoNexo_Click
        /// refuses to run until the program restarts.
        /// </summary>
        bool uruchomBylKlikniety = false;
        /// <summary>
        /// Set at the end of the constructor. Until then, listBoxProfile_SelectionChanged ignores
        /// selection changes, so filling the profile list cannot start a profile load before
        /// defaults are applied.
        /// </summary>
        public bool Zaladowany { get; private set; } = false;
        /// <summary>
        /// Counts ignored mouse-enter events. Only the first one is skipped; after that, every
        /// hover shows help.
        /// </summary>
        int countNajechania = 0;

        string nieSkopiowanyPlik = "";
        List<string> PomijajBledyLista = new List<string>();

        /// <summary>
        /// Persisted window and connection state, read and written through Manager. UruchomNexo
        /// reads the SQL and ERP fields from here, not from the controls.
        /// </summary>
        Start UI_Start;
        /// <summary>
        /// Holds the saved profile list. Each call to WczytajListBoxProfili replaces it with a
        /// freshly read object.
        /// </summary>
        Profile Profile;
        /// <summary>
        /// Stops TabControl_SelectionChanged from asking about unsaved changes a second time when
        /// it changes SelectedIndex itself, which raises the event again.
        /// </summary>
        bool pytaloZapisParametrow = false;
        /// <summary>
        /// Set by PobierzInfoONowejWersji only when the server reports a higher version.
        /// labelZglosBlad_MouseUp uses it to block bug reports from outdated installs.
        /// </summary>
        bool JestNowszaWersja = false;
        /// <summary>
        /// Set by SprawdzInstalacjeBazyElinkera whenever it installs a database.
        /// buttonOdswiezBazeElinkera_Click clears it first, so afterwards it tells whether that one
        /// check installed anything.
        /// </summary>
        bool ZreinstalowanoBaze = false;
        /// <summary>
        /// License NIP and shop address captured on the UI thread before the adaptation worker
        /// starts. The worker sends them with its error log because it cannot read WPF controls
        /// from its own thread.
        /// </summary>
        string nipLicencji = "";
        string adresWww = "";

        /// <summary>
        /// Runs Dostosowywacz2.Dostosuj off the UI thread. The handlers are attached once in the
        /// constructor, so each RunWorkerAsync call uses the same pair.
        /// </summary>
        BackgroundWorker bgDostosowywania = new BackgroundWorker();

        /// <summary>
        /// Construction order matters. The profile list is read before defaults, because the choice
        /// between full and basic defaults depends on whether a main profile exists.
        /// </summary>
        public MainWindow()
        {
            Thread.Sleep(200);
            InitializeComponent();
            PomijajBledyLista = ListaDostosowywacza.PobierzListePomijajBlad();

            // Odczytanie danych zapisanych przez użytkownika
            UI_Start = new Start();

            // When WczytajListBoxProfili fails it only shows a message, leaving Profile as it was
            // before the condition below reads it.
            WczytajListBoxProfili();
            if (Profile.ProfileLista != null && Profile.ProfileLista.Count > 0)
            {
                // With a main profile present, only window geometry and ERP names are restored
                // here. Window_ContentRendered then selects that profile, and its selection
                // handler fills the connection fields and runs the connection steps.
                if (Profile.ProfileLista.Any(p=>p.Glowny))
                {
                    UI_ZaladujDomyslne(true);
                    Zaladowany = true;
                }
                else
                {
                    UI_ZaladujDomyslne();
                    Zaladowany = true;
                }
            }
            else
            {
                UI_ZaladujDomyslne();
                Zaladowany = true;
            }
            WskazowkiPomoc.PobierzPomoc(textBlockPomocy, expanderLicencja);

            try
            {
                // The method is async void and returns at its first await, so the rest of the
                // constructor does not wait for the version lookup. Its own try block absorbs the
                // later failures.
                PobierzInfoONowejWersji();
            }
            catch (Exception) { }
            WskazowkiPomoc.PobierzPomoc(textBlockPomocy, "");

            // Hands the three synchronization controls to the settings control, which keeps the
            // references for its own use.
            Ustawienia_Ustawienia.SynchroTowaryWindow = Towary_Synchronizacja;
            Ustawienia_Ustawienia.SynchroZamowieniaWindow = Zamowienia_Synchronizacja;
            Ustawienia_Ustawienia.SynchroStanyWindow = Stany_Synchronizacja;

            // Handlers are attached here, once. buttonDostosujDoNexo_Click only calls
            // RunWorkerAsync.
            bgDostosowywania.DoWork += BgDostosowywania_DoWork;
            bgDostosowywania.RunWorkerCompleted += BgDostosowywania_RunWorkerCompleted;

            // Publishes this window globally so other classes can reach it through
            // UstawieniaGlobalne.
            UstawieniaGlobalne.MainWindowRef = this;
        }

        /// <summary>
        /// Runs after the first render, when Zaladowany is already true. Selecting the first
        /// profile marked Glowny raises listBoxProfile_SelectionChanged, which does the actual
        /// loading. The loading label and expander are shown first, and Refresh lets them paint
        /// before that work starts.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (Profile.ProfileLista != null && Profile.ProfileLista.Count > 0) 
            {
                if (Profile.ProfileLista.Any(p => p.Glowny))
                {
                    expanderProfile.IsExpanded = true;
                    labelLadowanieProfilu.Visibility = Visibility.Visible;
                    FunkcjeUI.Refresh(labelLadowanieProfilu);
                    Profil profil = Profile.ProfileLista.Where(p => p.Glowny).First();
                    listBoxProfile.SelectedItem = profil;
                }
            }
        }

        /// <summary>
        /// With tylkoPodstawowe set, only geometry, ERP entity, operator and the adapted-version
        /// label are restored. Otherwise the connection and license fields are filled too, and the
        /// saved connections are replayed. Any exception ends the method with a message, leaving
        /// whatever was already applied.
        /// </summary>
        private void UI_ZaladujDomyslne(bool tylkoPodstawowe = false)
        {
            try
            {
                UI_Start = Manager.Wczytaj(typeof(Start)) as Start;

                if(UI_Start.Window_StateMaxim)
                {
                    this.WindowState = WindowState.Maximized;
                }
                else
                {
                    this.WindowState = WindowState.Normal;
                }
                if (UI_Start.ERP_Podmiot != "") { comboBoxPodmiotErp.Text = UI_Start.ERP_Podmiot; }
                if (UI_Start.ERP_Operator != "") { comboBoxOperatorErp.Text = UI_Start.ERP_Operator; }
                if (UI_Start.Window_height > 0) { this.Height = UI_Start.Window_height; }
                if (UI_Start.Window_width> 0) { this.Width = UI_Start.Window_width; }
                // A saved position is used only if it lies between 0 and the width or height of
                // the screen reported for the window's handle. For example, Left = 2500 on a
                // 1920-pixel-wide screen is ignored and the default position stays.
                if (UI_Start.Window_posX >= 0 && UI_Start.Window_posX <= WinForms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle).Bounds.Width) { this.Left = UI_Start.Window_posX; }
                if (UI_Start.Window_posY >= 0 && UI_Start.Window_posY <= WinForms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle).Bounds.Height) { this.Top = UI_Start.Window_posY; }
                labelWersjaDostosowana.Content = UI_Start.ERP_DostosowanoDoWersji;

                // The ERP entity and operator are set again below because the full path then runs
                // the SQL test. That test rebuilds the entity list and picks the saved entry from
                // UI_Start.
                if (!tylkoPodstawowe)
                {                   
                    textBoxWWW.Text = UI_Start.SHOP_WWW;
                    textBoxApiUser.Text = UI_Start.SHOP_ApiUser;
                    textBoxApiPass.Password = UI_Start.SHOP_ApiKey;
                    textBoxSqlSerwer.Text = UI_Start.MSSQL_Adres;
                    textBoxSqlUser.Text = UI_Start.MSSQL_User;
                    passwordBoxSqlPassword.Password = UI_Start.MSSQL_Password;
                    checkBoxAutentykacja.IsChecked = UI_Start.MSSQL_Autentykacja;                   
                    textBoxNip.Text = UI_Start.Licencja_NIP;
                    textBoxKlucz.Text = UI_Start.Licencja_Klucz;

                    if (UI_Start.ERP_Podmiot != "") { comboBoxPodmiotErp.Text = UI_Start.ERP_Podmiot; }
                    if (UI_Start.ERP_Operator != "") { comboBoxOperatorErp.Text = UI_Start.ERP_Operator; }
                    // Order matters. The SQL test fills the entity list and serverConnBuilder, and
                    // the shop connection may need both when the ERP session is running. Passing
                    // null as sender skips each handler's trailing save, so saved values are not
                    // overwritten halfway through loading.
                    if (UI_Start.MSSQL_SkonfigurowanoPolaczenie)
                    {
                        buttonTestujSQL_Click(null, null);
                    }

                    if (UI_Start.SHOP_SkonfigurowanoPolaczenie)
                    {
                        buttonPolaczZeSklepem_Click(null, null);
                    }
                    buttonSprawdzLicencje_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas wczytywania ustawień użytkownika:\n\n" + ex.Message);
            }            
        }

        /// <summary>
        /// Copies every control and the window geometry into UI_Start and persists it through
        /// Manager. A failure at any step shows a message, and nothing is saved for that call.
        /// </summary>
        private void UI_ZapiszDomyslne()
        {
            try
            {
                UI_Start.SHOP_WWW = textBoxWWW.Text;
                UI_Start.SHOP_ApiUser = textBoxApiUser.Text;
                UI_Start.SHOP_ApiKey = textBoxApiPass.Password;

                UI_Start.MSSQL_Adres= textBoxSqlSerwer.Text;
                UI_Start.MSSQL_User = textBoxSqlUser.Text;
                UI_Start.MSSQL_Password = passwordBoxSqlPassword.Password;
                UI_Start.MSSQL_Autentykacja = checkBoxAutentykacja.IsChecked.Value;
                
                // The SQL status label text is the only record of SQL success, so this comparison
                // depends on the exact text "Połączono" written by buttonTestujSQL_Click.
                if (labelStatusPolaczeniaSQL.Content.ToString() == "Połączono")
                {
                    UI_Start.MSSQL_SkonfigurowanoPolaczenie = true;
                }
                else
                {
                    UI_Start.MSSQL_SkonfigurowanoPolaczenie = false;
                }

                if (UstawieniaGlobalne.StatusPolaczeniaShoper == EStatusPolaczeniaShoper.Polaczony)
                {
                    UI_Start.SHOP_SkonfigurowanoPolaczenie = true;
                }
                else
                {
                    UI_Start.SHOP_SkonfigurowanoPolaczenie = false;
                }

                UI_Start.ERP_Podmiot = comboBoxPodmiotErp.Text;
                // When no operator is selected, the previously saved operator is kept rather than
                // cleared.
                if(comboBoxOperatorErp.SelectedValue != null) { UI_Start.ERP_Operator = comboBoxOperatorErp.SelectedValue.ToString(); }
            
                UI_Start.Licencja_NIP = textBoxNip.Text;
                UI_Start.Licencja_Klucz = textBoxKlucz.Text;

                UI_Start.ERP_DostosowanoDoWersji = labelWersjaDostosowana.Content.ToString();

                if(this.WindowState == WindowState.Maximized)
                {
                    UI_Start.Window_StateMaxim = true;
                } else
                {
                    UI_Start.Window_StateMaxim = false;
                }
                UI_Start.Window_posX = this.Left;
                UI_Start.Window_posY = this.Top;
                UI_Start.Window_height = this.Height;
                UI_Start.Window_width = this.Width;

                Manager.Zapisz(UI_Start);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas zapisywania ustawień użytkownika:\n\n" + ex.Message);
            }
        }

        /// <summary>
        /// Pobiera informację z API na temat najnowszej wersji programu
        /// </summary>
        private async void PobierzInfoONowejWersji()
        {
            // The installed version is shown first. JestNowszaWersja is reset so a failed lookup
            // leaves it false.
            labelWersjaZainstalowana.Content = UstawieniaGlobalne.Wersja;

            JestNowszaWersja = false;
            try
            {
                // Runs the blocking API call on the thread pool. Code after the await resumes on
                // the UI thread, so the text boxes can be written directly.
                string[] wersjeNoweInfo = await Task.Run(() => ApiZenrilor.PobierzInfoWersji("nexo", "shoper"));
                if (wersjeNoweInfo != null && wersjeNoweInfo[0] != null)
                {
                    textBoxWersjaNajnowszaWartosc.Text = wersjeNoweInfo[0];
                    try
                    {
                        // Versions are compared part by part: "2.4.10" is newer than "2.4.5".
                        Version wersjaZainstalowana = new Version(UstawieniaGlobalne.Wersja);
                        Version wersjaNajnowsza = new Version(wersjeNoweInfo[0]);
                        // A Version parse failure on either string skips all colouring. When the
                        // installed version is higher than the reported one, no colour changes.
                        if (wersjaNajnowsza == wersjaZainstalowana)
                        {
                            textBoxWersjaNajnowszaWartosc.Foreground = UstawieniaGlobalne.KolorSukces;
                        }
                        else if (wersjaZainstalowana < wersjaNajnowsza)
                        {
                            JestNowszaWersja = true;
                            labelWersjaZainstalowana.Foreground = UstawieniaGlobalne.KolorBledu;
                            textBoxWersjaNajnowszaWartosc.Foreground = UstawieniaGlobalne.KolorOstrzezenia;
                        }
                    }
                    catch (System.Exception) { }
                }
                // The second element is optional extra release text. The info box is made visible
                // only when it exists.
                if (wersjeNoweInfo[1] != null)
                {
                    textBoxWersjaInfo.Visibility = Visibility.Visible;
                    textBoxWersjaInfo.Text = wersjeNoweInfo[1];
                }
            }
            catch
            {
                // ignoruj
            }
        }

        /// <summary>
        /// Replaces sqlConn with a new connection and rebuilds serverConnBuilder from the text
        /// boxes. No initial catalog is set, so the queries in this class name the database
        /// explicitly in three-part names. With integrated security on, the user and password boxes
        /// are ignored.
        /// </summary>
        private void PobierzDanePolaczeniaDB()
        {
            sqlConn = new SqlConnection();
            serverConnBuilder = new SqlConnectionStringBuilder();
            serverConnBuilder.DataSource = textBoxSqlSerwer.Text;
            if (checkBoxAutentykacja.IsChecked.Value)
            {
                serverConnBuilder.IntegratedSecurity = true;
            }
            else
            {
                serverConnBuilder.IntegratedSecurity = false;
                serverConnBuilder.UserID = textBoxSqlUser.Text;
                serverConnBuilder.Password = passwordBoxSqlPassword.Password;
            }
            sqlConn.ConnectionString = serverConnBuilder.ConnectionString;
        }

        /// <summary>
        /// Opens the server, lists candidate ERP databases into the entity combo box and reselects
        /// the saved one, then loads its version and operator logins. The SQL expander turns green
        /// or red. Any failure clears serverConnBuilder and disables adaptation.
        /// </summary>
        private void buttonTestujSQL_Click(object sender, RoutedEventArgs e)
        {
            PobierzDanePolaczeniaDB();
            try
            {
                sqlConn.Open();
                labelStatusExpSQL.Content = "Połączono";
                labelStatusPolaczeniaSQL.Content = "Połączono";
                // The list is rebuilt from scratch on every test, so entries from a previous
                // server do not remain.
                if (comboBoxPodmiotErp.Items != null)
                {
                    comboBoxPodmiotErp.Items.Clear();
                }
                DataTable tb1 = sqlConn.GetSchema("Databases");
                foreach (DataRow dr in tb1.Rows)
                {
                    string nazBazy = dr.Field<string>("database_name");
                    // Keeps only non-system databases whose name contains "Nexo" (case-sensitive).
                    // Names starting with "eLinker_" are the per-shop databases built by
                    // SprawdzInstalacjeBazyElinkera, which also contain the entity name, so they
                    // are dropped as well.
                    if (!nazBazy.Equals("master") && !nazBazy.Equals("tempdb") && !nazBazy.Equals("model")
                        && !nazBazy.Equals("msdb")
                        && !nazBazy.Equals("InsERT_Launcher")
                        && nazBazy.Contains("Nexo"))
                    {
                        if (!nazBazy.StartsWith("eLinker_"))
                        {
                            comboBoxPodmiotErp.Items.Add(nazBazy);
                        }
                    }
                }
                tb1.Dispose();

                // Wynajdz ustawioną wcześniej itemke w comboboksie
                if (comboBoxPodmiotErp.Items.Contains(UI_Start.ERP_Podmiot))
                {
                    // Setting SelectedIndex also raises comboBoxPodmiotErp_SelectionChanged, which
                    // itself queries the version and logins. WersjaPodmiotu clears the operator
                    // list as a side effect, so logins are loaded after it.
                    comboBoxPodmiotErp.SelectedIndex = comboBoxPodmiotErp.Items.IndexOf(UI_Start.ERP_Podmiot);
                    try
                    {
                        labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(comboBoxPodmiotErp.Text);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + ex.Message);
                    }
                    ZaladujLoginyPodmiotu(comboBoxPodmiotErp.Text);
                    expanderPolaczenieZBaza.IsExpanded = false;
                    expanderPolaczenieAPI.IsExpanded = true;
                }
                else
                {
                    // Falls back to the first entry only when nothing was typed or selected
                    // before. Otherwise the existing text stays as it is.
                    if (comboBoxPodmiotErp.Items.Count > 0 && comboBoxPodmiotErp.Text == "")
                    {
                        comboBoxPodmiotErp.SelectedIndex = 0;
                        ZaladujLoginyPodmiotu(comboBoxPodmiotErp.Text);
                        expanderPolaczenieZBaza.IsExpanded = false;
                        expanderPolaczenieAPI.IsExpanded = true;
                    }
                }
                ZmienExpanderNaZielono(expanderPolaczenieZBaza);
                buttonDostosujDoNexo.IsEnabled = true;
            }
            catch (Exception ex)
            {
                labelStatusExpSQL.Content = "Niepołączony";
                labelStatusPolaczeniaSQL.Content = "Niepołączony";
                ZmienExpanderNaCzerwono(expanderPolaczenieZBaza);
                // A null builder is the failure marker checked by buttonInstalujLinkera_Click.
                serverConnBuilder = null;
                buttonDostosujDoNexo.IsEnabled = false;
                MessageBox.Show(ex.Message, "Nie można połączyć", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // WersjaPodmiotu and ZaladujLoginyPodmiotu may already have closed and reopened
                // the connection. This block closes it if it is still open and then disposes it.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Dispose();
            }
            // A null sender means a programmatic call made during loading, so the settings are
            // saved only after a real click.
            if (sender != null)
            {
                UI_ZapiszDomyslne();
            }
        }

        /// <summary>
        /// Łączy z podaną domeną i API. Uaktualnia drzewko kategorii. Idzie do dalszej części
        /// sprawdzania połączenia z bazą danych nexo
        /// </summary>
        private void buttonPolaczZeSklepem_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes the summary labels first, before the connection attempt.
            PrzeniesDoDanychProfilu();
            try
            {
                // The API user has its spaces removed before use. The same values feed the new
                // ShoperHelper, which replaces any previous one.
                UstawieniaGlobalne.ShopBaseUrl = textBoxWWW.Text;
                UstawieniaGlobalne.ShopApiUser = textBoxApiUser.Text.Replace(" ", "");
                UstawieniaGlobalne.ShopApiPass = textBoxApiPass.Password;

                UstawieniaGlobalne.ShoperHelper = new ShoperHelper(UstawieniaGlobalne.ShopBaseUrl,
                                                                    UstawieniaGlobalne.ShopApiUser,
                                                                    UstawieniaGlobalne.ShopApiPass);

                try
                {
                    // A failure in language lookup only warns. The connection still continues to
                    // the category tree.
                    List<languages> list_jezyki = UstawieniaGlobalne.ShoperHelper.GetLanguages();
                    Ustawienia_Ustawienia.comboBoxJezykSklepu.ItemsSource = list_jezyki;
                    Ustawienia_Ustawienia.comboBoxJezykSklepu.DisplayMemberPath = "locale";
                    Ustawienia_Ustawienia.comboBoxJezykSklepu.SelectedValuePath = "lang_id";
                    long ustawioneRecznieIdJezyka = -1;
                    try
                    {
                        ustawioneRecznieIdJezyka = Properties.Settings.Default.Shop_IdJezyka;
                    }
                    catch (Exception) { }

                    languages wybranyJezyk = null;
                    // -1 means no language was chosen by hand, so the first locale containing
                    // "pl", "polski" or "polska" in lower case is picked (for example "pl_PL").
                    // Otherwise the stored lang_id must match exactly. With no match,
                    // GlobalSettings.LangID is left unchanged.
                    if (ustawioneRecznieIdJezyka == -1)
                    {
                        wybranyJezyk = list_jezyki.Where(l => l.locale.ToLower().Contains("pl") ||
                                                            l.locale.ToLower().Contains("polski") ||
                                                            l.locale.ToLower().Contains("polska")).FirstOrDefault();
                    }else
                    {
                        wybranyJezyk = list_jezyki.Where(l => l.lang_id == ustawioneRecznieIdJezyka).FirstOrDefault();
                    }
                    if (wybranyJezyk != null)
                    {                        
                        GlobalSettings.LangID = wybranyJezyk.lang_id;
                        Ustawienia_Ustawienia.comboBoxJezykSklepu.SelectedItem = wybranyJezyk;                        
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Błąd przy pobieraniu ID języka polskiego ze sklepu:\n\n" + ex.Message, "Ostrzeżenie", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // Pobranie drzewka kategorii
                List<category_tree_filled> kattree = UstawieniaGlobalne.ShoperHelper.Products.PobierzDrzewkoKategorii();
                // If fetching the category tree throws, control jumps to the outer catch.
                // Categories are reset and the status becomes BladPolaczenia even though the
                // language step may have succeeded.
                Towary_Kategorie.UstawKategorieZeSklepu(kattree);

                // This save runs before StatusPolaczeniaShoper is set below, so
                // SHOP_SkonfigurowanoPolaczenie reflects the status at that moment. The closing
                // save after a real click runs after the status change.
                UI_ZapiszDomyslne();

                labelStatusPolaczeniaAPI.Content = "Połączono";
                labelStatusExpAPI.Content = "Połączono";

                // Only this line marks the shop as connected. SprawdzInstalacjeBazyElinkera and
                // buttonUruchomSfere_Click both depend on this status.
                UstawieniaGlobalne.StatusPolaczeniaShoper = EStatusPolaczeniaShoper.Polaczony;

                expanderPolaczenieAPI.IsExpanded = false;
                ZmienExpanderNaZielono(expanderPolaczenieAPI);
                expanderPolaczenieNexo.IsExpanded = true;

                // When the ERP session is already running, connecting the shop completes the
                // setup. The eLinker database is checked, module settings are loaded from it,
                // adaptation is checked, and the category tree is rebuilt.
                if (UstawieniaGlobalne.NexoUruchomione)
                {
                    SprawdzInstalacjeBazyElinkera();
                    if (!this.labelStatusExNexo.Content.ToString().Contains("Błąd") && UstawieniaGlobalne.eLinkerZainstalowany)
                    {
                        try
                        {
                            LadujDaneZERP();
                        }
                        catch (Exception ex)
                        {
                            labelStatusExNexo.Content = "Błąd";
                            labelStatusPolaczeniaNexo.Content = "Błąd";
                            MessageBox.Show("Błąd ładowania danych z nexo:\n" + ex.Message);
                            // Sends the error log on the thread pool without waiting, so the UI is
                            // not held up by the logging call.
                            Task.Run(() => ApiZenrilor.WyslijLog(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "LadujDaneZERP", ex.Message));
                        }
                        buttonSprawdzLicencje_Click(null, null);
                    }
                    SprawdzCzyDostosowaneNexo();                    
                    try
                    {
                        Towary_Kategorie.BudujDrzewko();
                    }catch (Exception) { }
                }
                // The license is checked again on every path, after any earlier check inside the
                // ERP branch.
                buttonSprawdzLicencje_Click(null, null);
            }
            catch (Exception ex)
            {
                // Passing null clears the shop categories, and rebuilding the tree then shows the
                // tree without shop data.
                Towary_Kategorie.UstawKategorieZeSklepu(null);
                Towary_Kategorie.BudujDrzewko();

                MessageBox.Show(ex.Message);
                labelStatusPolaczeniaAPI.Content = "Błąd połączenia";
                labelStatusExpAPI.Content = "Błąd połączenia";
                UstawieniaGlobalne.StatusPolaczeniaShoper = EStatusPolaczeniaShoper.BladPolaczenia;
                ZmienExpanderNaCzerwono(expanderPolaczenieAPI);
            }
            if (sender != null)
            {
                UI_ZapiszDomyslne();
            }
        }

        /// <summary>
        /// Starts the adaptation worker after capturing everything it needs from the UI. It refuses
        /// to run after a launch attempt, and it requires administrator rights, otherwise it
        /// restarts the app elevated.
        /// </summary>
        private void buttonDostosujDoNexo_Click(object sender, RoutedEventArgs e)
        {
            // Once an ERP launch has been tried in this process, adaptation needs a fresh start of
            // the program.
            if (uruchomBylKlikniety)
            {
                MessageBox.Show("Nastąpiła próba uruchomienia nexo, więc przed próba dostosowania, należy uruchomić program ponownie.", "Uruchom ponownie", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                // Controls are disabled before the worker starts and re-enabled only in
                // BgDostosowywania_RunWorkerCompleted.
                if (UstawieniaGlobalne.IsAdministrator())
                {
                    UI_ZmienStan(false);
                    nipLicencji = textBoxNip.Text;
                    adresWww = textBoxWWW.Text;

                    Dostosowywacz2.PorzadanaWersja = WersjaPodmiotu(comboBoxPodmiotErp.Text); 
                    // Detaching before attaching keeps exactly one progress subscription, however
                    // many times adaptation is run.
                    Dostosowywacz2.OnPostepPrac -= new Dostosowywacz2.PostepPrac(Dostosowywanie_OnPostepPrac);
                    Dostosowywacz2.OnPostepPrac += new Dostosowywacz2.PostepPrac(Dostosowywanie_OnPostepPrac);
                    // The connection values are copied into DanePolaczeniaZeStartu here, on the UI
                    // thread. The worker reads them from there because it cannot touch controls.
                    DanePolaczeniaZeStartu.Ustaw(textBoxSqlSerwer.Text, comboBoxPodmiotErp.Text, comboBoxOperatorErp.Text, passwordBoxHasloErp.Password,
                                            checkBoxAutentykacja.IsChecked.Value, textBoxSqlUser.Text, passwordBoxSqlPassword.Password);
                    
                    stackPanelDostosowywanie.Visibility = Visibility.Visible;

                    FunkcjeUI.Refresh(labelDostosowywanieNexo);
                    
                    // RunWorkerAsync throws if the worker is still busy. That exception lands in
                    // the catch below as a warning.
                    bgDostosowywania.RunWorkerAsync();
                }else
                {
                    MessageBox.Show("Do uruchomienia tej funkcji potrzebne są uprawnienia administratora systemu Windows.\n\nProgram uruchomi się teraz ponownie z żądaniem uprawnień administratora");
                    UstawieniaGlobalne.ElevateApp();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Enables or disables all six configuration expanders at once. It is used to lock the
        /// window while adaptation runs.
        /// </summary>
        private void UI_ZmienStan(bool stan)
        {
            expanderPolaczenieZBaza.IsEnabled = stan;
            expanderPolaczenieAPI.IsEnabled = stan;
            expanderPolaczenieNexo.IsEnabled = stan;
            expanderPolaczenieELinker.IsEnabled = stan;

            expanderLicencja.IsEnabled = stan;

            expanderProfile.IsEnabled = stan;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Exceptions are swallowed, and results reach the completion
        /// handler only through the Dostosowywacz2 error strings.
        /// </summary>
        private void BgDostosowywania_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Process thisProc = Process.GetCurrentProcess();
                Dostosowywacz2.Dostosuj(thisProc.ProcessName,
                                        DanePolaczeniaZeStartu.Baza,
                                        DanePolaczeniaZeStartu.Serwer,
                                        DanePolaczeniaZeStartu.BazaUser,
                                        DanePolaczeniaZeStartu.BazaPassword,
                                        DanePolaczeniaZeStartu.Autentykacja
                                        );
                // An empty BladDostosowywania means success. A non-empty one is logged from this
                // thread using the values captured before start.
                if(Dostosowywacz2.BladDostosowywania != "")
                {
                   ApiZenrilor.WyslijLog(nipLicencji, adresWww, "dostosowywanie", Dostosowywacz2.BladDostosowywania);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends. It hides progress, records the adaptation
        /// and the adapted version in both settings stores, reports the result, re-enables the UI,
        /// and reloads version and logins.
        /// </summary>
        private void BgDostosowywania_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            stackPanelDostosowywanie.Visibility = Visibility.Collapsed;

            // zabezpieczenie startu, by program poprawnie wstał nawet gdy już był dostosowany
            try
            {
                // The adapted flag is set whatever the worker reported, so later launches skip the
                // "not adapted" prompt.
                Properties.Settings.Default.Dostosowano = true;
                UI_Start.ERP_Dostosowano = true;
                try
                {
                    Properties.Settings.Default.Dostosowano_DoWersji = WersjaPodmiotu(comboBoxPodmiotErp.Text);
                    UI_Start.ERP_DostosowanoDoWersji = Properties.Settings.Default.Dostosowano_DoWersji;
                    labelWersjaDostosowana.Content = Properties.Settings.Default.Dostosowano_DoWersji;
                    UI_ZapiszDomyslne();
                }
                catch (Exception) { }

                // The settings are saved first, then Upgrade is called.
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Upgrade();
            }
            catch
            {
                // ignoruj
            }
            try
            {
                // Download errors are turned into an exception so they are shown through the catch
                // below. The else branch therefore only ever reports BladDostosowywania.
                if (Dostosowywacz2.BledyPobierania != "")
                {
                    throw new Exception("Nie udało pobrać niektórych pakietów podmiotu nexo: " + Dostosowywacz2.BledyPobierania + "\n\nSprawdź, czy program posiada dostęp do tej ścieżki i nie jest używany przez inny proces.");
                }
                if (Dostosowywacz2.BladDostosowywania == "" && Dostosowywacz2.BledyPobierania == "")
                {
                    MessageBox.Show("Wygląda na to, że dostosowano poprawnie", "Dostosowano", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wystąpił błąd podczas dostosowywania: " + Dostosowywacz2.BladDostosowywania, "Błąd dostosowywania", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Wystąpił błąd podczas dostosowywania: " + ex.Message, "Błąd dostosowywania", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // The UI is re-enabled before the version query. A failure there cannot leave the
            // expanders locked.
            UI_ZmienStan(true);

            // aktualizacja wersji od wybranego podmiotu i dostparnych logonów
            try
            {
                // The entity may have changed during adaptation, so its version and operators are
                // queried again. WersjaPodmiotu clears the operator list, so logins must be loaded
                // afterwards.
                labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(comboBoxPodmiotErp.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + ex.Message);
            }
            ZaladujLoginyPodmiotu(comboBoxPodmiotErp.Text);
        }

        /// <summary>
        /// Receives progress from the worker thread and posts the bar update to the UI dispatcher,
        /// because WPF controls can only be changed on their own thread.
        /// </summary>
        private void Dostosowywanie_OnPostepPrac(int idx, int suma, string opis = null)
        {
            // Integer arithmetic: idx 3 of suma 8 gives 300 / 8 = 37. A suma of zero is skipped,
            // avoiding division by zero, and so are values above 100, which occur when idx exceeds
            // suma.
            if (suma > 0 && idx * 100 / suma <= 100)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => { progressBarDostosowywacz.Value = Convert.ToDouble(idx * 100 / suma); }));
            }
        }

        /// <summary>
        /// Starts the ERP session and logs in the operator, after optional confirmations about
        /// adaptation and version. On success it checks the eLinker database and loads module
        /// settings. On failure it ends the session and explains why.
        /// </summary>
        private void buttonUruchomSfere_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PrzeniesDoDanychProfilu();
                // The flag is cleared up front, so a declined prompt or an error leaves the
                // session marked as not running.
                UstawieniaGlobalne.NexoUruchomione = false;
                MessageBoxResult mr = MessageBoxResult.No;
                // mr starts as No, so when adaptation was done the condition below passes through
                // ERP_Dostosowano alone.
                if (!UI_Start.ERP_Dostosowano)
                {
                    mr = MessageBox.Show("Nie dostosowano eLinkera do wersji nexo. Czy chcesz kontynuowac uruchamianie nexo?", "Nie dostosowano do nexo", 
                        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                }

                // Continues when adapted, or when the user accepted launching without adaptation.
                if (UI_Start.ERP_Dostosowano || mr == MessageBoxResult.Yes)
                {
                    
                    // Only the shop status is checked here, even though the message below also
                    // mentions the eLinker database.
                    if (UstawieniaGlobalne.StatusPolaczeniaShoper == EStatusPolaczeniaShoper.Polaczony)
                    {
                        MessageBoxResult mr2 = MessageBoxResult.Yes;
                        // The prompt appears only when an adapted version is stored and the
                        // selected entity's version label does not contain it. For example,
                        // adapted "45.1.0" with label "46.0.0" asks, and equal strings do not.
                        if(UI_Start.ERP_DostosowanoDoWersji != null && UI_Start.ERP_DostosowanoDoWersji != "" && !labelWersjaWybranegoPodmiotu.Content.ToString().Contains(UI_Start.ERP_DostosowanoDoWersji))
                        {
                            mr2 = MessageBox.Show("Wersja wybranego podmiotu różni się od wersji, do której dostosowany jest eLinker.\n\nAby dostosować program do wybranej wersji nexo użyj przycisku \"Dostosuj do tego podmiotu\".\n\nCzy na pewno chcesz kontynuować uruchamianie?", "Uwaga", 
                                MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        }
                        if (mr2 == MessageBoxResult.Yes)
                        {
                            labelUruchamianieNexo.Visibility = Visibility.Visible;
                            FunkcjeUI.Refresh(labelUruchamianieNexo);

                            // Set before the launch, so a failed attempt still blocks adaptation
                            // until the program restarts.
                            uruchomBylKlikniety = true;
                            try
                            {
                                // UruchomNexo reads these values from UI_Start, so they must be
                                // copied from the controls first. SelectedValue throws when no
                                // operator is selected, and that exception is handled in the catch
                                // below.
                                UI_Start.MSSQL_Adres = textBoxSqlSerwer.Text;
                                UI_Start.MSSQL_User = textBoxSqlUser.Text;
                                UI_Start.MSSQL_Password = passwordBoxSqlPassword.Password;
                                UI_Start.MSSQL_Autentykacja = checkBoxAutentykacja.IsChecked.Value;
                                UI_Start.ERP_Podmiot = comboBoxPodmiotErp.Text;
                                UI_Start.ERP_Operator = comboBoxOperatorErp.SelectedValue.ToString();
                                // If UruchomSfere succeeds but the operator login throws,
                                // NexoUruchomione is already true, and the catch below resets it
                                // through UstawNexoNieuruchomione.
                                UruchomNexo(passwordBoxHasloErp.Password);
                                labelStatusExNexo.Content = "Połączono";
                                labelStatusPolaczeniaNexo.Content = "Połączono";
                                expanderPolaczenieNexo.IsExpanded = false;
                                ZmienExpanderNaZielono(expanderPolaczenieNexo);
                                expanderPolaczenieELinker.IsExpanded = true;

                                SprawdzInstalacjeBazyElinkera();
                                // The eLinker database check sets the eLinker status. Settings are
                                // loaded only if no error was reported and the database is
                                // installed.
                                if (!this.labelStatusExNexo.Content.ToString().Contains("Błąd") && UstawieniaGlobalne.eLinkerZainstalowany)
                                {
                                    try
                                    {
                                        LadujDaneZERP();
                                    }
                                    catch (Exception ex)
                                    {
                                        labelStatusExNexo.Content = "Błąd";
                                        labelStatusPolaczeniaNexo.Content = "Błąd";
                                        MessageBox.Show("Błąd ładowania danych z nexo:\n" + ex.Message);
                                        Task.Run(() => ApiZenrilor.WyslijLog(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "LadujDaneZERP", ex.Message));
                                    }
                                    buttonSprawdzLicencje_Click(null, null);
                                }
                                SprawdzCzyDostosowaneNexo();

                                try
                                {
                                    Towary_Kategorie.BudujDrzewko();
                                }
                                catch (Exception) { }
                                
                                if (sender != null)
                                {
                                    UI_ZapiszDomyslne();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Ends the session and marks the ERP expander red with the "Błąd"
                                // status.
                                UstawNexoNieuruchomione();
                                // A wrong password is recognised only by this substring of the
                                // exception message.
                                if (ex.Message.Contains("Nieprawidłowe hasło użytkownika"))
                                {
                                    MessageBox.Show("Hasło użytkownika nexo jest nieprawidłowe", "Nieprawidłowe hasło", MessageBoxButton.OK, MessageBoxImage.Error);
                                } else
                                {
                                    MessageBox.Show(ex.Message);
                                    Task.Run(() => ApiZenrilor.WyslijLog(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "uruchom sfere", ex.Message));
                                    // UstawNexoNieuruchomione has just cleared NexoUruchomione, so
                                    // in this branch the launch checklist follows the error
                                    // message.
                                    if (!UstawieniaGlobalne.NexoUruchomione)
                                    {
                                        MessageBox.Show("Pamiętaj, że aby móc poprawnie uruchomić sferę, musisz:\n\n" +
                                            "1. Posiadać wersję PRO Subiekta nexo.\n" +
                                            "2. Wybrany podmiot musi poprawnie uruchamiać się na TYM stanowisku. Nie wystarczy tylko wskazanie bazy danych. Dlatego sprawdź, czy aplikacja Subiekt nexo PRO na wybranej bazie danych uruchamia się poprawnie na TYM stanowisku.\n" +
                                            "3. Jeżeli Subiekt nexo był ostatnio aktualizowany, należy również zaktualizować Subiekta nexo na tym stanowisku i następnie użyć dostosowywacza eLinkera.");
                                    }
                                }
                            }
                            finally
                            {
                                labelUruchamianieNexo.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Przed uruchomieniem nexo musisz mieć aktywne połączenie z bazą eLinkera (punkt 2.) oraz połączenie z API sklepu (punkt 3.).", "Połącz z bazą eLinkera i sklepem", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                } else
                {
                    // Reached when adaptation was never done and the user declined to continue. It
                    // explains the setup steps in order.
                    MessageBox.Show("To Twoje pierwsze uruchomienie, więc musisz dostosować importer do wersji Nexo. Zrobisz to następujaco:\n\n" +
                        "1. Ustaw parametry połączenia z serwerem bazy danych (takie same, jak przy uruchamianiu nexo).\n" +
                        "2. Naciśnij przycisk \"Testuj połączenie\", by sprawdzić poprawność parametrów.\n" +
                        "3. Wybierz podmiot, do którego importer ma się podłączyć.\n" +
                        "4. Naciśnij przycisk \"Dostosuj do wersji podmiotu\", aby dostosować program do Twojej wersji nexo.\n\nPo tej operacji będziesz mógł już korzystać z programu.", "Dostosuj program do nexo", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Installs the eLinker database under the shared name, or reinstalls it after a
        /// confirmation. It needs serverConnBuilder, which exists only after a successful SQL test.
        /// </summary>
        private void buttonInstalujLinkera_Click(object sender, RoutedEventArgs e)
        {
            // A null builder means the last SQL test failed or never ran.
            if (serverConnBuilder != null)
            {
                try
                {
                    BazaHelper.UstawDaneSQL(serverConnBuilder);
                    // This installs under the shared name "eLinker". SprawdzInstalacjeBazyElinkera
                    // later converts that database to the per-shop name.
                    if (!BazaHelper.CzyIstniejeJuzBaza("eLinker"))
                    {
                        BazaHelper.Instaluj("eLinker");
                        MessageBox.Show("Zainstalowano pomyślnie", "Zainstalowano", MessageBoxButton.OK, MessageBoxImage.Information);
                        labelStatusLinkera.Content = "Zainstalowano";
                    }
                    else
                    {
                        if (MessageBox.Show("Istnieje już zainstalowana baza eLinkera. Reinstalacja spowoduje usunięcie wszystkich " +
                                            "obecnych ustawień, powiązań kategorii, towarów i innych. Reinstalacja jest procesem nieodwracalnym i powoduje " +
                                            "trwałe usunięcie Twoich poprzednich ustawień. Czy jesteś pewien, że chcesz zainstalować bazę eLinkera ponownie?", "OSTRZEŻENIE", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                        {
                            // Reinstalling drops the database first, so every stored link and
                            // setting is lost before the fresh install.
                            BazaHelper.UsunBaze("eLinker");
                            BazaHelper.Instaluj("eLinker");
                            MessageBox.Show("Zainstalowano na nowo pomyślnie", "Zainstalowano", MessageBoxButton.OK, MessageBoxImage.Information);
                            labelStatusLinkera.Content = "Zainstalowano";
                            labelStatusElinkera.Content = "Zainstalowano";
                            ZmienExpanderNaZielono(expanderPolaczenieELinker);
                            // Only the reinstall path points the EF context at the new database
                            // and refreshes it. The first-install path only updates the status
                            // label.
                            UstawieniaGlobalne.UstawEFeLinkera(serverConnBuilder, "eLinker");
                            UstawieniaGlobalne.RefreshDB();

                            if(UstawieniaGlobalne.StatusPolaczeniaShoper == EStatusPolaczeniaShoper.Polaczony)
                            {
                                Towary_Kategorie.BudujDrzewko();
                            } else
                            {
                                Towary_Kategorie.labelLadowanie.Content = "Brak połączenia";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    labelStatusLinkera.Content = "Błąd instalacji";
                    labelStatusElinkera.Content = "Błąd instalacji";
                    ZmienExpanderNaCzerwono(expanderPolaczenieELinker);
                }
            }
            else
            {
                MessageBox.Show("Nie można zainstalować eLinkera, ponieważ nie ustanowiono połączenia z bazą.\n\n" +
                                "Skonfiguruj poprawnie dane w punkcie 1. tak, aby status połączenia z bazą równał się \"Połączony\".");
            }
        }

        /// <summary>
        /// Lets the user reinstall the per-shop database. If a new database was created and the
        /// check finished, the ERP session is restarted so the modules reload from it.
        /// </summary>
        private void buttonOdswiezBazeElinkera_Click(object sender, RoutedEventArgs e)
        {
            ZreinstalowanoBaze = false;
            SprawdzInstalacjeBazyElinkera(true);
            // labelWczytanaBazaElinkera holds "---" when no database was loaded, so this excludes
            // a check that failed or did not run.
            if (ZreinstalowanoBaze && UstawieniaGlobalne.eLinkerZainstalowany && labelWczytanaBazaElinkera.Content.ToString() != "---")
            {
                UstawNexoNieuruchomione(false);
                buttonUruchomSfere_Click(null, null);
                MessageBox.Show("Zreinstalowano bazę pomyślnie.\n\n", "Zainstalowano", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Finds or creates the per-shop eLinker database, binds the EF context to it, and loads
        /// module settings. With czyReinstalowac it can drop and recreate an existing one after
        /// confirmation. It does nothing unless the shop is connected and the ERP session runs.
        /// </summary>
        private void SprawdzInstalacjeBazyElinkera(bool czyReinstalowac = false)
        {
            // State is reset first, so an early exit or an error leaves the database marked as not
            // installed and export and import disabled.
            string nazwaBazy = "";
            labelWczytanaBazaElinkera.Content = "---";
            UstawieniaGlobalne.eLinkerZainstalowany = false;
            buttonEksportujBaze.IsEnabled = false;
            buttonImportujBaze.IsEnabled = false;
            try
            {
                // Both connections are required, because the name comes from the shop address and
                // the selected ERP entity.
                if (UstawieniaGlobalne.StatusPolaczeniaShoper == EStatusPolaczeniaShoper.Polaczony 
                    && UstawieniaGlobalne.NexoUruchomione)
                {
                    BazaHelper.UstawDaneSQL(serverConnBuilder);

                    // The name is "eLinker_", the formatted shop address, "_", and the formatted
                    // entity name with spaces already turned into underscores. It is cut to 128
                    // characters, the SQL Server identifier limit.
                    nazwaBazy = "eLinker_" + EltarelFunkcje.SformatujUrlDlaNazwyBazy(textBoxWWW.Text) + "_" + EltarelFunkcje.SformatujUrlDlaNazwyBazy(comboBoxPodmiotErp.Text.Replace(" ", "_"));
                    nazwaBazy = nazwaBazy.Length > 128 ? nazwaBazy.Substring(0, 128) : nazwaBazy;
                    // A database under the shared name "eLinker" from buttonInstalujLinkera_Click
                    // is renamed to the per-shop name, but only if that name is still free.
                    if (BazaHelper.CzyIstniejeJuzBaza("eLinker") && !BazaHelper.CzyIstniejeJuzBaza(nazwaBazy))
                    {
                        try
                        {
                            BazaHelper.ZmienNazweBazy(nazwaBazy);
                        }
                        catch (Exception exz)
                        {
                            MessageBox.Show("Błąd zmiany starej bazy eLinkera na nową:\n\n" + exz.Message, "Błąd zamiany", MessageBoxButton.OK, MessageBoxImage.Warning);
                            if (MessageBox.Show("Wystąpił błąd podczas konwersji starej bazy eLinkera do nowej. Czy spróbować zainstalować nową bazę?", "Błąd konwersji", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                BazaHelper.Instaluj(nazwaBazy);
                            }
                        }
                    }
                    labelWczytanaBazaElinkera.Content = nazwaBazy;

                    // A missing database is installed here even when the conversion offer above
                    // was declined.
                    if (!BazaHelper.CzyIstniejeJuzBaza(nazwaBazy)) //sprawdzenie czy istnieje już w SQL baza sklepu
                    {
                        BazaHelper.Instaluj(nazwaBazy);
                        ZreinstalowanoBaze = true;
                    }
                    else
                    {
                        if (czyReinstalowac)
                        {
                            if (MessageBox.Show("Istnieje już zainstalowana baza eLinkera. Reinstalacja spowoduje usunięcie wszystkich " +
                                                "obecnych ustawień, powiązań kategorii, towarów i innych. Reinstalacja jest procesem nieodwracalnym i powoduje " +
                                                "trwałe usunięcie Twoich poprzednich ustawień. Czy jesteś pewien, że chcesz zainstalować bazę eLinkera ponownie?", "OSTRZEŻENIE", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                            {
                                BazaHelper.UsunBaze(nazwaBazy);
                                BazaHelper.Instaluj(nazwaBazy);
                                ZreinstalowanoBaze = true;
                            }
                        }
                    }
                    // From here on the database exists and becomes the live one.
                    buttonEksportujBaze.IsEnabled = true;
                    buttonImportujBaze.IsEnabled = true;

                    labelWczytanaBazaElinkera.Content = nazwaBazy;
                    labelStatusLinkera.Content = "Połączono";
                    labelStatusElinkera.Content = "Połączono";
                    ZmienExpanderNaZielono(expanderPolaczenieELinker);
                    // The EF context must be bound and refreshed before the modules load their
                    // settings from it, and before eLinkerZainstalowany lets callers continue.
                    UstawieniaGlobalne.UstawEFeLinkera(serverConnBuilder, nazwaBazy);
                    UstawieniaGlobalne.RefreshDB();
                    UstawieniaGlobalne.eLinkerZainstalowany = true;

                    Towary_Parametry.LadujUstawienia(false);
                    Stany_Synchronizacja.LadujUstawienia(false);
                    Zamowienia_Synchronizacja.LadujUstawienia(false);
                }
            }
            catch (Exception ex)
            {
                // On any failure the EF context is disposed and the database is marked as not
                // installed, so callers skip loading settings. The database name built so far goes
                // into the log.
                labelStatusLinkera.Content = "Błąd połączenia";
                labelStatusElinkera.Content = "Błąd połączenia";
                ZmienExpanderNaCzerwono(expanderPolaczenieELinker);
                if (UstawieniaGlobalne.db != null)
                {
                    UstawieniaGlobalne.db.Dispose();
                }
                UstawieniaGlobalne.eLinkerZainstalowany = false;
                labelWczytanaBazaElinkera.Content = "---";
                MessageBox.Show("Błąd podczas sprawdzania bazy danych eLinkera:\n\n" + ex.Message);
                Task.Run(() => ApiZenrilor.WyslijLog(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "instalacja bazy eLinkera", "nazwa bazy: " + nazwaBazy + "-" + ex.Message));
            }
        }

        /// <summary>
        /// Validates the license against the server and updates both license label pairs and the
        /// expander colour. UstawieniaGlobalne.Demo becomes false only for a valid, unblocked,
        /// unexpired nexo key. Every call also logs a "start" event.
        /// </summary>
        private void buttonSprawdzLicencje_Click(object sender, RoutedEventArgs e)
        {
            PrzeniesDoDanychProfilu();
            // Demo is assumed until proven otherwise, so every early or failing branch leaves demo
            // mode on.
            UstawieniaGlobalne.Demo = true;
            UstawieniaGlobalne.LicencjaNIP = textBoxNip.Text;
            UstawieniaGlobalne.LicencjaKlucz = textBoxKlucz.Text;
            UstawieniaGlobalne.LicencjaAdresWWW = textBoxWWW.Text;
            UstawieniaGlobalne.ShopBaseUrl = textBoxWWW.Text;
            // The key "demo", in any letter case, skips the server entirely.
            if (textBoxKlucz.Text.ToLower() != "demo")
            {
                // The entered key is compared after removing all spaces. For example, "AB12 CD34"
                // is checked as "AB12CD34".
                string kluczPerfect = textBoxKlucz.Text.Replace(" ", "").Trim();
                string formatData = "dd-MM-yyyy";
                try
                {
                    // The license is looked up by NIP and shop address, and the key is then
                    // matched here. Any exception, including a network failure, is shown as a
                    // license server error.
                    Licencja licencja = ApiZenrilor.PobierzLicencje(UstawieniaGlobalne.LicencjaNIP, textBoxWWW.Text);
                    // An empty key from the server means no license exists for this NIP and
                    // address.
                    if (licencja.Klucz != null && licencja.Klucz != "")
                    {
                        if (licencja.Klucz == kluczPerfect)
                        {
                            if (licencja.WaznaDo >= DateTime.Now)
                            {
                                if (!licencja.Zablokowana)
                                {
                                    // The ERP name is compared case-insensitively. A key issued
                                    // for another ERP leaves demo on and shows which ERP it
                                    // belongs to.
                                    if(licencja.Erp.ToLower() != "nexo")
                                    {
                                        this.labelStatusLicencji.Content = "Błąd:";
                                        this.labelStatusLicencjiDo.Content = "Klucz dla wersji " + licencja.Erp;
                                        this.labelStatusLicencjiDo.Foreground = UstawieniaGlobalne.KolorBledu;
                                        this.labelStatusExpLicencji.Content = "Błąd:";
                                        this.labelStatusExpLicencjiDo.Content = "Klucz dla wersji " + licencja.Erp;
                                        this.labelStatusExpLicencjiDo.Foreground = UstawieniaGlobalne.KolorBledu;
                                        ZmienExpanderNaCzerwono(expanderLicencja);
                                        expanderLicencja.IsExpanded = true;
                                        UstawieniaGlobalne.Demo = true;
                                    }
                                    else
                                    {
                                        this.labelStatusLicencji.Content = "Aktywna";
                                        this.labelStatusLicencjiDo.Content = "do " + licencja.WaznaDo.ToString(formatData);
                                        this.labelStatusLicencjiDo.Foreground = UstawieniaGlobalne.KolorSukces;
                                        this.labelStatusExpLicencji.Content = "Aktywna";
                                        this.labelStatusExpLicencjiDo.Content = "do " + licencja.WaznaDo.ToString(formatData);
                                        this.labelStatusExpLicencjiDo.Foreground = UstawieniaGlobalne.KolorSukces;
                                        ZmienExpanderNaZielono(expanderLicencja);
                                        expanderLicencja.IsExpanded = false;
                                        UstawieniaGlobalne.Demo = false;
                                    }
                                }
                                else
                                {
                                    // The colon is added only when a block reason exists, so the
                                    // second label reads as its continuation.
                                    this.labelStatusLicencji.Content = licencja.ZablokowanaPowod != "" ? "Zablokowana:" : "Zablokowana";
                                    this.labelStatusLicencjiDo.Content = licencja.ZablokowanaPowod;
                                    this.labelStatusLicencjiDo.Foreground = UstawieniaGlobalne.KolorBledu;
                                    this.labelStatusExpLicencji.Content = licencja.ZablokowanaPowod != "" ? "Zablokowana:" : "Zablokowana";
                                    this.labelStatusExpLicencjiDo.Content = licencja.ZablokowanaPowod;
                                    this.labelStatusExpLicencjiDo.Foreground = UstawieniaGlobalne.KolorBledu;
                                    ZmienExpanderNaCzerwono(expanderLicencja);
                                    expanderLicencja.IsExpanded = false;
                                    UstawieniaGlobalne.Demo = true;
                                }
                            }
                            else
                            {
                                this.labelStatusLicencji.Content = "Wygasła";
                                this.labelStatusLicencjiDo.Content = licencja.WaznaDo.ToString(formatData);
                                this.labelStatusLicencjiDo.Foreground = UstawieniaGlobalne.KolorBledu;
                                this.labelStatusExpLicencji.Content = "Wygasła";
                                this.labelStatusExpLicencjiDo.Content = licencja.WaznaDo.ToString(formatData);
                                this.labelStatusExpLicencjiDo.Foreground = UstawieniaGlobalne.KolorBledu;
                                ZmienExpanderNaCzerwono(expanderLicencja, true);
                            }
                        }
                        else if (licencja.Klucz != kluczPerfect && licencja.WaznaDo >= DateTime.Now)
                        {
                            // The key does not match but the license is still valid. When it does
                            // not match and has also expired, the next branch shows a generic
                            // license error.
                            this.labelStatusLicencji.Content = "Błędny klucz";
                            this.labelStatusLicencjiDo.Content = "";
                            this.labelStatusExpLicencji.Content = "Błędny klucz";
                            this.labelStatusExpLicencjiDo.Content = "";
                            ZmienExpanderNaCzerwono(expanderLicencja, true);
                        }
                        else
                        {
                            this.labelStatusLicencji.Content = "Błąd licencji";
                            this.labelStatusLicencjiDo.Content = "";
                            this.labelStatusExpLicencji.Content = "Błąd licencji";
                            this.labelStatusExpLicencjiDo.Content = "";
                            ZmienExpanderNaCzerwono(expanderLicencja, true);
                        }
                    }
                    else
                    {
                        this.labelStatusLicencji.Content = "Brak takiej licencji";
                        this.labelStatusLicencjiDo.Content = "";
                        this.labelStatusExpLicencji.Content = "Brak takiej licencji";
                        this.labelStatusExpLicencjiDo.Content = "";
                        ZmienExpanderNaCzerwono(expanderLicencja, true);
                    }
                }
                catch (Exception) {
                    // Passing true to ZmienExpanderNaCzerwono also re-asserts demo mode.
                    this.labelStatusLicencji.Content = "Błąd serwera licencji";
                    this.labelStatusLicencjiDo.Content = "";
                    this.labelStatusExpLicencji.Content = "Błąd serwera licencji";
                    this.labelStatusExpLicencjiDo.Content = "";
                    ZmienExpanderNaCzerwono(expanderLicencja, true);
                }
            }
            else
            {
                UstawieniaGlobalne.Demo = true;
                this.labelStatusLicencji.Content = "DEMO";
                this.labelStatusExpLicencji.Content = "DEMO";
                ZmienExpanderNaZielono(expanderLicencja);
            }
            // Text values are copied to locals before Task.Run, because the background lambda
            // cannot read WPF controls.
            string nip = textBoxNip.Text;
            string www = textBoxWWW.Text;
            Task.Run(() => ApiZenrilor.WyslijLog(nip, www, "start", "licencja"));

            if (sender != null)
            {
                UI_ZapiszDomyslne();
            }
        }

        /// <summary>
        /// Clears the running flag and ends the ERP session. The argument only chooses the status
        /// text, "Błąd" for a failed launch and "Niepołączony" otherwise, and both turn the
        /// expander red.
        /// </summary>
        private void UstawNexoNieuruchomione(bool CzyBylBladUruchamiania = true)
        {
            // The flag is cleared before ZakonczSfere, so it is already false if ending the
            // session throws.
            UstawieniaGlobalne.NexoUruchomione = false;
            NexoHelper.ZakonczSfere();
            if (CzyBylBladUruchamiania)
            {
                labelStatusExNexo.Content = "Błąd";
                labelStatusPolaczeniaNexo.Content = "Błąd";
                ZmienExpanderNaCzerwono(expanderPolaczenieNexo);
            }
            else
            {
                labelStatusExNexo.Content = "Niepołączony";
                labelStatusPolaczeniaNexo.Content = "Niepołączony";
                ZmienExpanderNaCzerwono(expanderPolaczenieNexo);
            }
        }

        /// <summary>
        /// Takes the connection values from UI_Start, so callers must copy them from the controls
        /// first. Only the operator password comes in as an argument.
        /// </summary>
        private void UruchomNexo(string password)
        {
            NexoHelper.UruchomSfere(UI_Start.MSSQL_Adres, UI_Start.ERP_Podmiot, UI_Start.MSSQL_Autentykacja, UI_Start.MSSQL_User, UI_Start.MSSQL_Password);
            // Marked as running before the operator login, so a login failure still leaves a
            // session that the caller's error path ends.
            UstawieniaGlobalne.NexoUruchomione = true;
            NexoHelper.ZalogujOperatoraSfery(UI_Start.ERP_Operator, password);
        }

        /// <summary>
        /// Loads module data in a fixed order: price levels, then product settings, then order
        /// settings, then stock settings. The first failure stops the rest and is rethrown with a
        /// prefix naming the stage.
        /// </summary>
        private void LadujDaneZERP()
        {
            try
            {
                Towary_Parametry.LadujCenyDoComboBox();
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd przy pobieraniu poziomów cen:" + ex.Message);
            }
            try
            {
                Towary_Parametry.LadujUstawienia(true);
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd przy pobieraniu ustawień Towarów:" + ex.Message);
            }
            try
            {
                Zamowienia_Synchronizacja.LadujUstawienia(true);
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd przy pobieraniu ustawień Zamówień:" + ex.Message);
            }
            try
            {
                Stany_Synchronizacja.LadujUstawienia(true);
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd przy pobieraniu ustawień Stanów:" + ex.Message);
            }
        }

        /// <summary>
        /// Fills the operator combo box with logins from the given entity's user table, then
        /// selects the first one, or the saved operator from UI_Start if present. An empty name
        /// does nothing, and any query error is swallowed, leaving the list as WersjaPodmiotu left
        /// it.
        /// </summary>
        private void ZaladujLoginyPodmiotu(string podmiot)
        {
            PrzeniesDoDanychProfilu();
            string zapytanie = "";
            if (podmiot != "")
            {
                // The entity name goes inside square brackets. Doubling "]" keeps a name that
                // contains "]" inside the bracketed identifier. Only users linked to a person
                // (Osoba_Id set) are listed.
                zapytanie = "select Login, Nazwa from [" + podmiot.Replace("]", "]]") + "].[ModelDanychContainer].[Uzytkownicy] WHERE Osoba_Id IS NOT NULL ";
                try
                {
                    // When the connection is closed it is reopened from serverConnBuilder, so a
                    // successful SQL test must come first.
                    if (sqlConn.State == ConnectionState.Closed)
                    {
                        sqlConn.ConnectionString = serverConnBuilder.ConnectionString;
                        sqlConn.Open();
                    }

                    SqlDataAdapter da = new SqlDataAdapter(new SqlCommand(zapytanie, sqlConn));
                    DataTable tb1 = new DataTable();
                    da.Fill(tb1);
                    comboBoxOperatorErp.ItemsSource = null;
                    userzy = new List<NexoUzytkownik>();
                    for (int i = 0; i < tb1.Rows.Count; i++)
                    {
                        userzy.Add(new NexoUzytkownik(tb1.Rows[i]["Login"].ToString(), tb1.Rows[i]["Nazwa"].ToString()));
                    }
                    comboBoxOperatorErp.ItemsSource = userzy;
                    comboBoxOperatorErp.DisplayMemberPath = "Nazwa";
                    comboBoxOperatorErp.SelectedValuePath = "Login";
                    // The first entry is the fallback. A saved login that is found overrides it,
                    // for example when UI_Start.ERP_Operator was set from a profile.
                    if (comboBoxOperatorErp.Items.Count > 0)
                    {
                        comboBoxOperatorErp.SelectedIndex = 0;
                    }
                    // ustaw ustawiony wcześniej nick
                    NexoUzytkownik zapisanyOperator = userzy.Where(u => u.Login == UI_Start.ERP_Operator).FirstOrDefault();
                    if (zapisanyOperator != null)
                    {
                        comboBoxOperatorErp.SelectedItem = zapisanyOperator;
                    }

                    da.Dispose();
                }
                catch (Exception ex)
                {

                }
                finally
                {
                    if(sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the entity's installed product version as "Major.Minor.Build". It returns "(nie
        /// wybrano)" for an empty name, no rows, or any error, which is swallowed.
        /// </summary>
        private string WersjaPodmiotu(string podmiot)
        {
            string ret = "(nie wybrano)";
            string zapytanie = "";
            if (podmiot != "")
            {
                // Reads the version columns from the entity's launcher table, using the same
                // bracket escaping as ZaladujLoginyPodmiotu.
                zapytanie = "select VersionMajor, VersionMinor, VersionBuild  from [" + podmiot.Replace("]", "]]") + "].[InsLauncher].[InstalledProducts]";
                try
                {
                    if (sqlConn.State == ConnectionState.Closed)
                    {
                        PobierzDanePolaczeniaDB();
                        sqlConn.Open();
                    }

                    SqlDataAdapter da = new SqlDataAdapter(new SqlCommand(zapytanie, sqlConn));
                    DataTable tb1 = new DataTable();
                    da.Fill(tb1);
                    // As a side effect the operator list is emptied, which is why callers reload
                    // logins after calling this.
                    comboBoxOperatorErp.ItemsSource = null;

                    // When several rows are returned, the last row's version is the result.
                    for (int i = 0; i < tb1.Rows.Count; i++)
                    {
                        ret = tb1.Rows[i]["VersionMajor"].ToString() + "." + tb1.Rows[i]["VersionMinor"].ToString() + "." + tb1.Rows[i]["VersionBuild"].ToString();
                    }
                    da.Dispose();
                }
                catch (Exception ex)
                {

                }
                finally
                {
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Treats a successful CzySferaUruchomiona call as proof of adaptation. Any exception marks
        /// the program as not adapted and tries to end the session, ignoring failures.
        /// </summary>
        private void SprawdzCzyDostosowaneNexo()
        {
            try
            {
                NexoHelper.CzySferaUruchomiona();
                UstawieniaGlobalne.NexoDostosowane = true;

            }
            catch
            {
                UstawieniaGlobalne.NexoDostosowane = false;
                try { NexoHelper.ZakonczSfere(); } catch { }
            }
        }

        /// <summary>
        /// The tint uses alpha 20 of 255, so the expander stays mostly transparent.
        /// </summary>
        public void ZmienExpanderNaZielono(Expander expander)
        {
            expander.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(20, 6, 122, 27));
        }

        /// <summary>
        /// Red tint with the same alpha as the green one. ZmienNaDemo also forces demo mode, which
        /// the license checks use on every failure.
        /// </summary>
        public void ZmienExpanderNaCzerwono(Expander expander, bool ZmienNaDemo = false)
        {
            expander.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(20, 211, 5, 5));
            if (ZmienNaDemo)
            {
                UstawieniaGlobalne.Demo = true;
            }
        }

        /// <summary>
        /// Updates the version label and summary for a newly added entity. Logins are reloaded
        /// whenever a value is selected, including changes with no added item.
        /// </summary>
        private void comboBoxPodmiotErp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string wybranyPodmiot = "";
            if (e.AddedItems.Count > 0)
            {
                wybranyPodmiot = e.AddedItems[0] as string;
                string bazaZbe = comboBoxPodmiotErp.SelectedValue.ToString();
                try
                {
                    labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(wybranyPodmiot);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + ex.Message);
                }
                PrzeniesDoDanychProfilu();
            }
            // A cleared selection leaves the operator list alone.
            if (comboBoxPodmiotErp.SelectedValue != null)
            {
                ZaladujLoginyPodmiotu(comboBoxPodmiotErp.SelectedValue.ToString());
            }
        }

        /// <summary>
        /// Enter acts as the button with a null sender, so the handler skips its trailing settings
        /// save. The three handlers below do the same.
        /// </summary>
        private void textBoxApi_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                buttonPolaczZeSklepem_Click(null, null);
            }
        }

        private void textBoxSql_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                buttonTestujSQL_Click(null, null);
            }
        }

        private void textBoxNexo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                buttonUruchomSfere_Click(null, null);
            }
        }

        private void textBoxLicencja_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                buttonSprawdzLicencje_Click(null, null);
            }
        }
        
        /// <summary>
        /// Integrated authentication ignores the SQL login, so its fields are disabled while
        /// checked.
        /// </summary>
        private void checkBoxAutentykacja_Checked(object sender, RoutedEventArgs e)
        {
            textBoxSqlUser.IsEnabled = false;
            passwordBoxSqlPassword.IsEnabled = false;
        }

        private void checkBoxAutentykacja_Unchecked(object sender, RoutedEventArgs e)
        {
            textBoxSqlUser.IsEnabled = true;
            passwordBoxSqlPassword.IsEnabled = true;
        }

        /// <summary>
        /// UseShellExecute hands the URL to the system so its default handler opens it. Handled
        /// stops WPF's own navigation.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void control_MouseEnter(object sender, MouseEventArgs e)
        {
            // pomijanie pierwszego najechania przy starcie programu (przy ustawianiu pozycji)
            if (countNajechania > 0)
            {
                WskazowkiPomoc.PobierzPomoc(textBlockPomocy, sender as Control);
            } else
            {
                countNajechania++;
            }
        }

        private void control_MouseLeave(object sender, MouseEventArgs e)
        {           
        }

        /// <summary>
        /// Passes the window as the control when the pointer leaves.
        /// </summary>
        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            WskazowkiPomoc.PobierzPomoc(textBlockPomocy, sender as Control);
        }

        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ZglosSugestieWindow zglosSugestie = new ZglosSugestieWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "");
            zglosSugestie.ShowDialog();
        }

        /// <summary>
        /// Bug reports are blocked while the server reports a newer version.
        /// </summary>
        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (JestNowszaWersja)
            {
                MessageBox.Show("Przed zgłoszeniem błędu pobierz najnowszą wersję", "Zaktualizuj program", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                ZglosBladWindow zglosBlad = new ZglosBladWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "");
                zglosBlad.ShowDialog();
            }
        }

        /// <summary>
        /// Clicking the start tab queries the version API again.
        /// </summary>
        private void tamItemStart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PobierzInfoONowejWersji();
        }

        /// <summary>
        /// Only a warning is shown. The tab still opens without a running session.
        /// </summary>
        private void tabItemStany_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!UstawieniaGlobalne.NexoUruchomione)
            {
                MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void tabItemZamowienia_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!UstawieniaGlobalne.NexoUruchomione)
            {
                MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Handles clicks on the product tabs. It fetches ERP categories when possible, builds the
        /// shop tree once, and loads the tab's help text.
        /// </summary>
        private void TabItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks that bubble up from inside the three product controls are ignored, so only
            // header clicks run this.
            if (!Towary_Kategorie.IsMouseOver && !Towary_Parametry.IsMouseOver && !Towary_Synchronizacja.IsMouseOver)
            {
                // wymiar dla zakłaek modułu Towary

                // Towary - Kategorie
                if (this.TowaryKategorieTab.IsSelected)
                {
                    if (UstawieniaGlobalne.NexoUruchomione)
                    {
                        Towary_Kategorie.PobierzDaneERP();
                    }
                    else
                    {
                        MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    if (UstawieniaGlobalne.StatusPolaczeniaShoper == EStatusPolaczeniaShoper.Polaczony)
                    {
                        // The tree is built only when none exists yet. An existing tree is kept.
                        if (Towary_Kategorie.kategorieZbudowane == null || Towary_Kategorie.kategorieZbudowane.Count <= 0)
                        {
                            Towary_Kategorie.BudujDrzewko();
                        }
                    } else
                    {
                        Towary_Kategorie.labelLadowanie.Content = "Brak połączenia";
                    }
                    WskazowkiPomoc.PobierzPomoc(Towary_Kategorie.textBlockPomocy, "Towary_Kategorie");
                }
                // Towary - Parametry
                else if (this.TowaryParametryTab.IsSelected)
                {
                    if (!UstawieniaGlobalne.NexoUruchomione)
                    {
                        MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    WskazowkiPomoc.PobierzPomoc(Towary_Parametry.textBlockPomocy, "Towary_Parametry");
                }
                // Towary - Synchronizacja
                else if (this.TowarySynchronizacjaTab.IsSelected)
                {
                    if (!UstawieniaGlobalne.NexoUruchomione)
                    {
                        MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    WskazowkiPomoc.PobierzPomoc(Towary_Synchronizacja.textBlockPomocy, "Towary_Synchronizacja");
                }
            }
        }

        /// <summary>
        /// Settings are always saved on close. The ERP session is ended only when the adaptation
        /// check succeeded.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            UI_ZapiszDomyslne();
            if (UstawieniaGlobalne.NexoDostosowane)
            {
                NexoHelper.ZakonczSfere();
            }
        }

        /// <summary>
        /// Warns about unsaved changes when leaving product tab 0 (category links) or tab 1
        /// (parameters), but only while the ERP session runs. Yes returns to the edited tab; No
        /// discards the edits and continues.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex below raises this event again. pytaloZapisParametrow stops a
            // second prompt and is cleared once the user is back on tab 0.
            if (TabControlTowary.SelectedIndex != 0 && Towary_Kategorie.edytowany && !pytaloZapisParametrow)
            {
                if (UstawieniaGlobalne.NexoUruchomione)
                {
                    int docelowaZakladka = TabControlTowary.SelectedIndex;
                    MessageBoxResult mr = MessageBox.Show("Nie zapisano zmienionych powiązań.\n\nCzy chcesz wrócić i zapisać powiązania?", "Nie zapisano zmian", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (mr == MessageBoxResult.Yes)
                    {
                        TabControlTowary.SelectedIndex = 0;
                    }
                    else
                    {
                        // Discarding category edits also reloads the categories through the
                        // refresh button handler.
                        pytaloZapisParametrow = true;
                        Towary_Kategorie.edytowany = false;
                        Towary_Kategorie.buttonOdswiezKat_Click(null, null);
                        TabControlTowary.SelectedIndex = docelowaZakladka;
                    }
                }
            }
            else if (TabControlTowary.SelectedIndex == 0)
            {
                pytaloZapisParametrow = false;
            }

            // Same guard for the parameters tab, sharing the one pytaloZapisParametrow flag.
            if (TabControlTowary.SelectedIndex != 1 && Towary_Parametry.edytowany && !pytaloZapisParametrow)
            {
                if (UstawieniaGlobalne.NexoUruchomione)
                {
                    int docelowaZakladka = TabControlTowary.SelectedIndex;
                    MessageBoxResult mr = MessageBox.Show("Nie zapisano zmienionych parametrów.\n\nCzy chcesz wrócić i zapisać parametry?", "Nie zapisano zmian", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (mr == MessageBoxResult.Yes)
                    {
                        TabControlTowary.SelectedIndex = 1;
                    }
                    else
                    {
                        pytaloZapisParametrow = true;
                        Towary_Parametry.edytowany = false;
                        TabControlTowary.SelectedIndex = docelowaZakladka;
                    }
                }
            }
            else if (TabControlTowary.SelectedIndex == 1)
            {
                pytaloZapisParametrow = false;
            }
        }


        private void comboBoxOperatorErp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PrzeniesDoDanychProfilu();
        }

        /// <summary>
        /// Geometry is saved on every size change, independently of UI_ZapiszDomyslne. Errors are
        /// ignored.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    UI_Start.Window_StateMaxim = true;
                }
                else
                {
                    UI_Start.Window_StateMaxim = false;
                }
                UI_Start.Window_posX = this.Left;
                UI_Start.Window_posY = this.Top;
                UI_Start.Window_height = this.Height;
                UI_Start.Window_width = this.Width;

                Manager.Zapisz(UI_Start);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds a new profile from the current fields after validation, saves the profile list, and
        /// reloads it.
        /// </summary>
        private void buttonDodajProfil_Click(object sender, RoutedEventArgs e)
        {
            if(textBoxNazwaProfilu.Text == "")
            {
                MessageBox.Show("Nazwa profilu nie może być pusta");
                return;
            }
            // Names are compared ignoring letter case, so "Sklep" and "sklep" count as duplicates.
            if(Profile.ProfileLista.Any(p=>p.Nazwa != null && p.Nazwa.ToLower() == textBoxNazwaProfilu.Text.ToLower()))
            {
                MessageBox.Show("Nie można dodać nowego profilu, jeśli istnieje już zapisany o takiej nazwie.");
                return;
            }
            if(checkBoxProfilGlowny.IsChecked == true)
            {
                if(Profile.ProfileLista.Any(p=>p.Glowny == true))
                {
                    MessageBox.Show("Nie można dodać jako profil główny, ponieważ główny już istnieje. Usuń lub odznacz profil główny, aby dodać inny.");
                    return;
                }
            }
            if(checkBoxZapisujHasloNexo.IsChecked == true && passwordBoxHasloErp.Password == "")
            {
                MessageBox.Show("Hasło Operatora Subiekta nexo nie może być puste, jeżeli opcja \"Zapisuj hasło Operatora i uruchamiaj nexo automatycznie\" jest zaznaczona.");
                return;
            }

            try
            {
                Profil profil = new Profil();
                PrzygotujProfilDoZapisu(profil);


                // Nothing is saved unless PrzygotujProfilDoZapisu succeeds, because it throws when
                // no operator is selected.
                Profile.ProfileLista.Add(profil);
                Manager.Zapisz(Profile);
                WczytajListBoxProfili();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas zapisywania profilu:\n\n" + ex.Message);
            }
        }

        /// <summary>
        /// Overwrites the selected profile after the same checks as adding. The selected profile
        /// itself is excluded from the duplicate-name and main-profile checks.
        /// </summary>
        private void buttonZapiszProfil_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxProfile.SelectedItem is Profil selected)
            {
                if (textBoxNazwaProfilu.Text == "")
                {
                    MessageBox.Show("Nazwa profilu nie może być pusta");
                    return;
                }
                if (Profile.ProfileLista.Any(p => p.Nazwa != null && p.Nazwa.ToLower() == textBoxNazwaProfilu.Text.ToLower() && p.Nazwa != selected.Nazwa))
                {
                    MessageBox.Show("Nie można zapisać profilu, ponieważ istnieje już inny o takiej nazwie.");
                    return;
                }
                if (checkBoxProfilGlowny.IsChecked == true)
                {
                    if (Profile.ProfileLista.Any(p => p.Glowny == true && selected.Nazwa != p.Nazwa))
                    {
                        MessageBox.Show("Nie można zapisać jako profil główny, ponieważ główny już istnieje. Usuń lub odznacz profil główny, aby móc zapisać.");
                        return;
                    }
                }
                if (checkBoxZapisujHasloNexo.IsChecked == true && passwordBoxHasloErp.Password == "")
                {
                    MessageBox.Show("Hasło Operatora Subiekta nexo nie może być puste, jeżeli opcja \"Zapisuj hasło Operatora i uruchamiaj nexo automatycznie\" jest zaznaczona.");
                    return;
                }

                var dialogResult = MessageBox.Show("Czy na pewno zapisać zmiany na tym profilu?", "Czy zapisać?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (dialogResult == MessageBoxResult.Yes)
                {
                    try
                    {
                        // The profile is found again by name. If the name field was changed, the
                        // name is rewritten inside PrzygotujProfilDoZapisu.
                        Profil profil = Profile.ProfileLista.Where(p => p.Nazwa == selected.Nazwa).FirstOrDefault();
                        PrzygotujProfilDoZapisu(profil);
                        Manager.Zapisz(Profile);
                        WczytajListBoxProfili();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Błąd podczas zapisywania profilu:\n\n" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the selected profile after confirmation and saves the list.
        /// </summary>
        private void buttonUsunProfil_Click(object sender, RoutedEventArgs e)
        {
            var dialogResult = MessageBox.Show("Czy na pewno usunąć ten profil?", "Czy usunąć?", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (dialogResult == MessageBoxResult.Yes)
            {
                try
                {
                    // With nothing selected the cast gives null, and the resulting exception is
                    // shown by the catch below.
                    string selectedNazwa = ((Profil)listBoxProfile.SelectedItem).Nazwa;
                    Profil profil = Profile.ProfileLista.Where(p => p.Nazwa == selectedNazwa).FirstOrDefault();
                    Profile.ProfileLista.Remove(profil);
                    Manager.Zapisz(Profile);
                    WczytajListBoxProfili();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Błąd podczas zapisywania profilu:\n\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Applies a profile to the whole window in order: SQL fields and test, shop fields and
        /// connection, optional automatic ERP launch, then license. The 500 ms sleep blocks the UI
        /// thread after the loading label is painted.
        /// </summary>
        private void listBoxProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Zaladowany)
            {
                try
                {
                    if (listBoxProfile.SelectedItem is Profil selected)
                    {
                        labelLadowanieProfilu.Visibility = Visibility.Visible;
                        FunkcjeUI.Refresh(labelLadowanieProfilu);
                        // The sleep runs after Refresh, so the loading label is visible during the
                        // pause.
                        System.Threading.Thread.Sleep(500);

                        Profil profil = Profile.ProfileLista.Where(p => p.Nazwa == selected.Nazwa).FirstOrDefault();
                        if (profil != null)
                        {

                            this.buttonZapiszProfil.IsEnabled = true;
                            textBoxSqlSerwer.Text = profil.MSSQL_Adres;
                            textBoxSqlUser.Text = profil.MSSQL_User;
                            passwordBoxSqlPassword.Password = profil.MSSQL_Password;
                            checkBoxAutentykacja.IsChecked = profil.MSSQL_Autentykacja;
                            if (UstawieniaGlobalne.NexoUruchomione)
                            {
                                // A running session for a different entity or operator is ended
                                // before the new profile's connections run.
                                if (profil.ERP_Podmiot != comboBoxPodmiotErp.Text || profil.ERP_Operator != comboBoxOperatorErp.SelectedValue?.ToString())
                                {
                                    NexoHelper.ZakonczSfere();
                                    UstawNexoNieuruchomione(false);
                                }
                            }
                            // The entity and operator go into UI_Start before the SQL test. The
                            // test and ZaladujLoginyPodmiotu select their combo box entries from
                            // UI_Start.
                            if (profil.ERP_Podmiot != "")
                            {
                                UI_Start.ERP_Podmiot = profil.ERP_Podmiot;
                            }
                                
                            if (profil.ERP_Operator != "")
                            {
                                UI_Start.ERP_Operator = profil.ERP_Operator;
                            }
                            
                            if (profil.MSSQL_SkonfigurowanoPolaczenie)
                            {
                                buttonTestujSQL_Click(null, null);
                            }
                            // The shop fields are applied after the SQL test, because connecting
                            // to the shop may need serverConnBuilder.
                            textBoxWWW.Text = profil.SHOP_WWW;
                            textBoxApiUser.Text = profil.SHOP_ApiUser;
                            textBoxApiPass.Password = profil.SHOP_ApiKey;
                            if (profil.SHOP_SkonfigurowanoPolaczenie)
                            {
                                buttonPolaczZeSklepem_Click(null, null);
                            }
                            textBoxNazwaProfilu.Text = profil.Nazwa;
                            // Automatic launch needs a stored password and a matching adapted
                            // version. A mismatch turns automatic launch off in the saved profile
                            // and explains why.
                            if (profil.ERP_Uruchamiaj)
                            {
                                passwordBoxHasloErp.Password = profil.ERP_Haslo;
                                if (UstawieniaGlobalne.NexoUruchomione)
                                {
                                    try
                                    {
                                        NexoHelper.ZakonczSfere();
                                    }
                                    catch(Exception) { }
                                }
                                // A label containing "brak" means no adaptation has been recorded.
                                if (labelWersjaDostosowana.Content.ToString().Contains("brak"))
                                {
                                    profil.ERP_Uruchamiaj = false;
                                    Manager.Zapisz(Profile);
                                    MessageBox.Show("Nie dostosowano jeszcze eLinkera do wybranego podmiotu nexo, więc nie można go uruchomić automatycznie. Uruchom dostosowywanie eLinkera do wybranego podmiotu klikając w przycisk \"Dostosuj do tego podmiotu\".", "Niedostosowana wersja eLinkera", MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                                else if(labelWersjaDostosowana.Content.ToString() != labelWersjaWybranegoPodmiotu.Content.ToString())
                                {
                                    // The versions must match exactly here, unlike the substring
                                    // check in buttonUruchomSfere_Click.
                                    profil.ERP_Uruchamiaj = false;
                                    Manager.Zapisz(Profile);
                                    MessageBox.Show("Subiekt nexo nie mógł zostać uruchomiony automatycznie, ponieważ wersja nexo różni się od wersji, do której eLinker jest dostosowany. Uruchom dostosowywanie eLinkera do wybranego podmiotu klikając w przycisk \"Dostosuj do tego podmiotu\".", "Niedostosowana wersja eLinkera", MessageBoxButton.OK, MessageBoxImage.Warning);
                                } else
                                {
                                    try
                                    {
                                        // In DEBUG_MODE the automatic launch is skipped.
                                        if (!UstawieniaGlobalne.DEBUG_MODE)
                                        {
                                            buttonUruchomSfere_Click(null, null);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed automatic launch turns it off in the saved
                                        // profile before the error goes to the outer catch.
                                        profil.ERP_Uruchamiaj = false;
                                        Manager.Zapisz(Profile);
                                        throw new Exception("Błąd podczas automatycznego uruchamiania nexo:\n\n" + ex.Message);
                                    }
                                }
                            }
                            // The license fields are applied last, so the checks made during the
                            // connection calls above used the previous values. This final check
                            // uses the profile's own values.
                            textBoxNip.Text = profil.Licencja_NIP;
                            textBoxKlucz.Text = profil.Licencja_Klucz;
                            checkBoxZapisujHasloNexo.IsChecked = profil.ERP_Uruchamiaj;
                            checkBoxProfilGlowny.IsChecked = profil.Glowny;
                            buttonSprawdzLicencje_Click(null, null);

                            labelLadowanieProfilu.Visibility = Visibility.Collapsed;
                        }
                    } else
                    {
                        // Jeżeli nic nie zostało zaznaczone, to wyłącz przycisk do zapisu
                        this.buttonZapiszProfil.IsEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Błąd podczas wczytywania profilu:\n\n" + ex.Message);
                }
            }
        }

        private void listBoxProfile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = ItemsControl.ContainerFromElement(sender as ListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
        }

        /// <summary>
        /// Copies all fields into the given profile. The two connection flags come from the current
        /// status, not from the profile. SelectedValue throws when no operator is selected, and the
        /// exception goes to the caller.
        /// </summary>
        private void PrzygotujProfilDoZapisu(Profil profil)
        {
            profil.Nazwa = textBoxNazwaProfilu.Text;
            profil.SHOP_WWW = textBoxWWW.Text;
            profil.SHOP_ApiUser = textBoxApiUser.Text;
            profil.SHOP_ApiKey = textBoxApiPass.Password;
            // The shop flag is true only while the shop status is Polaczony at save time.
            profil.SHOP_SkonfigurowanoPolaczenie = UstawieniaGlobalne.StatusPolaczeniaShoper == EStatusPolaczeniaShoper.Polaczony;
            profil.MSSQL_Adres = textBoxSqlSerwer.Text;
            profil.MSSQL_User = textBoxSqlUser.Text;
            profil.MSSQL_Password = passwordBoxSqlPassword.Password;
            profil.MSSQL_Autentykacja = checkBoxAutentykacja.IsChecked.Value;

            if (labelStatusPolaczeniaSQL.Content.ToString() == "Połączono")
            {
                profil.MSSQL_SkonfigurowanoPolaczenie = true;
            }
            else
            {
                profil.MSSQL_SkonfigurowanoPolaczenie = false;
            }

            profil.ERP_Podmiot = comboBoxPodmiotErp.Text;
            // The password is stored whatever the auto-launch setting is.
            profil.ERP_Operator = comboBoxOperatorErp.SelectedValue.ToString();
            profil.ERP_Haslo = passwordBoxHasloErp.Password;
            profil.Licencja_NIP = textBoxNip.Text;
            profil.Licencja_Klucz = textBoxKlucz.Text;
            profil.ERP_Uruchamiaj = checkBoxZapisujHasloNexo.IsChecked.Value;
            profil.Glowny = checkBoxProfilGlowny.IsChecked.Value;
        }

        /// <summary>
        /// Reads the profile list again and rebinds the list box. A failure only shows a message.
        /// </summary>
        private void WczytajListBoxProfili()
        {
            try
            {
                Profile = Manager.Wczytaj(typeof(Profile)) as Profile;
                // Clearing ItemsSource first makes the list box rebuild its items even if the same
                // list instance is assigned again.
                listBoxProfile.ItemsSource = null;
                listBoxProfile.ItemsSource = Profile.ProfileLista;
                listBoxProfile.DisplayMemberPath = "Nazwa";
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas ładowania profili:\n\n" + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors the current fields into the read-only summary labels. All errors are ignored.
        /// </summary>
        private void PrzeniesDoDanychProfilu()
        {
            try
            {
                labelDomena.Content = textBoxWWW.Text;
                labelApiPass.Content = textBoxApiPass.Password;
                labelApiUser.Content = textBoxApiUser.Text.Replace(" ", "");
                labelNIP.Content = textBoxNip.Text;
                labelKluczLicencji.Content = textBoxKlucz.Text;
                labelPodmiotNexo.Content = comboBoxPodmiotErp.Text;
                // The operator is last, so when none is selected the exception here leaves the
                // earlier labels already updated.
                labelOperator.Content = comboBoxOperatorErp.SelectedValue.ToString();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Serializes the four eLinker tables from the live EF context into one XML file with the
        /// .eldb extension.
        /// </summary>
        private void buttonEksportujBaze_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BazaXML bazaXML = new BazaXML();
                // Each table is fully read into memory before the save dialog opens.
                bazaXML.Ustawienia = UstawieniaGlobalne.db.Ustawienia.ToList<Ustawienie>();
                bazaXML.UstawieniaPowiazan = UstawieniaGlobalne.db.PowiazaniaUstawienia.ToList<PowiazanieUstawienie>();
                bazaXML.Powiazania = UstawieniaGlobalne.db.Powiazania.ToList<Powiazanie>();
                bazaXML.Zamowienia = UstawieniaGlobalne.db.Zamowienia.ToList<Zamowienie>();

                XmlSerializer Serializer = new XmlSerializer(typeof(BazaXML));

                using (var saveFileDialog = new WinForms.SaveFileDialog())
                {
                    saveFileDialog.FileName = "baza_eL";
                    saveFileDialog.DefaultExt = ".eldb";
                    saveFileDialog.Filter = "Pliki bazy|*.eldb";
                    if (saveFileDialog.ShowDialog(this.GetIWin32Window()) == WinForms.DialogResult.OK)
                    {
                        // FileMode.Create overwrites an existing file with the same name.
                        using (FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Create))
                        {
                            Serializer.Serialize(fs, bazaXML);
                            MessageBox.Show("Wyeksportowano pomyślnie", "Wyeksportowano", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas eksportu bazy danych eLinkera:\n\n" + ex.Message, "Błąd eksportu", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Replaces the eLinker data with a chosen .eldb file after confirmation. Changes are saved
        /// in one SaveChanges call, and the ERP session is then restarted so the modules reload the
        /// imported data.
        /// </summary>
        private void buttonImportujBaze_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Obecne ustawienia zostaną nadpisane przez wczytywaną bazę danych. Operacja ta jest nieodwracalna.\n\n" +
                "Czy na pewno chcesz nadpisać istniejącą bazę danych eLinkera?", "Czy na pewno importować bazę?", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try
                {
                    using (var openFileDialog = new WinForms.OpenFileDialog())
                    {
                        openFileDialog.Filter = "Pliki bazy|*.eldb";
                        if (openFileDialog.ShowDialog(this.GetIWin32Window()) == WinForms.DialogResult.OK)
                        {
                            BazaXML bazaXML = new BazaXML();
                            XmlSerializer Serializer = new XmlSerializer(bazaXML.GetType());
                            using (FileStream fs = new FileStream(openFileDialog.FileName, FileMode.Open))
                            {
                                bazaXML = (BazaXML)Serializer.Deserialize(fs);
                            }
                            // Every list is loaded before the single SaveChanges, so a failure
                            // while loading throws before anything is saved.
                            BazaHelper.WczytajListe(bazaXML.Ustawienia);
                            BazaHelper.WczytajListe(bazaXML.Powiazania);
                            BazaHelper.WczytajListe(bazaXML.Zamowienia);
                            BazaHelper.WczytajListe(bazaXML.UstawieniaPowiazan);
                            UstawieniaGlobalne.db.SaveChanges();
                            UstawieniaGlobalne.RefreshDB();

                            // The session is ended without error styling and relaunched through
                            // the normal start handler.
                            this.UstawNexoNieuruchomione(false);
                            this.buttonUruchomSfere_Click(null, null);

                            MessageBox.Show("Zaimportowano pomyślnie!\n\n", "Zaimportowano", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Błąd podczas importu bazy danych eLinkera:\n\n" + ex.Message, "Błąd importu", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// The survey window opens without a modal dialog, so the main window stays usable.
        /// </summary>
        private void buttonAnkieta_Click(object sender, RoutedEventArgs e)
        {
            AnkietaWindow ankieta = new AnkietaWindow();
            ankieta.Show();
        }
    }
}
