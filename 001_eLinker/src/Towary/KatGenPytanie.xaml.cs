/*
 * Shows a dialog that adds the names from a category tree to the nexo system through NexoHelper,
 * either as product groups or as product features, depending on the type passed in. The user picks
 * how deep to go with radio buttons. The import button then flattens the tree into a name list on
 * a BackgroundWorker and adds each name, counting successes and failures. While the worker runs,
 * the same button cancels it, the other controls are locked and the window cannot close. On
 * completion the controls are unlocked and the counts are shown.
 */
using QuabeLia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace eLinker.Towary {
  /// <summary>
  /// Interaction logic for KatGenPytanie.xaml
  /// </summary>
  public partial class KatGenPytanie : Window {

    BackgroundWorker workerImportu = new BackgroundWorker();
    /// <summary>
    /// Holds the chosen option (1, 2 or 3) that decides which tree levels DoWork collects; with any
    /// other value the name list stays empty and nothing is added.
    /// </summary>
    int Wybrano;
    ETypImportowanegoObiektu typObiektu;
    List<KategoriaDrzewka> kategorie;
    int pomyslnie;
    int blednie;
    /// <summary>
    /// Passes the current name from the worker thread to ProgressChanged, which runs on the UI
    /// thread. Because it is static, every instance of the dialog shares it.
    /// </summary>
    static string OpisPrac = "";

    public KatGenPytanie(ETypImportowanegoObiektu typObiektu, List<KategoriaDrzewka> kategorie) {
      InitializeComponent();
      workerImportu.DoWork += workerImportu_DoWork;
      workerImportu.ProgressChanged += workerImportu_ProgressChanged;
      workerImportu.RunWorkerCompleted += workerImportu_RunWorkerCompleted;
      workerImportu.WorkerSupportsCancellation = true;
      workerImportu.WorkerReportsProgress = true;
      this.typObiektu = typObiektu;
      this.kategorie = kategorie;
      // Types other than Grupa and Cecha leave the title unchanged. For those types DoWork still
      // walks the list but adds nothing.
      if (typObiektu == ETypImportowanegoObiektu.Grupa)
        labelTytul.Content += "Grupy towarów do Subiekta nexo";
      else if (typObiektu == ETypImportowanegoObiektu.Cecha)
        labelTytul.Content += "Cechy do Subiekta nexo";
    }

    private void buttonAnuluj_Click(object sender, RoutedEventArgs e) {
      Wybrano = 0;
      Close();
    }
    /// <summary>
    /// The button both starts and stops the import, depending on whether the worker is busy.
    /// </summary>
    private void buttonGeneruj_Click(object sender,RoutedEventArgs e) {
      if(workerImportu.IsBusy) {
        workerImportu.CancelAsync();
      } else {
        // If no radio button is checked, Wybrano keeps its previous value.
        if (radioButtonTylkoGlowne.IsChecked.Value)
          this.Wybrano = 1;
        else if (radioButtonTylkoPodkategorie.IsChecked.Value)
          this.Wybrano = 2;
        else if (radioButtonWszystkie.IsChecked.Value)
          this.Wybrano = 3;
        buttonGeneruj.Content = "ZATRZYMAJ";
        ZmienBlokadeUI(false);
        // The counters are reset before each run because DoWork adds to them and the completion
        // handler reports them.
        pomyslnie = 0;
        blednie = 0;
        workerImportu.RunWorkerAsync();
      }
    }
    private void workerImportu_DoWork(object sender, DoWorkEventArgs e) {
      List<String> kateg = new List<String>();
      // Collects the roots and their direct children, level by level. For example, root A with
      // children B and C gives [A, B, C].
      if(Wybrano == 1) {
        var kat1 = kategorie.Select(k => k.Nazwa);
        var kat2 = kategorie.SelectMany(k2 => k2.Podkategorie).Select(k2 => k2.Nazwa);
        kateg = kat1.Concat(kat2).ToList();
      } else if(Wybrano == 2) {
        var kat1 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie)).Select(k3 => k3.Nazwa);
        var kat2 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie.SelectMany(k4 => k4.Podkategorie))).Select(k4 => k4.Nazwa);
        var kat3 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie.SelectMany(k4 => k4.Podkategorie.SelectMany(k5 => k5.Podkategorie)))).Select(k5 => k5.Nazwa);
        var kat4 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie.SelectMany(k4 => k4.Podkategorie.SelectMany(k5 => k5.Podkategorie.SelectMany(k6 => k6.Podkategorie))))).Select(k6 => k6.Nazwa);
        var kat5 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie.SelectMany(k4 => k4.Podkategorie.SelectMany(k5 => k5.Podkategorie.SelectMany(k6 => k6.Podkategorie.SelectMany(k7 => k7.Podkategorie)))))).Select(k7 => k7.Nazwa);
        var kat6 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie.SelectMany(k4 => k4.Podkategorie.SelectMany(k5 => k5.Podkategorie.SelectMany(k6 => k6.Podkategorie.SelectMany(k7 => k7.Podkategorie.SelectMany(k8 => k8.Podkategorie))))))).Select(k8 => k8.Nazwa);
        kateg = kat1.Concat(kat2).Concat(kat3).Concat(kat4).Concat(kat5).Concat(kat6).ToList();
      } else if (Wybrano == 3) {
        var kat1 = kategorie.Select(k => k.Nazwa);
        var kat2 = kategorie.SelectMany(k2 => k2.Podkategorie).Select(k2 => k2.Nazwa);
        var kat3 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie)).Select(k3 => k3.Nazwa);
        var kat4 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie.SelectMany(k4 => k4.Podkategorie))).Select(k4 => k4.Nazwa);
        var kat5 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie.SelectMany(k4 => k4.Podkategorie.SelectMany(k5 => k5.Podkategorie)))).Select(k5 => k5.Nazwa);
        var kat6 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie.SelectMany(k4 => k4.Podkategorie.SelectMany(k5 => k5.Podkategorie.SelectMany(k6 => k6.Podkategorie))))).Select(k6 => k6.Nazwa);
        var kat7 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie.SelectMany(k4 => k4.Podkategorie.SelectMany(k5 => k5.Podkategorie.SelectMany(k6 => k6.Podkategorie.SelectMany(k7 => k7.Podkategorie)))))).Select(k7 => k7.Nazwa);
        var kat8 = kategorie.SelectMany(k2 => k2.Podkategorie.SelectMany(k3 => k3.Podkategorie.SelectMany(k4 => k4.Podkategorie.SelectMany(k5 => k5.Podkategorie.SelectMany(k6 => k6.Podkategorie.SelectMany(k7 => k7.Podkategorie.SelectMany(k8 => k8.Podkategorie))))))).Select(k8 => k8.Nazwa);
        kateg = kat1.Concat(kat2).Concat(kat3).Concat(kat4).Concat(kat5).Concat(kat6).Concat(kat7).Concat(kat8).ToList();
      }
      // Cancellation is checked only before each name, so an add call that has already started
      // always finishes.
      for (int i = 0; i < kateg.Count; i++) {
        if (workerImportu.CancellationPending==true)
          break;
        try {
          OpisPrac = kateg[i];
          // A progress value of -1 tells ProgressChanged to show the current name instead of
          // moving the bar.
          workerImportu.ReportProgress(-1);
          if(typObiektu==ETypImportowanegoObiektu.Grupa)
            NexoHelper.GrupyTowarow_Dodaj(kateg[i]);
          else if(typObiektu == ETypImportowanegoObiektu.Cecha)
            NexoHelper.CechyTowarow_Dodaj(kateg[i]);
          pomyslnie++;
        } catch (Exception) {
          blednie++;
        }
        // Uses the index before the item is counted, so with four names the bar shows 0, 25, 50
        // and 75. The decimal cast prevents integer division from giving 0.
        workerImportu.ReportProgress((int)(((decimal)i / (decimal)kateg.Count) * 100));
      }
      // Sets the bar to 100 at the end, even when the run was cancelled.
      workerImportu.ReportProgress(100);
    }
    private void workerImportu_ProgressChanged(object sender,ProgressChangedEventArgs e) {
      if (e.ProgressPercentage <= -1)
        labelOpisPrac.Content = "Import: " + OpisPrac;
      else if(e.ProgressPercentage>=0&&e.ProgressPercentage<=100)
        progressBar.Value = e.ProgressPercentage;
    }
    /// <summary>
    /// Runs on the UI thread after a finished or cancelled run and shows the counts from that run.
    /// </summary>
    private void workerImportu_RunWorkerCompleted(object sender,RunWorkerCompletedEventArgs e) {
      ZmienBlokadeUI(true);
      buttonGeneruj.Content = "IMPORTUJ";
      MessageBox.Show("Zakończono import.\n\nPomyślnie: " + pomyslnie + "\nBłędnie: " + blednie, "Zakończono", MessageBoxButton.OK);
    }
    /// <summary>
    /// Leaves buttonGeneruj enabled so it can act as the stop button. Overwrites the status label
    /// both when locking and when unlocking.
    /// </summary>
    private void ZmienBlokadeUI(Boolean czyOdblokowane=true) {
      radioButtonTylkoGlowne.IsEnabled = czyOdblokowane;
      radioButtonTylkoPodkategorie.IsEnabled = czyOdblokowane;
      radioButtonWszystkie.IsEnabled = czyOdblokowane;
      buttonAnuluj.IsEnabled = czyOdblokowane;
      labelOpisPrac.Content = "Zakończono";
    }
    /// <summary>
    /// Blocks closing while the import runs, so the user must stop it or wait for it to finish.
    /// </summary>
    private void Window_Closing(object sender,CancelEventArgs e) {
      if(workerImportu.IsBusy) {
        e.Cancel = true;
      }
    }
  }
}
