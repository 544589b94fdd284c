/*
 * A WPF yes/no question control that shows a bindable question text and exposes the chosen answer,
 * the control's name and the typed remarks as read-only properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace eLinker.Ankiety
{
    /// <summary>
    /// Interaction logic for AnkietaTakNie.xaml
    /// </summary>
    public partial class AnkietaTakNie : UserControl
    {
        /// <summary>
        /// Until a caller sets Pytanie, the control shows this default text.
        /// </summary>
        public static readonly DependencyProperty PytanieProperty = DependencyProperty.Register("Pytanie", typeof(string), typeof(AnkietaTakNie), new FrameworkPropertyMetadata
            ("Treść pytania"));
        public AnkietaTakNie()
        {
            InitializeComponent();

            // Setting the layout root's DataContext to the control itself lets the XAML bind to
            // Pytanie without the consumer's DataContext getting in the way.
            AnkietaTakNieLayoutRoot.DataContext = this;
        }

        /// <summary>
        /// The Nie button is checked first and wins, so this returns false, true, or null when
        /// neither radio button is checked.
        /// </summary>
        public bool? Odpowiedz {
            get {
                if(Odpowiedz_Nie.IsChecked != null && Odpowiedz_Nie.IsChecked.Value == true) { return false; }
                if (Odpowiedz_Tak.IsChecked != null && Odpowiedz_Tak.IsChecked.Value == true) { return true; }
                return null;
            }
        }
        public string Pytanie
        {
            get { return (string)GetValue(PytanieProperty); }
            set { SetValue(PytanieProperty, value); }
        }
        public string NazwaGrupy
        {
            get
            {
                return this.Name;
            }
        }
        public string Uwagi {
            get {
                return textBoxUwagi.Text;
            }
        }
    }
}
