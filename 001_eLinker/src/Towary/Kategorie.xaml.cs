/*
 * Lets the user link shop categories to ERP groups, features (cechy) and custom-field values (PW),
 * and stores those links. Shop categories passed in through UstawKategorieZeSklepu are turned by
 * BudujDrzewko into a KategoriaDrzewka tree in kategorieZbudowane, which then receives the links
 * already saved in the database, while PobierzDaneERP fills the ERP list boxes. Links enter a
 * category's Powiazania by drag and drop, by name or ID matching in PrzypiszDoKategorii, or by
 * copying down the tree. They leave it by key press, by clearing, or by parent/child
 * deduplication. Saving flattens the tree into PowiazanieUstawienie rows and, on a background
 * worker, replaces every stored row in one transaction before passing the rows to BazaHelper.
 */
using QuabeLia;
using QuabeLia.eLinkerSupport;
using ShoperSharp.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace eLinker.Towary
{
    /// <summary>
    /// Interaction logic for Kategorie.xaml
    /// </summary>
    public partial class Kategorie : UserControl
    {
        /// <summary>
        /// Set to true here by drops, automatic assignment, key deletion and deduplication, and set
        /// back to false when a save starts. While it is true, PobierzDaneERP leaves the ERP lists
        /// untouched.
        /// </summary>
        public bool edytowany = false;
        /// <summary>
        /// Raw shop category tree as supplied to UstawKategorieZeSklepu. BudujDrzewko replaces it
        /// with a copy of the root list sorted by id and builds the displayed tree from it. A null
        /// value makes BudujDrzewko clear the tree.
        /// </summary>
        List<category_tree_filled> kategorieSklep = new List<category_tree_filled>();
        /// <summary>
        /// ERP features. The constructor binds the list box to this empty list, but PobierzDaneERP
        /// and the feature import later show a name-sorted copy, so after loading this field and
        /// the displayed list are separate objects. PrzypiszDoKategorii matches against this field.
        /// </summary>
        public List<CechaSubiekta> cechyErp = new List<CechaSubiekta>();
        /// <summary>
        /// Same arrangement as cechyErp, for ERP groups.
        /// </summary>
        public List<GrupaSubiekta> grupyErp = new List<GrupaSubiekta>();
        /// <summary>
        /// Names of the custom fields, shared as item source by three combo boxes. Wherever an
        /// index is turned into a field number, the item at index i stands for field i + 1.
        /// </summary>
        public List<string> nazwyPW = new List<string>();
        /// <summary>
        /// Values of custom fields 1 to 8, one list per field, each refilled when that field is
        /// chosen in comboBoxPoleWlasne. Only one of them is shown in listBoxPwTw at a time.
        /// </summary>
        public List<PwSubiekta> pw1Erp = new List<PwSubiekta>();
        public List<PwSubiekta> pw2Erp = new List<PwSubiekta>();
        public List<PwSubiekta> pw3Erp = new List<PwSubiekta>();
        public List<PwSubiekta> pw4Erp = new List<PwSubiekta>();
        public List<PwSubiekta> pw5Erp = new List<PwSubiekta>();
        public List<PwSubiekta> pw6Erp = new List<PwSubiekta>();
        public List<PwSubiekta> pw7Erp = new List<PwSubiekta>();
        public List<PwSubiekta> pw8Erp = new List<PwSubiekta>();
        /// <summary>
        /// Root level of the editable tree. It stays null until BudujDrzewko first runs, which is
        /// why most handlers test it. Each node carries its Podkategorie and its Powiazania, and
        /// the Powiazania are what gets saved.
        /// </summary>
        public List<KategoriaDrzewka> kategorieZbudowane;
        /// <summary>
        /// Runs the save off the UI thread. Its three handlers are attached in the constructor.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgWorkerZapisu = new System.ComponentModel.BackgroundWorker();

        public Kategorie()
        {
            InitializeComponent();
            // The list boxes start bound to the empty field lists, so they show nothing until the
            // ERP data are loaded. DisplayMemberPath makes each row show the item's Nazwa.
            listBoxCechTw.ItemsSource = cechyErp;
            listBoxCechTw.DisplayMemberPath = "Nazwa";
            listBoxGrupTw.ItemsSource = grupyErp;
            listBoxGrupTw.DisplayMemberPath = "Nazwa";
            listBoxPwTw.ItemsSource = pw1Erp;
            listBoxPwTw.DisplayMemberPath = "Nazwa";

            #region [WORKER ZAPISU]
            // Progress reporting must be enabled, otherwise the ReportProgress call in
            // bgWorkerZapisu_DoWork would throw InvalidOperationException.
            bgWorkerZapisu.WorkerReportsProgress = true;
            bgWorkerZapisu.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerZapisu_DoWork);
            bgWorkerZapisu.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorkerZapisu_RunWorkerCompleted);
            bgWorkerZapisu.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgWorkerZapisu_ProgressChanged);
            #endregion
        }

        #region Kategorie
        /// <summary>
        /// Rebuilds kategorieZbudowane from kategorieSklep, shows it in shopCategoryTree, then
        /// attaches the links stored in the database. It expects UstawKategorieZeSklepu to have
        /// been called first. Any exception during the build is shown as a message box, and the
        /// loading label is hidden afterwards in both cases.
        /// </summary>
        public void BudujDrzewko()
        {
            labelLadowanie.Visibility = System.Windows.Visibility.Visible;
            try
            {
                // The loading label is stretched over the tree and passed to FunkcjeUI.Refresh
                // before the build starts, so it can be seen while the work runs.
                labelLadowanie.Width = shopCategoryTree.ActualWidth;
                labelLadowanie.Visibility = System.Windows.Visibility.Visible;
                FunkcjeUI.Refresh(labelLadowanie);
                // A fresh list means every earlier KategoriaDrzewka is dropped, together with any
                // links not yet saved. Links come back only from the database, through
                // LadujPowiazaniaZBazyDoDrzewka.
                kategorieZbudowane = new List<KategoriaDrzewka>();
                if (kategorieSklep != null)
                {
                    // Roots are ordered by id, so ids 7, 2, 5 become 2, 5, 7. Subcategories keep
                    // the order in which they arrive.
                    kategorieSklep = kategorieSklep.OrderBy(k => k.id).ToList();
                    foreach (category_tree_filled c in kategorieSklep)
                    {
                        // A root passes its own id where GetSubKatDrzewka passes the parent's id,
                        // and true where children pass false.
                        KategoriaDrzewka katD = new KategoriaDrzewka(c.id, c.name, c.id, true, 1);
                        kategorieZbudowane.Add(katD);

                        for (int i = 0; i < c.subCategories.Count; i++)
                        {
                            KategoriaDrzewka subKat = GetSubKatDrzewka(c.subCategories[i], c.id);
                            katD.Podkategorie.Add(subKat);
                        }
                    }
                    // Setting null before assigning the new list makes the tree regenerate all of
                    // its items from the new nodes.
                    shopCategoryTree.ItemsSource = null;
                    shopCategoryTree.ItemsSource = kategorieZbudowane;
                    // Saved links are attached only after the tree exists, because each one is
                    // placed by looking up its category ID in it.
                    LadujPowiazaniaZBazyDoDrzewka();
                }
                else
                {
                    shopCategoryTree.ItemsSource = null;
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Błąd podczas budowania drzewka kategorii", "Błąd drzewka kategorii", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

            labelLadowanie.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Builds a node for c with parentId as its parent and recurses into every subcategory, so
        /// the built tree has the full depth of the shop tree. For example, A(1) &gt; B(4) &gt;
        /// C(9) gives a node C with parent 4, held under B with parent 1.
        /// </summary>
        private KategoriaDrzewka GetSubKatDrzewka(category_tree_filled c, int parentId)
        {
            KategoriaDrzewka katD = new KategoriaDrzewka(c.id, c.name, parentId, false, 1);
            KategoriaDrzewka subKat = null;

            for (int i = 0; i < c.subCategories.Count; i++)
            {
                subKat = GetSubKatDrzewka(c.subCategories[i], c.id);
                katD.Podkategorie.Add(subKat);
            }

            return katD;
        }
        #endregion

        #region POWiAZANIA
        /// <summary>
        /// Loads ERP features, groups and custom field names into their controls, and each list box
        /// gets a copy sorted by Nazwa. It does nothing while edytowany is true. A failure in any
        /// call is shown as a message box and leaves the later lists unloaded.
        /// </summary>
        public void PobierzDaneERP()
        {
            if (!edytowany)
            {
                try
                {
                    cechyErp = NexoHelper.Towary.PobierzNazwyCech();
                    listBoxCechTw.ItemsSource = null;
                    listBoxCechTw.ItemsSource = cechyErp.OrderBy(c => c.Nazwa).ToList();

                    grupyErp = NexoHelper.Towary.PobierzNazwyGrup();
                    listBoxGrupTw.ItemsSource = null;
                    listBoxGrupTw.ItemsSource = grupyErp.OrderBy(g => g.Nazwa).ToList();

                    LadujPolaWlasneDoComboBox();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Błąd", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Ustawienie kategorii towarów dostępnych na sklepie
        /// </summary>
        public void UstawKategorieZeSklepu(List<ShoperSharp.Entities.category_tree_filled> kategorie)
        {
            // Only stores the reference; nothing is shown until BudujDrzewko runs.
            kategorieSklep = kategorie;
        }

        private void comboBoxPoleWlasne_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex 0 loads field 1. With no selection the index is -1, which gives 0.
            // Zero matches no branch of LadujDanePolWlasnychDoListBox, so the list box keeps what
            // it already showed.
            LadujDanePolWlasnychDoListBox(comboBoxPoleWlasne.SelectedIndex + 1);
        }



        /// <summary>
        /// Ładowanie pól własnych do comboboxa
        /// </summary>
        public void LadujPolaWlasneDoComboBox()
        {
            // One name list feeds three combo boxes. Each is rebound and set to its first entry
            // when there is one, and an empty name list leaves all three without a selection.
            nazwyPW = NexoHelper.Towary.PobierzNazwyPW();
            comboBoxPoleWlasne.ItemsSource = null;
            comboBoxPoleWlasne.ItemsSource = nazwyPW;
            if (comboBoxPoleWlasne.Items.Count > 0) comboBoxPoleWlasne.SelectedIndex = 0;

            comboBoxPwNazwaKat.ItemsSource = null;
            comboBoxPwNazwaKat.ItemsSource = nazwyPW;
            if (comboBoxPwNazwaKat.Items.Count > 0) comboBoxPwNazwaKat.SelectedIndex = 0;

            comboBoxPwIdKat.ItemsSource = null;
            comboBoxPwIdKat.ItemsSource = nazwyPW;
            if (comboBoxPwIdKat.Items.Count > 0) comboBoxPwIdKat.SelectedIndex = 0;
        }



        /// <summary>
        /// Ładowanie danych pola wlasnego do LBOX
        /// </summary>
        /// <param name="nrPolaWlasnego">1-8</param>
        public void LadujDanePolWlasnychDoListBox(int nrPolaWlasnego)
        {
            // Each branch reloads one field's values from the ERP into its own pwNErp list and
            // shows that list. Field 1 is sorted by Nazwa, while fields 2 to 8 keep the order
            // returned. A number outside 1 to 8 changes nothing.
            if (nrPolaWlasnego == 1)
            {
                pw1Erp = NexoHelper.Towary.PobierzWszystkieWartosciDlaPW(nrPolaWlasnego).OrderBy(p => p.Nazwa).ToList();
                listBoxPwTw.ItemsSource = null;
                listBoxPwTw.ItemsSource = pw1Erp;
                listBoxPwTw.DisplayMemberPath = "Nazwa";
            }

            if (nrPolaWlasnego == 2)
            {
                pw2Erp = NexoHelper.Towary.PobierzWszystkieWartosciDlaPW(nrPolaWlasnego);
                listBoxPwTw.ItemsSource = null;
                listBoxPwTw.ItemsSource = pw2Erp;
                listBoxPwTw.DisplayMemberPath = "Nazwa";
            }
            if (nrPolaWlasnego == 3)
            {
                pw3Erp = NexoHelper.Towary.PobierzWszystkieWartosciDlaPW(nrPolaWlasnego);
                listBoxPwTw.ItemsSource = null;
                listBoxPwTw.ItemsSource = pw3Erp;
                listBoxPwTw.DisplayMemberPath = "Nazwa";
            }
            if (nrPolaWlasnego == 4)
            {
                pw4Erp = NexoHelper.Towary.PobierzWszystkieWartosciDlaPW(nrPolaWlasnego);
                listBoxPwTw.ItemsSource = null;
                listBoxPwTw.ItemsSource = pw4Erp;
                listBoxPwTw.DisplayMemberPath = "Nazwa";
            }
            if (nrPolaWlasnego == 5)
            {
                pw5Erp = NexoHelper.Towary.PobierzWszystkieWartosciDlaPW(nrPolaWlasnego);
                listBoxPwTw.ItemsSource = null;
                listBoxPwTw.ItemsSource = pw5Erp;
                listBoxPwTw.DisplayMemberPath = "Nazwa";
            }
            if (nrPolaWlasnego == 6)
            {
                pw6Erp = NexoHelper.Towary.PobierzWszystkieWartosciDlaPW(nrPolaWlasnego);
                listBoxPwTw.ItemsSource = null;
                listBoxPwTw.ItemsSource = pw6Erp;
                listBoxPwTw.DisplayMemberPath = "Nazwa";
            }
            if (nrPolaWlasnego == 7)
            {
                pw7Erp = NexoHelper.Towary.PobierzWszystkieWartosciDlaPW(nrPolaWlasnego);
                listBoxPwTw.ItemsSource = null;
                listBoxPwTw.ItemsSource = pw7Erp;
                listBoxPwTw.DisplayMemberPath = "Nazwa";
            }
            if (nrPolaWlasnego == 8)
            {
                pw8Erp = NexoHelper.Towary.PobierzWszystkieWartosciDlaPW(nrPolaWlasnego);
                listBoxPwTw.ItemsSource = null;
                listBoxPwTw.ItemsSource = pw8Erp;
                listBoxPwTw.DisplayMemberPath = "Nazwa";
            }
        }

        /// <summary>
        /// Aktualizowanie drzewka kategorii na podstawie danych z SQL dot powiązań
        /// </summary>
        private void LadujPowiazaniaZBazyDoDrzewka()
        {
            // Skipped when the tree is null or empty.
            if (this.kategorieZbudowane != null && kategorieZbudowane.Count > 0)
            {
                // Each stored row is attached to the node whose ID equals ID_KatSklep. Rows are
                // skipped without notice when ZnajdzKategorie finds no category for them or when
                // their Rodzaj is not a RodzajWiazaniaNexo name. No duplicate check is made here.
                List<PowiazanieUstawienie> powiazaniaUstawienia = new List<PowiazanieUstawienie>(UstawieniaGlobalne.db.PowiazaniaUstawienia.ToList());
                foreach(PowiazanieUstawienie pu in powiazaniaUstawienia)
                {
                    KategoriaDrzewka kat = ZnajdzKategorie(pu.ID_KatSklep);
                    RodzajWiazaniaNexo rodzaj;
                    if (kat != null && Enum.TryParse<RodzajWiazaniaNexo>(pu.Rodzaj, out rodzaj))
                    {
                        // Links loaded here receive the category ID as a fourth constructor
                        // argument, whereas drag-and-drop links set IdKategoriiDrzewka after
                        // construction.
                        PowiazanieDrzewko powiazanie = new PowiazanieDrzewko(rodzaj, pu.Wartosc_Nazwa, pu.Wartosc_ID, pu.ID_KatSklep);
                        kat.Powiazania.Add(powiazanie);
                    }
                }
                RefreshViews();
            }
        }

        #endregion

        #region DRAG DROP LIST TW AND TREE
        /// <summary>
        /// A double click only refreshes the tree, and only when a tree item is selected; it adds
        /// no link.
        /// </summary>
        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (shopCategoryTree.SelectedItem != null)
            {
                RefreshViews();

            }
        }

        /// <summary>
        /// Called after links are added or removed so the tree redraws them. Items.Refresh
        /// regenerates the item containers, and UpdateLayout runs the layout pass at once.
        /// </summary>
        private void RefreshViews()
        {
            // Trick the treeview to refresh itself
            shopCategoryTree.Items.Refresh();
            shopCategoryTree.UpdateLayout();
        }

        /// <summary>
        /// Copies the expanded state from the TreeViewItem onto the KategoriaDrzewka held in its
        /// Header. This handler only ever sets Expand to true.
        /// </summary>
        private void TreeViewExpandedItemChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            var item = sender as System.Windows.Controls.TreeViewItem;
            if (item != null)
            {
                KategoriaDrzewka kat = item.Header as KategoriaDrzewka;
                if (kat != null)
                {
                    kat.Expand = true;
                }
            }
        }

        /// <summary>
        /// Same pattern for selection: Selected is set to true on the node and never cleared here.
        /// </summary>
        private void TreeViewSelectedItemChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            var item = sender as System.Windows.Controls.TreeViewItem;
            if (item != null)
            {
                KategoriaDrzewka kat = item.Header as KategoriaDrzewka;
                if (kat != null)
                {
                    kat.Selected = true;
                }
            }
        }

        /// <summary>
        /// Mouse position at the last left-button press, relative to the window's root because
        /// GetPosition is given null. listBox_PreviewMouseMove measures the drag distance from it.
        /// </summary>
        System.Windows.Point startPoint;
        private void listBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Starts a drag from any of the three ERP list boxes once the pointer, with the left
        /// button held, has moved past the system minimum drag distance. The item under the pointer
        /// is found through its ListBoxItem container. Its data object, whether a feature, group or
        /// custom-field value, is put under the "myFormat" key, and shopCategoryTree_Drop tells the
        /// three apart by type.
        /// </summary>
        private void listBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                System.Windows.Point mousePos = e.GetPosition(null);
                System.Windows.Vector diff = startPoint - mousePos;

                // Either axis is enough: a purely sideways move past MinimumHorizontalDragDistance
                // starts the drag.
                if (Math.Abs(diff.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance)
                {
                    // Get the dragged ListBoxItem
                    System.Windows.Controls.ListBox listBox = sender as System.Windows.Controls.ListBox;
                    // OriginalSource is usually an element inside the item template, so the visual
                    // tree is walked up to the ListBoxItem.
                    var listBoxItem = FindAncestor<System.Windows.Controls.ListBoxItem>((System.Windows.DependencyObject)e.OriginalSource);
                    if (listBoxItem != null && listBox != null)
                    {
                        if (listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem) is CechaSubiekta)
                        {
                            CechaSubiekta cecha = (CechaSubiekta)listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem);
                            System.Windows.DataObject dragData = new System.Windows.DataObject("myFormat", cecha);
                            // DoDragDrop blocks until the drop completes or is cancelled.
                            System.Windows.DragDrop.DoDragDrop(listBoxItem, dragData, System.Windows.DragDropEffects.Move);
                        }
                        else if (listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem) is GrupaSubiekta)
                        {
                            GrupaSubiekta grupa = (GrupaSubiekta)listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem);
                            System.Windows.DataObject dragData = new System.Windows.DataObject("myFormat", grupa);
                            System.Windows.DragDrop.DoDragDrop(listBoxItem, dragData, System.Windows.DragDropEffects.Move);
                        }
                        else if (listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem) is PwSubiekta)
                        {
                            PwSubiekta pw = (PwSubiekta)listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem);
                            System.Windows.DataObject dragData = new System.Windows.DataObject("myFormat", pw);
                            System.Windows.DragDrop.DoDragDrop(listBoxItem, dragData, System.Windows.DragDropEffects.Move);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns current itself when it is already a T; otherwise returns the nearest visual
        /// parent of type T, or null once the root is passed without a match.
        /// </summary>
        private static T FindAncestor<T>(System.Windows.DependencyObject current) where T : System.Windows.DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = System.Windows.Media.VisualTreeHelper.GetParent(current);
            } while (current != null);

            return null;
        }

        /// <summary>
        /// Turns a dropped ERP item into a PowiazanieDrzewko on the category under the pointer. The
        /// target ID comes from FindDropTarget. A result of -1, or an ID not found, gives no
        /// category, and nothing is added.
        /// </summary>
        private void shopCategoryTree_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent("myFormat"))
            {
                // edytowany is set as soon as data in the right format arrive, before the target
                // is known.
                edytowany = true;
                int idKategorii = FindDropTarget(e);
                KategoriaDrzewka kat = ZnajdzKategorie(idKategorii);
                if (kat != null)
                {
                    PowiazanieDrzewko powiazanie = null;
                    if (e.Data.GetData("myFormat") is CechaSubiekta)
                    {
                        CechaSubiekta cecha = (CechaSubiekta)e.Data.GetData("myFormat");
                        powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.Cecha, cecha.Nazwa, cecha.ID);
                    }
                    else if (e.Data.GetData("myFormat") is GrupaSubiekta)
                    {
                        GrupaSubiekta grupa = (GrupaSubiekta)e.Data.GetData("myFormat");
                        powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.Grupa, grupa.Nazwa, grupa.ID);
                    }
                    else if (e.Data.GetData("myFormat") is PwSubiekta)
                    {
                        PwSubiekta pw = (PwSubiekta)e.Data.GetData("myFormat");
                        // The custom-field link kind comes from the field chosen in
                        // comboBoxPoleWlasne, the same field whose values fill listBoxPwTw: index
                        // 0 gives PW1 and index 7 gives PW8. Any other index leaves powiazanie
                        // null, and the drop adds nothing.
                        switch (comboBoxPoleWlasne.SelectedIndex)
                        {
                            case 0:
                                powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW1, pw.Nazwa, pw.ID);
                                break;
                            case 1:
                                powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW2, pw.Nazwa, pw.ID);
                                break;
                            case 2:
                                powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW3, pw.Nazwa, pw.ID);
                                break;
                            case 3:
                                powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW4, pw.Nazwa, pw.ID);
                                break;
                            case 4:
                                powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW5, pw.Nazwa, pw.ID);
                                break;
                            case 5:
                                powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW6, pw.Nazwa, pw.ID);
                                break;
                            case 6:
                                powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW7, pw.Nazwa, pw.ID);
                                break;
                            case 7:
                                powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW8, pw.Nazwa, pw.ID);
                                break;
                        }
                    }

                    if (powiazanie != null)
                    {
                        powiazanie.IdKategoriiDrzewka = idKategorii;
                        // Duplicates are judged by kind and value name, not by ID. Dropping group
                        // "A" twice on one category shows the message the second time and adds
                        // nothing.
                        if (kat.Powiazania.Any(p => (p.Rodzaj == powiazanie.Rodzaj) && (p.Wartosc == powiazanie.Wartosc)))
                        {
                            System.Windows.MessageBox.Show("Taki już istnieje");
                        }
                        else
                        {
                            kat.Powiazania.Add(powiazanie);
                        }

                        this.edytowany = true;
                        RefreshViews();

                    }

                }
            }
        }

        /// <summary>
        /// Finds the category ID under the drop point by hit-testing the tree and walking at most
        /// five steps through the visual tree. A TextBlock ends the walk: its ToolTip is parsed as
        /// the ID, or -1 is returned when it has none. A Border leads down into its last child, and
        /// any other element leads up to its parent. A ContentPresenter holding a PowiazanieDrzewko
        /// (a drop onto an existing link) gives that link's category ID, while other
        /// ContentPresenters, and walks longer than five steps, give -1.
        /// </summary>
        private int FindDropTarget(System.Windows.DragEventArgs pDragEventArgs)
        {
            System.Windows.DependencyObject dObjHit = System.Windows.Media.VisualTreeHelper.HitTest(this.shopCategoryTree, pDragEventArgs.GetPosition(this.shopCategoryTree)).VisualHit;
            // Counts both the downward Border steps and the upward parent steps, so the walk
            // cannot bounce between a Border and its child forever.
            int maxOffset = 0;
            while (dObjHit != null && maxOffset < 5)
            {
                if (dObjHit is System.Windows.Controls.TextBlock)
                {
                    System.Windows.Controls.TextBlock tb = dObjHit as System.Windows.Controls.TextBlock;
                    if (tb.ToolTip != null)
                    {
                        return int.Parse(tb.ToolTip.ToString());
                    }
                    return -1;
                }
                else if (dObjHit is System.Windows.Controls.Border)
                {
                    int lastChild = System.Windows.Media.VisualTreeHelper.GetChildrenCount(dObjHit);
                    // A Border with three children continues at the child with index 2.
                    dObjHit = System.Windows.Media.VisualTreeHelper.GetChild(dObjHit, lastChild - 1);
                    maxOffset++;
                }
                else if (dObjHit is System.Windows.Controls.ContentPresenter)
                {
                    System.Windows.Controls.ContentPresenter contentPresenter = dObjHit as System.Windows.Controls.ContentPresenter;
                    PowiazanieDrzewko powiazanie = contentPresenter.Content as PowiazanieDrzewko;
                    if (powiazanie != null)
                    {
                        return powiazanie.IdKategoriiDrzewka;
                    }
                    return -1;
                }
                else
                {
                    dObjHit = System.Windows.Media.VisualTreeHelper.GetParent(dObjHit);
                    maxOffset++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Refuses, by setting Effects to None, drops that carry no "myFormat" data and drags whose
        /// source is the tree itself.
        /// </summary>
        private void shopCategoryTree_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            if ((!e.Data.GetDataPresent("myFormat")) || sender == e.Source)
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        /// <summary>
        /// Delete or Backspace in a category's link list removes the selected link. The owning
        /// category is found through the link's IdKategoriiDrzewka, and the first link in its
        /// Powiazania with the same kind and value name is removed.
        /// </summary>
        private void DrzewkoPowiazaniaListBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                System.Windows.Controls.ListBox lbox = sender as System.Windows.Controls.ListBox;
                if (lbox != null)
                {
                    PowiazanieDrzewko wyb = lbox.SelectedItem as PowiazanieDrzewko;
                    if (wyb != null)
                    {
                        KategoriaDrzewka kat = ZnajdzKategorie(wyb.IdKategoriiDrzewka);
                        if (kat != null)
                        {
                            int idx = kat.Powiazania.FindIndex(p => p.Rodzaj == wyb.Rodzaj && p.Wartosc == wyb.Wartosc);
                            if (idx >= 0)
                            {
                                kat.Powiazania.RemoveAt(idx);
                                this.edytowany = true;
                                RefreshViews();
                            }
                        }
                    }
                }
            }
        }

        

        /// <summary>
        /// Searches by ID level by level: roots first, then each deeper level in turn, down to seven
        /// levels below the roots. A category deeper than that is not found and null is returned.
        /// If two categories shared an ID, the shallower one would win.
        /// </summary>
        private KategoriaDrzewka ZnajdzKategorie(int idKategorii)
        {
            KategoriaDrzewka kat = kategorieZbudowane.Where(k => k.ID == idKategorii).FirstOrDefault();
            if (kat == null)
            {
                // Each step gathers all children of the previous level into a new list, so the
                // search makes one pass per level until the ID turns up.
                var lista = kategorieZbudowane.SelectMany(k => k.Podkategorie).ToList();
                if (lista != null)
                {
                    kat = lista.Where(k => k.ID == idKategorii).FirstOrDefault();
                    if (kat == null)
                    {
                        var lista2 = lista.SelectMany(k => k.Podkategorie).ToList();
                        kat = lista2.Where(k => k.ID == idKategorii).FirstOrDefault();
                        if (kat == null)
                        {
                            var lista3 = lista2.SelectMany(k => k.Podkategorie).ToList();
                            kat = lista3.Where(k => k.ID == idKategorii).FirstOrDefault();
                            if (kat == null)
                            {
                                var lista4 = lista3.SelectMany(k => k.Podkategorie).ToList();
                                kat = lista4.Where(k => k.ID == idKategorii).FirstOrDefault();
                                if (kat == null)
                                {
                                    var lista5 = lista4.SelectMany(k => k.Podkategorie).ToList();
                                    kat = lista5.Where(k => k.ID == idKategorii).FirstOrDefault();
                                    if (kat == null)
                                    {
                                        var lista6 = lista5.SelectMany(k => k.Podkategorie).ToList();
                                        kat = lista6.Where(k => k.ID == idKategorii).FirstOrDefault();
                                        if (kat == null)
                                        {
                                            kat = lista6.SelectMany(k => k.Podkategorie).ToList().Where(k => k.ID == idKategorii).FirstOrDefault();
                                        }
                                    }
                                }
                            }
                        }
                    }


                }
            }

            return kat;
        }

        #endregion

        #region PRZYPISZ
        /// <summary>
        /// Automatic assignment. Each category on the root level and the seven levels below gets
        /// the links PrzypiszDoKategorii finds for it by name or ID. With checkBoxPowDoPodkategorii
        /// ticked, the links of first-level subcategories are then copied to all of their
        /// descendants.
        /// </summary>
        private void buttonPrzypisz_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only warns and returns unless UstawieniaGlobalne.NexoDostosowane is set and
            // NexoHelper.CzySferaUruchomiona returns true.
            if (!UstawieniaGlobalne.NexoDostosowane || !NexoHelper.CzySferaUruchomiona())
            {
                System.Windows.MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }
            if (kategorieZbudowane != null)
            {

                foreach (KategoriaDrzewka kat in kategorieZbudowane)
                {
                    PrzypiszDoKategorii(kat);
                    foreach (KategoriaDrzewka kat1 in kat.Podkategorie)
                    {
                        PrzypiszDoKategorii(kat1);
                        foreach (KategoriaDrzewka kat2 in kat1.Podkategorie)
                        {
                            PrzypiszDoKategorii(kat2);
                            foreach (KategoriaDrzewka kat3 in kat2.Podkategorie)
                            {
                                PrzypiszDoKategorii(kat3);
                                foreach (KategoriaDrzewka kat4 in kat3.Podkategorie)
                                {
                                    PrzypiszDoKategorii(kat4);
                                    foreach (KategoriaDrzewka kat5 in kat4.Podkategorie)
                                    {
                                        PrzypiszDoKategorii(kat5);
                                        foreach (KategoriaDrzewka kat6 in kat5.Podkategorie)
                                        {
                                            PrzypiszDoKategorii(kat6);
                                            foreach (KategoriaDrzewka kat7 in kat6.Podkategorie)
                                            {
                                                PrzypiszDoKategorii(kat7);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Copying starts from the first level below the roots, and it includes links just
                // added by the first pass. Root links are not copied, and deeper links travel down
                // only from their first-level ancestor. For root R > S > T with S holding group
                // "A", T receives a copy of "A", while a link held only by R stays on R.
                if (checkBoxPowDoPodkategorii.IsChecked.Value)
                {
                    foreach (KategoriaDrzewka kat in kategorieZbudowane)
                    {
                        foreach (KategoriaDrzewka kat1 in kat.Podkategorie)
                        {
                            // SkopiujPowiazania adds nothing to kat1 itself, because every link it
                            // copies there is already present. The count therefore stays fixed
                            // during this index loop.
                            for (int ri = 0; ri < kat1.Powiazania.Count; ri++)
                            {
                                PowiazanieDrzewko powiazanie = kat1.Powiazania[ri];
                                SkopiujPowiazania(kat1, powiazanie);
                            }
                        }
                    }
                }


                RefreshViews();
            }
        }

        /// <summary>
        /// Adds a copy of powiazanie to kategoria unless a link of the same kind and value name is
        /// already there. It then recurses through every subcategory, to any depth, passing the
        /// copy on. Each copy carries its own category's ID in IdKategoriiDrzewka, so deletion by
        /// key later finds the right node.
        /// </summary>
        private void SkopiujPowiazania(KategoriaDrzewka kategoria, PowiazanieDrzewko powiazanie)
        {
            if (powiazanie != null)
            {
                PowiazanieDrzewko nowePow = new PowiazanieDrzewko(powiazanie.Rodzaj, powiazanie.Wartosc, powiazanie.IdRodzaju);
                nowePow.IdKategoriiDrzewka = kategoria.ID;
                if (!(kategoria.Powiazania.Any(p => (p.Rodzaj == powiazanie.Rodzaj) && (p.Wartosc == nowePow.Wartosc))))
                {
                    kategoria.Powiazania.Add(nowePow);
                }

                for (int ri = 0; ri < kategoria.Podkategorie.Count; ri++)
                {
                    SkopiujPowiazania(kategoria.Podkategorie[ri], nowePow);
                }

            }
        }
        /// <summary>
        /// Adds to kat each group, feature or custom-field value that matches under the ticked
        /// check boxes. A name match compares lower-cased names, so category "Buty" matches group
        /// "BUTY". An ID match compares the category ID as text with the value name, so category 15
        /// matches a group named "15". A link is added only when none of the same kind and value
        /// name exists, and only then is edytowany raised.
        /// </summary>
        private void PrzypiszDoKategorii(KategoriaDrzewka kat)
        {
            if (checkBoxGrupa_IdKat.IsChecked.Value || checkBoxGrupa_NazwaKat.IsChecked.Value)
            {
                // Groups are matched against grupyErp as last loaded, not against a fresh ERP
                // query.
                foreach (GrupaSubiekta gr in grupyErp)
                {
                    if ((checkBoxGrupa_NazwaKat.IsChecked.Value && kat.Nazwa.ToLower() == gr.Nazwa.ToLower()) ||
                        (checkBoxGrupa_IdKat.IsChecked.Value && kat.ID.ToString() == gr.Nazwa))
                    {
                        PowiazanieDrzewko powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.Grupa, gr.Nazwa, gr.ID);
                        powiazanie.IdKategoriiDrzewka = kat.ID;
                        if (!(kat.Powiazania.Any(p => (p.Rodzaj == powiazanie.Rodzaj) && (p.Wartosc == powiazanie.Wartosc))))
                        {
                            kat.Powiazania.Add(powiazanie);
                            this.edytowany = true;
                        }
                    }
                }
            }

            if (checkBoxCecha_IdKat.IsChecked.Value || checkBoxCecha_NazwaKat.IsChecked.Value)
            {
                foreach (CechaSubiekta c in cechyErp)
                {
                    // The ID comparison lower-cases the feature name, which changes nothing for a
                    // name made only of digits.
                    if ((checkBoxCecha_NazwaKat.IsChecked.Value && kat.Nazwa.ToLower() == c.Nazwa.ToLower()) ||
                        (checkBoxCecha_IdKat.IsChecked.Value && kat.ID.ToString() == c.Nazwa.ToLower()))
                    {
                        PowiazanieDrzewko powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.Cecha, c.Nazwa, c.ID);
                        powiazanie.IdKategoriiDrzewka = kat.ID;
                        if (!(kat.Powiazania.Any(p => (p.Rodzaj == powiazanie.Rodzaj && (p.Wartosc == powiazanie.Wartosc)))))
                        {
                            kat.Powiazania.Add(powiazanie);
                            this.edytowany = true;
                        }

                    }
                }
            }


            if (checkBoxPW_Id.IsChecked.Value || checkBoxPW_Nazwa.IsChecked.Value)
            {
                // The field is the one chosen in comboBoxPwNazwaKat, where index 0 means field 1.
                // Its values are requested from the ERP again for every category this method is
                // called for.
                foreach (PwSubiekta c in NexoHelper.Towary.PobierzWszystkieWartosciDlaPW(comboBoxPwNazwaKat.SelectedIndex + 1))
                {
                    if ((checkBoxPW_Id.IsChecked.Value && kat.ID.ToString() == c.Nazwa) ||
                        (checkBoxPW_Nazwa.IsChecked.Value && kat.Nazwa.ToLower() == c.Nazwa.ToLower()))

                    {
                        PowiazanieDrzewko powiazanie = null;
                        // The link kind follows the same field number, so field 3 gives PW3.
                        if (comboBoxPwNazwaKat.SelectedIndex + 1 == 1)
                        {
                            powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW1, c.Nazwa, c.ID);
                        }
                        else if (comboBoxPwNazwaKat.SelectedIndex + 1 == 2)
                        {
                            powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW2, c.Nazwa, c.ID);
                        }
                        else if (comboBoxPwNazwaKat.SelectedIndex + 1 == 3)
                        {
                            powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW3, c.Nazwa, c.ID);
                        }
                        else if (comboBoxPwNazwaKat.SelectedIndex + 1 == 4)
                        {
                            powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW4, c.Nazwa, c.ID);
                        }
                        else if (comboBoxPwNazwaKat.SelectedIndex + 1 == 5)
                        {
                            powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW5, c.Nazwa, c.ID);
                        }
                        else if (comboBoxPwNazwaKat.SelectedIndex + 1 == 6)
                        {
                            powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW6, c.Nazwa, c.ID);
                        }
                        else if (comboBoxPwNazwaKat.SelectedIndex + 1 == 7)
                        {
                            powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW7, c.Nazwa, c.ID);
                        }
                        else if (comboBoxPwNazwaKat.SelectedIndex + 1 == 8)
                        {
                            powiazanie = new PowiazanieDrzewko(RodzajWiazaniaNexo.PW8, c.Nazwa, c.ID);
                        }
                        powiazanie.IdKategoriiDrzewka = kat.ID;
                        if (!(kat.Powiazania.Any(p => (p.Rodzaj == powiazanie.Rodzaj) && (p.Wartosc == powiazanie.Wartosc))))
                        {
                            kat.Powiazania.Add(powiazanie);
                            this.edytowany = true;
                        }

                    }
                }
            }
        }
        #endregion

        #region ZAPISZ
        /// <summary>
        /// After the ERP check, starts saving the tree's links on bgWorkerZapisu, but only when the
        /// eLinker database is installed; otherwise an error message explains what to do.
        /// </summary>
        private void buttonZapisz_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!UstawieniaGlobalne.NexoDostosowane || !NexoHelper.CzySferaUruchomiona())
            {
                System.Windows.MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }


            if (UstawieniaGlobalne.eLinkerZainstalowany)
            {
                // edytowany is cleared when the save starts, before its outcome is known.
                this.edytowany = false;

                // The button stays disabled until bgWorkerZapisu_RunWorkerCompleted enables it
                // again.
                this.buttonZapisz.IsEnabled = false;
                if (bgWorkerZapisu.IsBusy)
                {
                    System.Windows.MessageBox.Show("Trwa zapisywanie");
                    return;
                }
                buttonZapisz.Content = "Trwa zapisywanie...";
                bgWorkerZapisu.RunWorkerAsync();

                // Editing controls are locked while the worker reads the tree, so links cannot
                // change during the save.
                UstawKontrolkiZapisuKategorii(false);

            }
            else
            {
                System.Windows.MessageBox.Show("Baza eLinkera nie jest zainstalowana. Przejdź do sekcji Start i zainstaluj bazę eLinkera (punkt 4.).", "Brak bazy eLinkera", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

            }
        }

        /// <summary>
        /// Builds the rows from the tree, then, inside one database transaction, deletes every
        /// stored link row and inserts the new rows. The table ends up holding the tree's current
        /// links, or, on failure, is rolled back to its previous content. After a successful commit
        /// the rows are passed to BazaHelper.PrzygotujPowiazaniaErpPresta.
        /// </summary>
        private void bgWorkerZapisu_DoWork(object sender, DoWorkEventArgs e)
        {
            // Removing the handler before adding it keeps this control subscribed to
            // BazaHelper.OnPostepPrac at most once, however many saves run.
            BazaHelper.OnPostepPrac -= SQL_OnPostepPrac;
            BazaHelper.OnPostepPrac += SQL_OnPostepPrac;

            //zapisywanie do bazy eLinkera
            List<PowiazanieUstawienie> powiazaniaUstawienia = PrzygotujListe_PowiazaniaUstawienia();
            // Reports the row count as the progress value. bgWorkerZapisu_ProgressChanged shows it
            // in nrLabel but moves the bar only for values from 0 to 100, so 40 rows set the bar
            // to 40 while 250 rows leave it where it was.
            bgWorkerZapisu.ReportProgress(powiazaniaUstawienia.Count);
            Exception bladZapisu = null;
            using (var transaction = UstawieniaGlobalne.db.Database.BeginTransaction())
            {
                try
                {
                    List<PowiazanieUstawienie> pow = new List<PowiazanieUstawienie>(UstawieniaGlobalne.db.PowiazaniaUstawienia.ToList());
                    UstawieniaGlobalne.db.PowiazaniaUstawienia.RemoveRange(pow);
                    // This SaveChanges sends the deletes before the inserts are added, and both
                    // run inside the open transaction.
                    UstawieniaGlobalne.db.SaveChanges();
                    UstawieniaGlobalne.db.PowiazaniaUstawienia.AddRange(powiazaniaUstawienia);
                    UstawieniaGlobalne.db.SaveChanges();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    bladZapisu = ex;
                }
            }

            // UstawieniaGlobalne.RefreshDB is called after success and after failure alike, before
            // any error is rethrown.
            UstawieniaGlobalne.RefreshDB();
            // A failed save stops here, before the ERP side; RunWorkerCompleted reports it.
            if (bladZapisu != null) { throw bladZapisu; }

            BazaHelper.PrzygotujPowiazaniaErpPresta(powiazaniaUstawienia, null); 

        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread, so
        /// controls can be set directly.
        /// </summary>
        private void bgWorkerZapisu_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.nrLabel.Content = e.ProgressPercentage;
            this.labelLadowanie.Content = "Zapisywanie powiązani kategorii";
            if (e.ProgressPercentage >= 0 && e.ProgressPercentage <= 100)
            {
                this.progressBarPowiazania.Value = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Unlocks the controls, restores the button text and sets the bar to 100 in every case. It
        /// then shows either the error thrown by DoWork, found in e.Error, or a success message.
        /// </summary>
        private void bgWorkerZapisu_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.buttonZapisz.IsEnabled = true;
            this.buttonZapisz.Content = "ZAPISZ USTAWIENIA";
            this.labelLadowanie.Content = "";
            UstawKontrolkiZapisuKategorii(true);
            this.progressBarPowiazania.Value = 100;
            if (e.Error != null)
            {
                System.Windows.MessageBox.Show("Błąd zapisu:\n\n" + e.Error.Message, "Błąd", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }
            System.Windows.MessageBox.Show("Zapisano przypisania do kategorii", "Zapisno", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// Enables or disables the tree, the three ERP lists and the buttons that change links or
        /// reload data. buttonZapisz is handled separately by the save handlers.
        /// </summary>
        private void UstawKontrolkiZapisuKategorii(bool odblokowany)
        {
            this.shopCategoryTree.IsEnabled = odblokowany;
            this.listBoxGrupTw.IsEnabled = odblokowany;
            this.listBoxCechTw.IsEnabled = odblokowany;
            this.listBoxPwTw.IsEnabled = odblokowany;
            this.groupBoxPrzyporzadkowywacz.IsEnabled = odblokowany;
            this.buttonOdswiezKat.IsEnabled = odblokowany;
            this.buttonWyczyscPowiazania.IsEnabled = odblokowany;
            this.comboBoxPoleWlasne.IsEnabled = odblokowany;
            this.buttonImportujGrupy.IsEnabled = odblokowany;
            this.buttonImportujCechy.IsEnabled = odblokowany;
        }

        /// <summary>
        /// Turns progress idx out of suma into a percentage using integer division: idx 4 of 10
        /// gives (5*100)/10 = 50, and idx 0 of 3 gives 33. A suma of 0 or less is ignored, which
        /// avoids division by zero, and results above 100 are ignored too. The update is posted to
        /// the dispatcher because the event can be raised while DoWork runs off the UI thread.
        /// </summary>
        private void SQL_OnPostepPrac(int idx, int suma)
        {
            if ((suma > 0) && ((((idx + 1) * 100) / suma) <= 100))
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate ()
                {
                    progressBarPowiazania.Value = ((idx + 1) * 100) / suma;
                }));
            }
        }

        /// <summary>
        /// Flattens the links of the root level and the seven levels below it into database rows.
        /// ID_KatSklep comes from the category holding the link. Rodzaj is stored as the enum name
        /// so LadujPowiazaniaZBazyDoDrzewka can parse it back with Enum.TryParse.
        /// </summary>
        public List<PowiazanieUstawienie> PrzygotujListe_PowiazaniaUstawienia()
        {
            List<PowiazanieUstawienie> powiazaniaKategorii = new List<PowiazanieUstawienie>();
            foreach (KategoriaDrzewka kat in this.kategorieZbudowane)
            {
                foreach (PowiazanieDrzewko powiazanie in kat.Powiazania)
                {
                    PowiazanieUstawienie pk = new PowiazanieUstawienie();
                    // A link held by several categories produces one row per category.
                    pk.ID_KatSklep = kat.ID;
                    pk.Rodzaj = powiazanie.Rodzaj.ToString();
                    pk.Wartosc_ID = powiazanie.IdRodzaju;
                    pk.Wartosc_Nazwa = powiazanie.Wartosc;
                    // OstatniaZmiana takes local time from DateTime.Now, read separately for each
                    // row.
                    pk.OstatniaZmiana = DateTime.Now;
                    powiazaniaKategorii.Add(pk);
                }

                foreach (KategoriaDrzewka kat1 in kat.Podkategorie)
                {
                    foreach (PowiazanieDrzewko powiazanie in kat1.Powiazania)
                    {
                        PowiazanieUstawienie pk = new PowiazanieUstawienie();
                        pk.ID_KatSklep = kat1.ID;
                        pk.Rodzaj = powiazanie.Rodzaj.ToString();
                        pk.Wartosc_ID = powiazanie.IdRodzaju;
                        pk.Wartosc_Nazwa = powiazanie.Wartosc;
                        pk.OstatniaZmiana = DateTime.Now;
                        powiazaniaKategorii.Add(pk);
                    }

                    foreach (KategoriaDrzewka kat2 in kat1.Podkategorie)
                    {
                        foreach (PowiazanieDrzewko powiazanie in kat2.Powiazania)
                        {
                            PowiazanieUstawienie pk = new PowiazanieUstawienie();
                            pk.ID_KatSklep = kat2.ID;
                            pk.Rodzaj = powiazanie.Rodzaj.ToString();
                            pk.Wartosc_ID = powiazanie.IdRodzaju;
                            pk.Wartosc_Nazwa = powiazanie.Wartosc;
                            pk.OstatniaZmiana = DateTime.Now;
                            powiazaniaKategorii.Add(pk);
                        }

                        foreach (KategoriaDrzewka kat3 in kat2.Podkategorie)
                        {
                            foreach (PowiazanieDrzewko powiazanie in kat3.Powiazania)
                            {
                                PowiazanieUstawienie pk = new PowiazanieUstawienie();
                                pk.ID_KatSklep = kat3.ID;
                                pk.Rodzaj = powiazanie.Rodzaj.ToString();
                                pk.Wartosc_ID = powiazanie.IdRodzaju;
                                pk.Wartosc_Nazwa = powiazanie.Wartosc;
                                pk.OstatniaZmiana = DateTime.Now;
                                powiazaniaKategorii.Add(pk);
                            }

                            foreach (KategoriaDrzewka kat4 in kat3.Podkategorie)
                            {
                                foreach (PowiazanieDrzewko powiazanie in kat4.Powiazania)
                                {
                                    PowiazanieUstawienie pk = new PowiazanieUstawienie();
                                    pk.ID_KatSklep = kat4.ID;
                                    pk.Rodzaj = powiazanie.Rodzaj.ToString();
                                    pk.Wartosc_ID = powiazanie.IdRodzaju;
                                    pk.Wartosc_Nazwa = powiazanie.Wartosc;
                                    pk.OstatniaZmiana = DateTime.Now;
                                    powiazaniaKategorii.Add(pk);
                                }

                                foreach (KategoriaDrzewka kat5 in kat4.Podkategorie)
                                {
                                    foreach (PowiazanieDrzewko powiazanie in kat5.Powiazania)
                                    {
                                        PowiazanieUstawienie pk = new PowiazanieUstawienie();
                                        pk.ID_KatSklep = kat5.ID;
                                        pk.Rodzaj = powiazanie.Rodzaj.ToString();
                                        pk.Wartosc_ID = powiazanie.IdRodzaju;
                                        pk.Wartosc_Nazwa = powiazanie.Wartosc;
                                        pk.OstatniaZmiana = DateTime.Now;
                                        powiazaniaKategorii.Add(pk);
                                    }

                                    foreach (KategoriaDrzewka kat6 in kat5.Podkategorie)
                                    {
                                        foreach (PowiazanieDrzewko powiazanie in kat6.Powiazania)
                                        {
                                            PowiazanieUstawienie pk = new PowiazanieUstawienie();
                                            pk.ID_KatSklep = kat6.ID;
                                            pk.Rodzaj = powiazanie.Rodzaj.ToString();
                                            pk.Wartosc_ID = powiazanie.IdRodzaju;
                                            pk.Wartosc_Nazwa = powiazanie.Wartosc;
                                            pk.OstatniaZmiana = DateTime.Now;
                                            powiazaniaKategorii.Add(pk);
                                        }

                                        foreach (KategoriaDrzewka kat7 in kat6.Podkategorie)
                                        {
                                            foreach (PowiazanieDrzewko powiazanie in kat7.Powiazania)
                                            {
                                                PowiazanieUstawienie pk = new PowiazanieUstawienie();
                                                pk.ID_KatSklep = kat7.ID;
                                                pk.Rodzaj = powiazanie.Rodzaj.ToString();
                                                pk.Wartosc_ID = powiazanie.IdRodzaju;
                                                pk.Wartosc_Nazwa = powiazanie.Wartosc;
                                                pk.OstatniaZmiana = DateTime.Now;
                                                powiazaniaKategorii.Add(pk);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return powiazaniaKategorii;
        }
        #endregion

        private void Control_MouseLeave(object sender, MouseEventArgs e)
        {
            // Passes the control the mouse left (null when sender is not a Control) and the help
            // text block to WskazowkiPomoc.PobierzPomoc.
            WskazowkiPomoc.PobierzPomoc(textBlockPomocy, sender as System.Windows.Controls.Control);
        }

        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the suggestion window modally with the license NIP, the shop base URL and the
            // section name "Towary".
            ZglosSugestieWindow okno = new ZglosSugestieWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "Towary");
            okno.ShowDialog();
        }

        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same arguments as the suggestion window, for the error report window.
            ZglosBladWindow okno = new ZglosBladWindow(UstawieniaGlobalne.LicencjaNIP, UstawieniaGlobalne.ShopBaseUrl, "Towary");
            okno.ShowDialog();
        }

        /// <summary>
        /// Fetches the category tree from the shop and rebuilds the view. BudujDrzewko creates new
        /// nodes and reloads links from the database, so links added since the last save are
        /// discarded. A failed fetch leaves the current tree as it was and shows the error.
        /// </summary>
        public void buttonOdswiezKat_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                List<category_tree_filled> categories = UstawieniaGlobalne.ShoperHelper.Products.PobierzDrzewkoKategorii();
                UstawKategorieZeSklepu(categories);
                BudujDrzewko();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Błąd przy odświeżaniu:\n"+ex.Message, "Błąd", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Empties the link lists of the root level and the seven levels below, in memory only. The
        /// stored rows remain until the next save replaces them.
        /// </summary>
        private void buttonWyczyscPowiazania_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!UstawieniaGlobalne.NexoDostosowane || !NexoHelper.CzySferaUruchomiona())
                {
                    System.Windows.MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return;
                }

                if (kategorieZbudowane != null)
                {
                    foreach (KategoriaDrzewka kat in kategorieZbudowane)
                    {
                        kat.Powiazania.Clear();
                        foreach (KategoriaDrzewka kat1 in kat.Podkategorie)
                        {
                            kat1.Powiazania.Clear();
                            foreach (KategoriaDrzewka kat2 in kat1.Podkategorie)
                            {
                                kat2.Powiazania.Clear();
                                foreach (KategoriaDrzewka kat3 in kat2.Podkategorie)
                                {
                                    kat3.Powiazania.Clear();
                                    foreach (KategoriaDrzewka kat4 in kat3.Podkategorie)
                                    {
                                        kat4.Powiazania.Clear();
                                        foreach (KategoriaDrzewka kat5 in kat4.Podkategorie)
                                        {
                                            kat5.Powiazania.Clear();
                                            foreach (KategoriaDrzewka kat6 in kat5.Podkategorie)
                                            {
                                                kat6.Powiazania.Clear();
                                                foreach (KategoriaDrzewka kat7 in kat6.Podkategorie)
                                                {
                                                    kat7.Powiazania.Clear();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    RefreshViews();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Błąd przy czyszczeniu powiązań:\n" + ex.Message, "Błąd", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens KatGenPytanie for groups over the current tree as a modal dialog owned by the main
        /// window. Once it closes, the ERP group list is reloaded, and any failure there is shown
        /// as a message box.
        /// </summary>
        private void buttonImportujGrupy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!UstawieniaGlobalne.NexoDostosowane || !NexoHelper.CzySferaUruchomiona())
            {
                System.Windows.MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            if (kategorieZbudowane != null)
            {
                KatGenPytanie kategorieGenerowanie = new KatGenPytanie(ETypImportowanegoObiektu.Grupa, kategorieZbudowane);
                kategorieGenerowanie.Owner = UstawieniaGlobalne.MainWindowRef;
                kategorieGenerowanie.ShowDialog();

                try
                {
                    grupyErp = NexoHelper.Towary.PobierzNazwyGrup();
                    listBoxGrupTw.ItemsSource = null;
                    listBoxGrupTw.ItemsSource = grupyErp.OrderBy(g => g.Nazwa).ToList();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Błąd", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Same flow for features. Afterwards both the feature list and the custom field names are
        /// reloaded.
        /// </summary>
        private void buttonImportujCechy_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (!UstawieniaGlobalne.NexoDostosowane || !NexoHelper.CzySferaUruchomiona())
            {
                System.Windows.MessageBox.Show("Uwaga!\n\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak sfery", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }
            if (kategorieZbudowane != null)
            {
                KatGenPytanie kategorieGenerowanie = new KatGenPytanie(ETypImportowanegoObiektu.Cecha, kategorieZbudowane);
                kategorieGenerowanie.Owner = UstawieniaGlobalne.MainWindowRef;
                kategorieGenerowanie.ShowDialog();

                try
                {
                    cechyErp = NexoHelper.Towary.PobierzNazwyCech();
                    listBoxCechTw.ItemsSource = null;
                    listBoxCechTw.ItemsSource = cechyErp.OrderBy(c => c.Nazwa).ToList();


                    LadujPolaWlasneDoComboBox();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Błąd", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// On the root level and the seven levels below, removes from each category the links that
        /// also appear on one of its direct children. Parents are processed before their children,
        /// so a link held by R, its child C and grandchild D ends up on D alone: R loses it because
        /// C has it, then C loses it because D has it. This handler checks only
        /// UstawieniaGlobalne.NexoUruchomione.
        /// </summary>
        private void buttonUsunNadrzednej_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!UstawieniaGlobalne.NexoUruchomione)
            {
                System.Windows.MessageBox.Show("Uwaga!\nSfera nexo nie jest uruchomiona, więc moduł można traktować jedynie poglądowo.", "Brak Sfery", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }
            
            if (kategorieZbudowane != null)
            {
                foreach(KategoriaDrzewka kat in kategorieZbudowane)
                {
                    SprawdzDubleKategorii(kat);
                    foreach(KategoriaDrzewka kat1 in kat.Podkategorie)
                    {
                        SprawdzDubleKategorii(kat1);
                        foreach (KategoriaDrzewka kat2 in kat1.Podkategorie)
                        {
                            SprawdzDubleKategorii(kat2);
                            foreach (KategoriaDrzewka kat3 in kat2.Podkategorie)
                            {
                                SprawdzDubleKategorii(kat3);
                                foreach (KategoriaDrzewka kat4 in kat3.Podkategorie)
                                {
                                    SprawdzDubleKategorii(kat4);
                                    foreach (KategoriaDrzewka kat5 in kat4.Podkategorie)
                                    {
                                        SprawdzDubleKategorii(kat5);
                                        foreach (KategoriaDrzewka kat6 in kat5.Podkategorie)
                                        {
                                            SprawdzDubleKategorii(kat6);
                                            foreach (KategoriaDrzewka kat7 in kat6.Podkategorie)
                                            {
                                                SprawdzDubleKategorii(kat7);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                RefreshViews();
            }            
        }

        /// <summary>
        /// For each direct child in turn, removes every link of kategoria whose kind and value name
        /// the child also holds.
        /// </summary>
        private void SprawdzDubleKategorii(KategoriaDrzewka kategoria)
        {
            for (int i=0; i < kategoria.Podkategorie.Count; i++)
            {
                KategoriaDrzewka kategoriaPod = kategoria.Podkategorie[i];
                for (int r=0; r < kategoria.Powiazania.Count; r++)
                {
                    PowiazanieDrzewko pow = kategoria.Powiazania[r];
                    if (kategoriaPod.Powiazania.Any(p => (p.Rodzaj == pow.Rodzaj) && (p.Wartosc == pow.Wartosc)))
                    {
                        kategoria.Powiazania.Remove(pow);
                        this.edytowany = true;
                        // A removal shifts the list, so r is set to -1 and the loop's increment
                        // restarts the scan at index 0. For example, removing the link at index 1
                        // of 3 rescans the remaining two from index 0.
                        r = -1;
                    }
                }
            }
        }
    }
}
