/*
 * Lets the user pick the default roll call profile's font colour from a grid of coloured panels
 * that is drawn in code once the control loads. DrawRectangles adds 234 panels to MainGrid and
 * hooks each one to panel_MouseUp. That handler writes the clicked colour to the shared profile
 * values and steps the breadcrumb back. The isloaded flag gates that handler. When navigation
 * leaves the roll call details views, BeforeShowingNewUserControl offers to save unsaved profile
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for ColorPickerUC.xaml
    /// </summary>
    public partial class ColorPickerUC : BaseControl
    {
        /// <summary>
        /// False until the deferred callback in the Loaded handler runs or one mouse-up has been
        /// swallowed. Colours are applied only while it is true.
        /// </summary>
        bool isloaded;
        WrapPanel wrapPanel;
        public ColorPickerUC()
        {
            InitializeComponent();
        }

        public ColorPickerUC(ControlsEventArgs.ControlEventArgs e) : this()
        {
            this.ControlEventArgs = e;
        }

        public override void BeforeShowingNewUserControl(ControlsEventArgs.BeforeShowingNewControlEventArgs e)
        {
            try
            {
                // Calls from another thread are re-run synchronously on the UI thread, since the
                // body may show a modal dialog.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(() => { BeforeShowingNewUserControl(e); });
                    return;
                }

                base.BeforeShowingNewUserControl(e);

                // If there was no error to start with and the new control should be RollCall Details view, but the new view itself isn't
                // RollCall Details
                if (!e.Cancel && ControlEventArgs.HasParentViewOrMe(Views.RollCallConfigDetails) &&
                    !e.NewControlEventArgs.HasParentViewOrMe(Views.RollCallConfigDetails))
                    if (EBOfflineData.DefaultRollCallProfileValues.HasChange && new MessageWindow("Do you want to save roll call profile changes before you exit?").ShowDialog().GetValueOrDefault())
                        if (!Functions.SaveDefaultRollCallProfile(this.ControlEventArgs))
                            e.Cancel = true;
            }
            catch (Exception ex)
            {
                // An exception is shown to the user and leaves e.Cancel as it stood.
                AdvMessageBox.Show(ex);
            }
        }

        private void ColorPickerUC_Loaded(object sender, RoutedEventArgs e)
        {
            DrawRectangles();
            // BeginInvoke queues the flag change behind pending dispatcher work, so a mouse-up
            // already queued when the grid appears is swallowed.
            Dispatcher.BeginInvoke(new Action(() => { isloaded = true; }));
        }

        private void DrawRectangles()
        {
            #region Enhanced Code Snippet including Grayscale
            // Fixed margins are taken off before the space is divided into 18 columns and 13 rows.
            // Each panel is one unit larger than its cell.
            double drawWidth = MainGrid.ActualWidth - 18.6;
            double drawHeight = MainGrid.ActualHeight - 14;
            double cellWidth = drawWidth / 18.0;
            double cellHeight = drawHeight / 13.0;
            int Red = 0;
            int Green = 0;
            int Blue = 0;
            for (int column = 0; column <= 17; column++)
            {
                for (int row = 0; row <= 12; row++)
                {
                    // The first 12 rows form a 6 step web-safe colour cube in 51 unit steps; the
                    // lower six rows add 153 to blue, giving 153, 204 and 255.
                    Red = 51 * (column % 6);
                    Blue = (column / 6) * 51;
                    // Example: column 8, row 7 gives Red 51 * 2 = 102, Blue 51 + 153 = 204 and
                    // Green 51 * 1 = 51.
                    if (row >= 6)
                    {
                        Blue = Blue + 153;
                    }
                    if (Blue > 255)
                    {
                        Blue = 255;
                    }
                    Green = 51 * (row % 6);
                    // The last row replaces the cube with a grey ramp of 15 per column, from 0 at
                    // column 0 to 255 at column 17.
                    if (row == 12)
                    {
                        Red = 15 * column;
                        Blue = 15 * column;
                        Green = 15 * column;
                    }
                    Brush cellBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (byte)Red, (byte)Green, (byte)Blue));
                    wrapPanel = new WrapPanel()
                    {
                        Width = cellWidth + 1,
                        Height = cellHeight + 1,
                        Background = cellBrush
                    };
                    wrapPanel.MouseLeftButtonUp += panel_MouseUp;
                    MainGrid.Children.Add(wrapPanel);
                }
            }

            #endregion
        }

        private void panel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isloaded)
            {
                var colorData = (WrapPanel)sender;
                EBOfflineData.DefaultRollCallProfileValues.FontColor = colorData.Background.GetColor();

                MainWindow.BackBreadCrumb(1);
            }
            else
            {
                // A click that arrives before the flag is set only sets it, so that click picks
                // nothing and the next one does.
                isloaded = true;
            }

        }
    }
}
