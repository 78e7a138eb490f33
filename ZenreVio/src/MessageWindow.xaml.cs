/*
 * Yes/no dialog whose answer is returned through DialogResult. The Yes button and Enter set it to
 * true; the No button and Escape set it to false. The message constructor fills in the text and
 * makes the main window its owner.
 */
using HelperLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenreVio
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
        }
        public MessageWindow(string message)
        : this()
        {
            txtMessage.Text = message;
            this.Owner = MainWindow.GetInstance;
        }

        /// <summary>
        /// Keys that an earlier handler already marked as handled are left alone. Only Escape and
        /// Enter are consumed; other keys stay unhandled for the rest of the routing.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);
                if (e.Handled)
                    return;
                if (e.Key == Key.Escape)
                    btnNo_Click(this, new RoutedEventArgs());
                else if (e.Key == Key.Return)
                btnYes_Click(this, new RoutedEventArgs());
                else
                    return;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog; WPF throws if the window
        /// was shown another way, and the catch reports that in a message box.
        /// </summary>
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }
    }
}
