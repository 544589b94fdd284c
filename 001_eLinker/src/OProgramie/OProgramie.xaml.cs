using System.Windows.Controls;

namespace eLinker.OProgramie
{
    /// <summary>
    /// Zakładka "O programie": nazwa i wersja programu.
    /// </summary>
    public partial class OProgramie : UserControl
    {
        public OProgramie()
        {
            InitializeComponent();
            labelWersja.Content = UstawieniaGlobalne.Wersja;
        }
    }
}
