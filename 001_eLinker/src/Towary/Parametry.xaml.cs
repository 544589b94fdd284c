/*
 * Settings panel for product synchronisation: it shows, edits and saves which ERP field feeds each
 * product field and which price levels feed the shop's prices. It also holds the attribute and
 * feature separators, the picture limit and the sync-flag switch. The constructor fills the field
 * combos, LadujCenyDoComboBox loads the price levels, and LadujUstawienia copies the current
 * settings into the controls. The save handler writes the controls back as name/value rows through
 * UstawieniaGlobalne.db and then reloads the panel. Edits set the edytowany flag, which stops a
 * later load from overwriting them. The static LadowanieGUI flag mutes validation and panel
 * toggling while values are being set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using QuabeLia;

using ShoperSharp;

namespace eLinker.Towary
{
    /// <summary>
    /// Interaction logic for Parametry.xaml
    /// </summary>
    public partial class Parametry : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Marks unsaved edits. Handlers set it, mostly only while the control is visible, and
        /// LadujUstawienia skips its reload while it is true unless forced.
        /// </summary>
        public bool edytowany;
        /// <summary>
        /// Static, so every instance of this control shares it. While true, the separator check and
        /// the picture-panel toggles do nothing, so values set by code are not treated as user
        /// input.
        /// </summary>
        private static bool LadowanieGUI = true;
        /// <summary>
        /// Price levels from LadujCenyDoComboBox. They are shared as ItemsSource by all four price
        /// combos and passed to BazaHelper when settings load; they stay null until that method
        /// succeeds.
        /// </summary>
        List<QuabeLia.eLinkerSupport.PoziomCenowy> ceny;

        /// <summary>
        /// Each of the 14 field combos gets its own enumeration of every EFields value.
        /// LadowanieGUI is cleared only after InitializeComponent and all bindings, so events
        /// raised during setup are treated as loading.
        /// </summary>
        public Parametry()
        {
            this.InitializeComponent();

            comboBoxErpTwSymbol.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwNazwa.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwOpis.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwCharakterystyka.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwUwagi.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwKodEAN.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwPW1.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwPW2.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwPW3.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwPW4.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwPW5.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwPW6.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwPW7.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            comboBoxErpTwPW8.ItemsSource = Enum.GetValues(typeof(EFields)).Cast<EFields>();
            
            
            LadowanieGUI = false;
        }


        /// <summary>
        /// Copies stored settings into the controls, but only when nothing is edited or when
        /// odswiez forces it, so a user's unsaved changes survive a plain reload. The price combos
        /// are set only if LadujCenyDoComboBox has already filled ceny, so that method must run
        /// first.
        /// </summary>
        public void LadujUstawienia(bool odswiez = false)
        {
            if (!edytowany || odswiez)
            {
                // Removing the handler before adding it keeps exactly one subscription of this
                // handler, however many times the panel is loaded. Delegates with the same target
                // and method compare equal, so the removal matches an earlier addition.
                BazaHelper.OnPostepPrac -= new BazaHelper.PostepPrac(SQL_OnPostepPrac);
                BazaHelper.OnPostepPrac += new BazaHelper.PostepPrac(SQL_OnPostepPrac);
                // Raised for the whole load so that the separator check and the picture handlers
                // ignore the values set below.
                LadowanieGUI = true;

                //Schemat połączeń
                BazaHelper.PobierzSchematSyncTowarow(ceny);

                //OBŁSUGA POSTĘPU
                loadingProgressBar.Value = 0;

                //Schemat
                comboBoxErpTwSymbol.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_Symbol;
                // Each combo gets the stored EFields value for its product field. A value that is
                // not among the items leaves that combo with no selection.
                comboBoxErpTwNazwa.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_Nazwa;
                comboBoxErpTwOpis.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_Opis;
                comboBoxErpTwCharakterystyka.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_Charakterystyka;
                comboBoxErpTwUwagi.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_Uwagi;
                comboBoxErpTwKodEAN.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_KodKreskowyPodstawowy;
                comboBoxErpTwPW1.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_PW1;
                comboBoxErpTwPW2.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_PW2;
                comboBoxErpTwPW3.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_PW3;
                comboBoxErpTwPW4.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_PW4;
                comboBoxErpTwPW5.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_PW5;
                comboBoxErpTwPW6.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_PW6;
                comboBoxErpTwPW7.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_PW7;
                comboBoxErpTwPW8.SelectedItem = eLinker_ParametryTowarow.NEXO_TW_PW8;
                checkBoxSynchronizujZnacznikDoSklepu.IsChecked = NexoUstawienia.Towary_SynchronizujZnacznikDoSklepu;

                //Ceny
                if (ceny != null && NexoUstawienia.PoziomCenSprzedazy != null && NexoUstawienia.PoziomCenZakupu != null)
                {
                    // A price level is matched by Nazwa, and FirstOrDefault yields null when
                    // nothing matches, which clears the combo. The two wholesale levels use ?.
                    // because either may be unset; the guard above only requires the sale and
                    // purchase levels.
                    comboBoxErpTwCenyPodstawowa.SelectedItem = ceny.Where((QuabeLia.eLinkerSupport.PoziomCenowy c) => c.Nazwa == NexoUstawienia.PoziomCenSprzedazy.Nazwa).FirstOrDefault();
                    comboBoxErpTwCenyHurt1.SelectedItem = ceny.Where((QuabeLia.eLinkerSupport.PoziomCenowy c) => c.Nazwa == NexoUstawienia.PoziomCenHurt1?.Nazwa).FirstOrDefault();
                    comboBoxErpTwCenyHurt2.SelectedItem = ceny.Where((QuabeLia.eLinkerSupport.PoziomCenowy c) => c.Nazwa == NexoUstawienia.PoziomCenHurt2?.Nazwa).FirstOrDefault();
                    comboBoxErpTwCenyZakupu.SelectedItem = ceny.Where((QuabeLia.eLinkerSupport.PoziomCenowy c) => c.Nazwa == NexoUstawienia.PoziomCenZakupu.Nazwa).FirstOrDefault();
                }


                // The separators are shown as stored. The save handler rejects an empty feature
                // separator, and the text-change handler rejects two equal separators.
                textBoxSeparatorAtryb.Text = NexoUstawienia.Towary_SeparatorAtrybutow;
                textBoxSeparatorCech.Text = NexoUstawienia.Towary_SeparatorCech;

                // Defaults are sync on and no limit. The stored maximum is read as follows: "0"
                // turns sync off, "999" keeps sync on without a limit, and any other value turns
                // the limit on and shows it. For example, 5 gives both boxes checked and "5" in
                // the text box.
                checkBoxSynchronizujZdjecia.IsChecked = true;
                checkBoxOgraniczZdjecia.IsChecked = false;
                // Compared as strings through ToString, so the check holds whatever numeric type
                // the setting uses.
                if (NexoUstawienia.Towary_ZDJECIA_MAX.ToString() == "0")
                {
                    checkBoxSynchronizujZdjecia.IsChecked = false;
                }
                else if (NexoUstawienia.Towary_ZDJECIA_MAX.ToString() != "999")
                {
                    checkBoxOgraniczZdjecia.IsChecked = true;
                    textBoxZdjeciaMax.Text = NexoUstawienia.Towary_ZDJECIA_MAX.ToString();
                }

                // A failure here only shows a message; the rest of the load still runs.
                try
                {
                    int i = 0;
                    var pws = QuabeLia.NexoHelper.Towary.PobierzNazwyPW();

                    // Labels are filled in order from the list of names. With 3 names, labels 1 to
                    // 3 change and labels 4 to 8 keep their old content; names past the eighth are
                    // ignored.
                    if (pws.Count > i)
                        labelPw1.Content = pws[i++];
                    if (pws.Count > i)
                        labelPw2.Content = pws[i++];
                    if (pws.Count > i)
                        labelPw3.Content = pws[i++];
                    if (pws.Count > i)
                        labelPw4.Content = pws[i++];
                    if (pws.Count > i)
                        labelPw5.Content = pws[i++];
                    if (pws.Count > i)
                        labelPw6.Content = pws[i++];
                    if (pws.Count > i)
                        labelPw7.Content = pws[i++];
                    if (pws.Count > i)
                        labelPw8.Content = pws[i++];

                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Błąd przy pobieraniu nazw pól własnych:\n" + ex.Message);
                }

                // Cleared before the two handler calls below, because both skip their panel update
                // while LadowanieGUI is true.
                LadowanieGUI = false;

                //OBŁUGA POSTĘPU
                loadingProgressBar.Value = 100;

                // Called directly with null arguments to set the enabled state of the two picture
                // sub-panels from the boxes just set.
                this.checkBoxSynchronizujZdjecia_Checked(null, null);
                this.checkBoxOgraniczZdjecia_Checked(null, null);

                // Cleared after the assignments and calls above, because those can raise
                // Combo_SelectionChanged or the picture handlers and set the flag while the
                // control is visible.
                edytowany = false;
            }
        }

        /// <summary>
        /// Writes every setting back after checks for a running Sfera, an installed eLinker
        /// database and a non-empty feature separator. Each setting is a row found by its Nazwa in
        /// db.Ustawienia; its Wartosc is updated and its entry state set. One SaveChanges call at
        /// the end persists them all. Any exception on the way shows a message and skips the save
        /// and reload.
        /// </summary>
        private void zapiszButton_Click(object sender, RoutedEventArgs e)
        {
            if (!UstawieniaGlobalne.NexoDostosowane || !NexoHelper.CzySferaUruchomiona())
            {
                System.Windows.MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak Sfery", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (UstawieniaGlobalne.eLinkerZainstalowany)
            {
                if (this.textBoxSeparatorCech.Text == "")
                {
                    System.Windows.MessageBox.Show("Separator cech nie może być pusty");
                    return;
                }

                // Re-subscribed for the same reason as in LadujUstawienia, so that the reload
                // after saving reports progress exactly once.
                BazaHelper.OnPostepPrac -= new BazaHelper.PostepPrac(SQL_OnPostepPrac);
                BazaHelper.OnPostepPrac += new BazaHelper.PostepPrac(SQL_OnPostepPrac);

                try
                {
                    // Field combos are stored as the EFields member name from ToString. A combo
                    // with no selection leaves the row's old Wartosc unchanged.
                    var usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_Symbol")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwSymbol.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwSymbol.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_Nazwa")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwNazwa.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwNazwa.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_Opis")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwOpis.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwOpis.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_Charakterystyka")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwCharakterystyka.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwCharakterystyka.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_Uwagi")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwUwagi.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwUwagi.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    // The barcode combo is saved under this key, while it is loaded from the
                    // NEXO_TW_KodKreskowyPodstawowy property.
                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_KodKreskowy")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwKodEAN.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwKodEAN.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_PW1")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwPW1.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwPW1.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_PW2")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwPW2.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwPW2.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_PW3")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwPW3.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwPW3.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_PW4")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwPW4.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwPW4.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_PW5")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwPW5.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwPW5.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_PW6")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwPW6.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwPW6.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_PW7")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwPW7.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwPW7.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("NEXO_TW_PW8")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwPW8.SelectedItem != null)
                    {
                        usBaza.Wartosc = comboBoxErpTwPW8.SelectedItem.ToString();
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    // Price combos store the selected PoziomCenowy.Nazwa, which is the same key
                    // LadujUstawienia matches on when it reselects a level.
                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("SKLEP_TW_CENA_SP")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwCenyPodstawowa.SelectedItem != null)
                    {
                        usBaza.Wartosc = ((QuabeLia.eLinkerSupport.PoziomCenowy)comboBoxErpTwCenyPodstawowa.SelectedItem).Nazwa;
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    // The wholesale rows are created and marked Added when absent. A new row keeps
                    // a null Wartosc if no level is selected.
                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("SKLEP_TW_CENA_SP_HURT1")).FirstOrDefault();
                    if (usBaza != null)
                    {
                        if (usBaza != null && comboBoxErpTwCenyHurt1.SelectedItem != null)
                        {
                            usBaza.Wartosc = ((QuabeLia.eLinkerSupport.PoziomCenowy)comboBoxErpTwCenyHurt1.SelectedItem).Nazwa;
                        }
                        UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        usBaza = new Ustawienie();
                        usBaza.Nazwa = "SKLEP_TW_CENA_SP_HURT1";
                        if (usBaza != null && comboBoxErpTwCenyHurt1.SelectedItem != null)
                        {
                            usBaza.Wartosc = ((QuabeLia.eLinkerSupport.PoziomCenowy)comboBoxErpTwCenyHurt1.SelectedItem).Nazwa;
                        }
                        UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Added;
                    }

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("SKLEP_TW_CENA_SP_HURT2")).FirstOrDefault();
                    if (usBaza != null)
                    {
                        if (usBaza != null && comboBoxErpTwCenyHurt2.SelectedItem != null)
                        {
                            usBaza.Wartosc = ((QuabeLia.eLinkerSupport.PoziomCenowy)comboBoxErpTwCenyHurt2.SelectedItem).Nazwa;
                        }
                        UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        usBaza = new Ustawienie();
                        usBaza.Nazwa = "SKLEP_TW_CENA_SP_HURT2";
                        if (usBaza != null && comboBoxErpTwCenyHurt2.SelectedItem != null)
                        {
                            usBaza.Wartosc = ((QuabeLia.eLinkerSupport.PoziomCenowy)comboBoxErpTwCenyHurt2.SelectedItem).Nazwa;
                        }
                        UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Added;
                    }

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("SKLEP_TW_CENA_HURT")).FirstOrDefault();
                    if (usBaza != null && comboBoxErpTwCenyZakupu.SelectedItem != null)
                    {
                        usBaza.Wartosc = ((QuabeLia.eLinkerSupport.PoziomCenowy)comboBoxErpTwCenyZakupu.SelectedItem).Nazwa;
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    // Separators are stored as typed; the empty feature separator was already
                    // rejected at the top.
                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ATRYBUTY_SEPARATOR")).FirstOrDefault();
                    if (usBaza != null) usBaza.Wartosc = textBoxSeparatorAtryb.Text;
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("CECHY_SEPARATOR")).FirstOrDefault();
                    if (usBaza != null) usBaza.Wartosc = textBoxSeparatorCech.Text;
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    // Picture settings are stored with the same encoding the load decodes. Sync
                    // off gives "0", sync on without a limit gives "999", and a limit stores the
                    // text box as typed; for example, sync on, limit on and "3" stores "3".
                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("ZDJECIA_SKLEP_ILOSC")).FirstOrDefault();
                    if (usBaza != null)
                    {
                        if (checkBoxSynchronizujZdjecia.IsChecked.Value)
                        {
                            if (checkBoxOgraniczZdjecia.IsChecked.Value)
                                usBaza.Wartosc = textBoxZdjeciaMax.Text;
                            else
                                usBaza.Wartosc = "999";
                        }
                        else
                            usBaza.Wartosc = "0";
                    }
                    UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;

                    // The flag is stored as "1" or "0", and the row is created when absent, as for
                    // the wholesale levels.
                    usBaza = UstawieniaGlobalne.db.Ustawienia.Where(u => u.Nazwa.Equals("SYNC_ZNACZNIK_DOSKLEPU")).FirstOrDefault();
                    if (usBaza != null)
                    {
                        usBaza.Wartosc = checkBoxSynchronizujZnacznikDoSklepu.IsChecked.Value ? "1" : "0";
                        UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        usBaza = new Ustawienie();
                        usBaza.Nazwa = "SYNC_ZNACZNIK_DOSKLEPU";
                        usBaza.Wartosc = checkBoxSynchronizujZnacznikDoSklepu.IsChecked.Value ? "1" : "0";
                        UstawieniaGlobalne.db.Entry(usBaza).State = System.Data.Entity.EntityState.Added;
                    }

                    // Nothing reaches the database before this call, so an exception in any
                    // earlier step leaves every setting unsaved.
                    UstawieniaGlobalne.db.SaveChanges();

                    System.Windows.MessageBox.Show("Zapisano Parametry", "Zapisano", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    // Forced reload so the controls show what was written, even though edytowany
                    // is still true at this point.
                    LadujUstawienia(true);
                    edytowany = false;
                }
                catch (Exception exc)
                {
                    System.Windows.MessageBox.Show("Błąd odczytu/zapisu bazy danych. Zalecana jej reainstalacja (zakładka START)\n\nSzczegóły:" + exc.Message);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Baza eLinkera nie jest zainstalowana. Przejdź do sekcji Start i zainstaluj bazę eLinkera (punkt 4.).", "Brak bazy eLinkera", MessageBoxButton.OK, MessageBoxImage.Hand);
            }



        }

        /// <summary>
        /// Only changes made while the control is visible count as edits, so selections made by
        /// code while it is hidden do not block the next load.
        /// </summary>
        private void Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsVisible) edytowany = true;
        }

        /// <summary>
        /// Marks an edit when visible and, outside loading, stops the two separators from being
        /// equal. When they match, it warns and undoes the last edit of the box that raised the
        /// event. For example, if the attribute separator is ";" and the feature separator is
        /// changed to ";", the warning shows and the feature box returns to its previous text.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.IsVisible) edytowany = true;
            if (!LadowanieGUI)
            {
                try
                {
                    if (textBoxSeparatorAtryb.Text == textBoxSeparatorCech.Text)
                    {
                        System.Windows.MessageBox.Show("Separator atrybutów i cech nie może być taki sam.", "Ostrzeżenie", MessageBoxButton.OK, MessageBoxImage.Warning);
                        try
                        {
                            TextBox txtBox = sender as TextBox;
                            // Undo is queued through the dispatcher, so it runs after this
                            // TextChanged handler has returned rather than inside it.
                            if (txtBox != null) txtBox.Dispatcher.BeginInvoke((Action)(() => { txtBox.Undo(); }));
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Marks an edit on any click, without the visibility check the other handlers use.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            edytowany = true;
        }

        /// <summary>
        /// Loads the price levels from nexo into ceny. The same list is bound to all four price
        /// combos, each showing Nazwa and starting on the first item. LadujUstawienia then replaces
        /// these selections with the stored levels. A failure shows a message and leaves ceny and
        /// the combos as they were.
        /// </summary>
        public void LadujCenyDoComboBox()
        {
            try
            {
                ceny = QuabeLia.NexoHelper.Towary.PobierzNazwyCen();
                comboBoxErpTwCenyPodstawowa.ItemsSource = ceny;
                comboBoxErpTwCenyPodstawowa.DisplayMemberPath = "Nazwa";
                comboBoxErpTwCenyPodstawowa.SelectedIndex = 0;
                comboBoxErpTwCenyZakupu.ItemsSource = ceny;
                comboBoxErpTwCenyZakupu.DisplayMemberPath = "Nazwa";
                comboBoxErpTwCenyZakupu.SelectedIndex = 0;
                comboBoxErpTwCenyHurt1.ItemsSource = ceny;
                comboBoxErpTwCenyHurt1.DisplayMemberPath = "Nazwa";
                comboBoxErpTwCenyHurt1.SelectedIndex = 0;
                comboBoxErpTwCenyHurt2.ItemsSource = ceny;
                comboBoxErpTwCenyHurt2.DisplayMemberPath = "Nazwa";
                comboBoxErpTwCenyHurt2.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Błąd przy pobieraniu cenników z nexo:\n\n" + ex.Message);
            }
        }

        /// <summary>
        /// Turns a progress callback into a percentage with integer division. For example, idx 4 of
        /// suma 10 gives (4+1)*100/10 = 50, and idx 9 gives 100. The suma &gt; 0 check prevents
        /// division by zero, and results over 100 are dropped.
        /// </summary>
        private void SQL_OnPostepPrac(int idx, int suma)
        {
            if (suma > 0)
            {
                if (((idx + 1) * 100 / suma) <= 100)
                {
                    // INVOKE, bo update nie jest z GUI (przesyłane do BazaHelper z innego wątku)
                    App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                    {
                        loadingProgressBar.Value = (idx + 1) * 100 / suma;
                    }));
                }
            }
        }

        /// <summary>
        /// Shows help for the control under the mouse in textBlockPomocy.
        /// </summary>
        private void control_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            WskazowkiPomoc.PobierzPomoc(textBlockPomocy, sender as Control);
        }

        /// <summary>
        /// Opens a modal suggestion window with the licence NIP, the shop base URL and the "Towary"
        /// section.
        /// </summary>
        private void labelWyslijSugestie_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ZglosSugestieWindow okno = new ZglosSugestieWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "Towary");
            okno.ShowDialog();
        }

        /// <summary>
        /// Opens a modal error-report window with the same licence, URL and section values.
        /// </summary>
        private void labelZglosBlad_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ZglosBladWindow okno = new ZglosBladWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "Towary");
            okno.ShowDialog();
        }

        /// <summary>
        /// Runs the model converter modally with the current attribute separator, after the same
        /// Sfera check as saving. After a successful conversion it unchecks the combinations box.
        /// </summary>
        private void buttonKonwertujNaModele_Click(object sender, RoutedEventArgs e)
        {
            if (!UstawieniaGlobalne.NexoDostosowane || !NexoHelper.CzySferaUruchomiona())
            {
                System.Windows.MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            KonwerterModeliWindow okno = new KonwerterModeliWindow(textBoxSeparatorAtryb.Text);
            okno.ShowDialog();

            if (okno.PrzekonwertowanePomyslnie)
            {
                atrybDodawajKombinacjeCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Enables the limit sub-panel only while picture sync is checked. During loading the panel
        /// is left alone, and LadujUstawienia calls this handler again once loading ends.
        /// </summary>
        private void checkBoxSynchronizujZdjecia_Checked(object sender, RoutedEventArgs e)
        {
            if (!LadowanieGUI)
            {
                stackPanelOgranicz.IsEnabled = checkBoxSynchronizujZdjecia.IsChecked.Value;
            }
            if (this.IsVisible) edytowany = true;
        }

        /// <summary>
        /// Enables the count input only while the limit is checked, under the same loading rule as
        /// the sync handler.
        /// </summary>
        private void checkBoxOgraniczZdjecia_Checked(object sender, RoutedEventArgs e)
        {
            if (!LadowanieGUI)
            {
                stackPanelOgraniczIlosc.IsEnabled = checkBoxOgraniczZdjecia.IsChecked.Value;
            }
            if (this.IsVisible) edytowany = true;
        }

        /// <summary>
        /// Outlines the feature separator in dark red at 2 px while it is empty and returns it to
        /// light gray at 1 px otherwise. This matches the empty-value check that blocks saving.
        /// </summary>
        private void textBoxSeparatorCech_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (textBoxSeparatorCech.Text == "")
            {
                textBoxSeparatorCech.BorderBrush = System.Windows.Media.Brushes.DarkRed;
                textBoxSeparatorCech.BorderThickness = new Thickness(2);
            }
            else
            {
                textBoxSeparatorCech.BorderBrush = System.Windows.Media.Brushes.LightGray;
                textBoxSeparatorCech.BorderThickness = new Thickness(1);
            }
            if (this.IsVisible) edytowany = true;
        }

        /// <summary>
        /// Marks an edit only outside loading, so the state set by LadujUstawienia is not counted
        /// as a change.
        /// </summary>
        private void checkBoxSynchronizujZnacznikDoSklepu_Checked(object sender, RoutedEventArgs e)
        {
            if (!LadowanieGUI)
            {
                edytowany = true;
            }
        }

        /// <summary>
        /// Counterpart for unchecking, under the same loading rule as the checked handler.
        /// </summary>
        private void checkBoxSynchronizujZnacznikDoSklepu_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!LadowanieGUI)
            {
                edytowany = true;
            }
        }

         }
}
