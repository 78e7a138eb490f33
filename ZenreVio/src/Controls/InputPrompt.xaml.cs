/*
 * Text prompt window whose caption and field label come from the caller; the typed text is read or
 * preset through ResponseText, and OK or Cancel is reported through DialogResult.
 */
namespace ZenreVio.Controls
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for InputPrompt.xaml
    /// </summary>
    public partial class InputPrompt : Window
    {
        public InputPrompt(
                string title, 
                string fieldName)
        {
            this.InitializeComponent();

            // Owning the prompt to the main window keeps it above that window and closes it along
            // with it.
            this.Owner = Application.Current.MainWindow;
            this.Title = title;
            this.InputLabel.Text = fieldName;
            this.inputTextBox.Focus();
            this.MaxWidth = 500;
            this.MaxHeight = 200;
        }

        public string ResponseText
        {
            get
            {
                return this.inputTextBox.Text;
            }

            set
            {
                this.inputTextBox.Text = value;
            }
        }

        private void btnOk_Click(
                object sender, 
                RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, which then returns this
            // value.
            this.DialogResult = true;
        }

        private void btnCancel_Click(
                object sender,
                RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
