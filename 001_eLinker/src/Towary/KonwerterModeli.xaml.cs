/*
 * Runs a confirmed, cancellable background conversion that turns items with attributes into nexo
 * models. A BackgroundWorker asks NexoHelper.Towary for the candidate items, fills in each model's
 * data, then adds its variants one at a time. Results reach the UI thread through ReportProgress:
 * a percentage of -1 carries a log message, and any other value moves the progress bar. The same
 * button starts a run and, while the worker is busy, requests cancellation. The window refuses to
 * close until the worker finishes, and progress events from the helper are routed to the bar and
 * status label through the dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuabeLia;
using QuabeLia.eLinkerSupport;
using System.ComponentModel;
using System.Media;
using static eLinker.FunkcjeUI;
using System.Windows.Threading;

namespace eLinker.Towary
{
    /// <summary>
    /// Interaction logic for KonwerterModeli.xaml
    /// </summary>
    public partial class KonwerterModeliWindow : Window
    {
        /// <summary>
        /// Its handlers are attached once in the constructor, and the same instance is handed to
        /// NexoHelper.Towary at the start of each run.
        /// </summary>
        private BackgroundWorker bgWorkerKonwersjiTw = new BackgroundWorker();
        /// <summary>
        /// Set only when candidates were found: true if no error was counted and the run was not
        /// stopped. When nothing was found or preparation threw, it keeps its previous value.
        /// </summary>
        public bool PrzekonwertowanePomyslnie = false;
        int pomyslnie = 0;
        /// <summary>
        /// Incremented on the worker thread for each failed model or variant, reset before every
        /// start and checked once at the end of the loop.
        /// </summary>
        int blednie = 0;
        /// <summary>
        /// The worker stores the current work description here and ProgressChanged reads it on
        /// the UI thread. Log messages travel with their own report instead.
        /// </summary>
        static string OpisPrac = "";

        public KonwerterModeliWindow(string separator)
        {
            InitializeComponent();

            bgWorkerKonwersjiTw.DoWork += new DoWorkEventHandler(bgWorkerKonwersjiTw_DoWork);
            bgWorkerKonwersjiTw.ProgressChanged += new ProgressChangedEventHandler(bgWorkerKonwersjiTw_ProgressChanged);
            bgWorkerKonwersjiTw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorkerKonwersjiTw_RunWorkerCompleted);
            // Both flags are needed because DoWork calls ReportProgress and the stop button calls
            // CancelAsync; BackgroundWorker throws on either call when its flag is off.
            bgWorkerKonwersjiTw.WorkerSupportsCancellation = true;
            bgWorkerKonwersjiTw.WorkerReportsProgress = true;

            this.labelPodTytul.Content += ("\"" + separator + "\"");
            // Progress events raised inside NexoHelper.Towary update the bar and label through
            // ErpAPI_OnPostepPrac, until the window is closed.
            NexoHelper.Towary.OnPostepPracZOpisem += ErpAPI_OnPostepPrac;
            // Detaching on Closed stops later progress events from the helper from reaching a
            // window that is already closed.
            this.Closed += (s, e) => NexoHelper.Towary.OnPostepPracZOpisem -= ErpAPI_OnPostepPrac;
        }

        private void buttonAnuluj_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonGeneruj_Click(object sender, RoutedEventArgs e)
        {
            // While a run is active, this button (relabelled ZATRZYMAJ) only requests
            // cancellation. The worker checks the flag before each model and each variant, so the
            // call in progress still finishes.
            if (bgWorkerKonwersjiTw.IsBusy)
            {
                bgWorkerKonwersjiTw.CancelAsync();
            }
            else
            {
                if (MessageBox.Show("UWAGA!\nTa funkcja automatycznie utworzy Modele w nexo. Sposób pracy z Modelami w nexo znacznie usprawnia pracę w samym Subiekcie nexo jak i obsługę kombinacji (eksport/import/aktualizacje) w sklepie. Jednakże przed operacją ZALECAMY WYKONANIE KOPII BAZY DANYCH NEXO, ponieważ jest to proces nieodwracalny i zmienia nieco sposób pracy z asortymentem na Subiekcie.\n\nCzy na pewno utworzyć Modele w nexo dla towarów z atrybutami?", "Czy na pewno utworzyć Modele?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                { 
                    buttonGeneruj.Content = "ZATRZYMAJ";
                    // Only the Cancel button is disabled, and this button stays enabled so it can
                    // stop the run.
                    ZmienBlokadeUI(false);
                    this.pomyslnie = 0;
                    this.blednie = 0;
                    this.listBoxLogi.Items.Clear();
                    bgWorkerKonwersjiTw.RunWorkerAsync();
                }                  
            }
        }



        private void bgWorkerKonwersjiTw_DoWork(object sender, DoWorkEventArgs e)
        {
            WiadomoscLoga wiadomoscLog = null;
            try
            {
                var towaryNaModele = NexoHelper.Towary.PrzygotujAsorNaModele();
                // Handed to the helper after the candidate list is prepared and before any model
                // is processed.
                NexoHelper.Towary.Worker = bgWorkerKonwersjiTw;

                if (towaryNaModele.Count > 0)
                {
                    for (int i = 0; i < towaryNaModele.Count; i++)
                    {
                        if(bgWorkerKonwersjiTw.CancellationPending) break;
                       
                        try
                        {
                            NexoHelper.Towary.UzupelnijDaneModelu(towaryNaModele[i]);
                            wiadomoscLog = new WiadomoscLoga($"Dodano model {towaryNaModele[i].Symbol} {towaryNaModele[i].Nazwa}", ERodzajInfo.OK_INFO);
                            bgWorkerKonwersjiTw.ReportProgress(-1, wiadomoscLog);
                            // ProgressChanged reads this only while handling a log report (-1), so
                            // the label changes at the next log message rather than at once.
                            OpisPrac = "Dodawanie wariatnów do " + towaryNaModele[i].Nazwa;
                            for (int k = 0; k < towaryNaModele[i].Warianty.Count; k++)
                            {
                                if (bgWorkerKonwersjiTw.CancellationPending) break;
                                try
                                {
                                    if (NexoHelper.Towary.DodajWariant(towaryNaModele[i].Symbol, towaryNaModele[i].Warianty[k]))
                                    {
                                        wiadomoscLog = new WiadomoscLoga($"Dodano wariant {towaryNaModele[i].Warianty[k].Symbol}", ERodzajInfo.OK_INFO);
                                    }
                                    else
                                    {
                                        wiadomoscLog = new WiadomoscLoga($"Błąd dodawania wariantu {towaryNaModele[i].Warianty[k].Symbol}: {NexoHelper.Towary.erroryOperacji}", ERodzajInfo.Blad);
                                        blednie++;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    wiadomoscLog = new WiadomoscLoga($"Błąd dodawania wariantu {towaryNaModele[i].Warianty[k].Symbol}: {ex.Message}", ERodzajInfo.Blad);
                                    blednie++;
                                }
                                bgWorkerKonwersjiTw.ReportProgress(-1, wiadomoscLog);
                                // The reset comes after the message that may include
                                // erroryOperacji has been built and reported.
                                NexoHelper.Towary.ResetujWarningiErrory();
                                // Shows progress within the current model's variants. For example,
                                // the 3rd of 4 variants gives Decimal.Divide(3, 4) * 100 = 75. The
                                // model-level report after the loop then sets the bar to the share
                                // of models done, so the bar restarts for each model.
                                bgWorkerKonwersjiTw.ReportProgress( (int)(Decimal.Divide(k + 1, towaryNaModele[i].Warianty.Count) * 100));
                            }
                        }
                        catch (Exception ex)
                        {
                            wiadomoscLog = new WiadomoscLoga($"{towaryNaModele[i].Symbol} {towaryNaModele[i].Nazwa}: {ex.Message}", ERodzajInfo.Blad);
                            blednie++;
                            bgWorkerKonwersjiTw.ReportProgress(-1, wiadomoscLog);
                        }

                        // For example, after model 2 of 5 the bar shows 2/5 * 100 = 40. This
                        // report is sent even when the variant loop was stopped, before the check
                        // at the next model breaks out.
                        bgWorkerKonwersjiTw.ReportProgress((int)(Decimal.Divide(i + 1, towaryNaModele.Count) * 100));
                    }
                    // Pomyślnie: bez błędu i bez zatrzymania
                    PrzekonwertowanePomyslnie = blednie == 0 && !bgWorkerKonwersjiTw.CancellationPending;
                }
                else
                {
                    wiadomoscLog = new WiadomoscLoga("Nie znaleziono asortymentów do konwersji", ERodzajInfo.Info);
                    bgWorkerKonwersjiTw.ReportProgress(-1, wiadomoscLog);
                }

            }
            catch (Exception ex)
            {
                wiadomoscLog = new WiadomoscLoga($"Błąd: {ex.Message}", ERodzajInfo.Blad);
                bgWorkerKonwersjiTw.ReportProgress(-1, wiadomoscLog);
            }
        }

        private void bgWorkerKonwersjiTw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Values from 0 to 100 move the bar, and values above 100 are ignored. -1 marks a log
            // report whose UserState carries the message.
            if (e.ProgressPercentage > -1)
            {
                if (e.ProgressPercentage <= 100)
                {
                    this.progressBar.Value = e.ProgressPercentage; 
                }
            }
            else
            {
                WiadomoscLoga wiadomosc = e.UserState as WiadomoscLoga;
                if (wiadomosc != null)
                {
                    FunkcjeUI.DodajLogListBox(this.listBoxLogi, wiadomosc);
                }
                this.labelOpisPrac.Content = OpisPrac;
            }

        }

        private void bgWorkerKonwersjiTw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs whether the work ended normally, was stopped or was ended by a caught error, so
            // the Cancel button and caption are always restored.
            ZmienBlokadeUI();
            buttonGeneruj.Content = "GENERUJ MODELE";
        }

        /// <summary>
        /// Only the Cancel button's state changes. The status label is set to Zakończono on both
        /// locking and unlocking, and reports during a run overwrite it.
        /// </summary>
        private void ZmienBlokadeUI(bool czyOdblokowane = true)
        {
            this.buttonAnuluj.IsEnabled = czyOdblokowane;
            this.labelOpisPrac.Content = "Zakończono";
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Blocks every close attempt, including the title-bar button, while the worker runs;
            // the user must stop the run and wait for it to complete.
            if (bgWorkerKonwersjiTw.IsBusy)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// May be called from any thread, because each update is posted to the application
        /// dispatcher at Render priority without waiting. Integer math applies: idx 1 of suma 3
        /// gives 33 and the label "opis: 1/3". A result over 100 leaves the bar unchanged. With
        /// suma 0 or below, only the description is shown and no division happens.
        /// </summary>
        public void ErpAPI_OnPostepPrac(int idx, int suma, string opisPrac = "")
        {
            if (suma > 0)
            {
                var procent = idx * 100 / suma;
                if (procent <= 100) Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => this.progressBar.Value = (procent > 100 ? 100 : procent)));
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => this.labelOpisPrac.Content = opisPrac + ": " + idx + "/" + suma));
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => this.labelOpisPrac.Content = opisPrac));
            }
        }

        private void buttonKopiujLogi_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Assumes every log item is a ListBoxItem. Any exception, from the cast or from
                // the clipboard, is swallowed and nothing is copied.
                var tekstyLogow = this.listBoxLogi.Items.Cast<ListBoxItem>().Select(i => i.Content.ToString()).ToArray();
                Clipboard.SetText(String.Join(Environment.NewLine, tekstyLogow));
            }
            catch (Exception) { }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
    }
}
