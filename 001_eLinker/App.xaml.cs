using System.Windows;

namespace eLinker
{
    /// <summary>
    /// Start programu: otwiera MainWindow (StartupUri w App.xaml).
    /// </summary>
    public partial class App : Application
    {
    }
}
