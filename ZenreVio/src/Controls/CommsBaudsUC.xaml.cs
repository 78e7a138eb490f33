/*
 * Lets the user pick a baud rate for one of two serial ports. The port comes from the
 * CommControlEventArgs given to the constructor, each button's name carries its rate, and a click
 * stores that rate in DAEIOBoard.DASettings, refreshes the comms view and goes back one
 * breadcrumb.
 */
using ZenreVio.ControlsEventArgs;
using GlobalLibrary;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenreVio.Controls
{
    public partial class CommsBaudsUC : BaseControl
    {
        /// <summary>
        /// Selects the slot to write: 1 writes Com1Baud and any other value writes Com2Baud. It
        /// stays 1 when the arguments are not CommControlEventArgs.
        /// </summary>
        private int portOption = 1;
        public CommsBaudsUC()
        {
            InitializeComponent();
        }

        public CommsBaudsUC(ControlEventArgs e) : this()
        {
            this.ControlEventArgs = e;
            if (e is CommControlEventArgs ce)
            {
                portOption = ce.PortOption;
            }
            // Text scales with the control height; for example, a height of 700 gives a font size
            // of 50.
            double fontSize = MainWindow.UserControlHeight / 14;
            this.btn0.FontSize = fontSize;
            this.btn9600.FontSize = fontSize;
            this.btn19200.FontSize = fontSize;
            this.btn38400.FontSize = fontSize;
            this.btn57600.FontSize = fontSize;
            this.btn115200.FontSize = fontSize;
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int baudRate;
                // Stays 0 when the button name does not parse or the parsed value is not positive.
                int runTimeBaudRate = 0;
                // The rate is read from the button name by removing "btn". For example, "btn19200"
                // gives 19200, and "btn0" gives 0, which the settings screen shows as "Auto".
                string name = ((Button)sender).Name.Replace("btn", "");
                if (int.TryParse(name, out baudRate))
                {
                    if (baudRate > 0)
                    {
                        runTimeBaudRate = baudRate;
                    }
                }

                if (portOption == 1)
                {
                    DAEIOBoard.DASettings.Com1Baud = runTimeBaudRate;
                }
                else
                {
                    DAEIOBoard.DASettings.Com2Baud = runTimeBaudRate;
                }
                // RefreshComms runs after the setting is written so that it sees the new value;
                // BackBreadCrumb(1) then leaves this screen.
                MainWindow.GetInstance.RefreshComms();
                MainWindow.BackBreadCrumb(1);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the boundary feedback as handled keeps the window from being pushed when a
            // touch scroll reaches the end.
            e.Handled = true;
        }

        private void ScrollViewer_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            Control_ManipulationDelta(sender, e);
        }

        private void BaseControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
