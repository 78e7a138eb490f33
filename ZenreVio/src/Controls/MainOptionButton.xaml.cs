/*
 * A button control whose XAML binds to its own properties, sizes its two text blocks once when
 * loaded, and passes clicks to a handler the caller supplies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for MainOptionButton.xaml
    /// </summary>
    public partial class MainOptionButton : UserControl
    {
        public MainOptionButton()
        {
            InitializeComponent();
            // Makes the XAML bindings resolve against this control's own properties.
            DataContext = this;
            Loaded += MainOptionButton_Loaded;
        }

        private void MainOptionButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Set once on Loaded, so the text widths do not follow later resizing of the control.
            txtDescription.Width = ActualWidth;
            txtTitle.Width = ActualWidth;
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public string IconSource { get; set; }
        public Views View { get; set; }
        public Brush ButtonBackground { get; set; }
        public RoutedEventHandler OnClick { get; set; }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Passes this control as the sender rather than the inner button; with no handler set,
            // a click does nothing.
            OnClick?.Invoke(this, e);
        }
    }
}
