/*
 * Lets the user choose which device type one of the two serial ports serves. The constructor takes
 * the port number from CommControlEventArgs. A click maps the button's name to a ComOptions value,
 * writes it to Com1Option or Com2Option, refreshes the comms view and steps back one breadcrumb.
 * Choosing None also blanks that port's Port and HID settings, so the port list no longer treats
 * the port as taken.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio.Controls
{
    public partial class CommsOptionsUC : BaseControl
    {
        /// <summary>
        /// 1 selects the Com1 settings and every other value selects Com2. It stays 1 when the
        /// arguments are not CommControlEventArgs.
        /// </summary>
        private int portOption = 1;
        public CommsOptionsUC()
        {
            InitializeComponent();
        }

        public CommsOptionsUC(ControlEventArgs e) : this()
        {
            this.ControlEventArgs = e;
            if (e is CommControlEventArgs ce)
            {
                portOption = ce.PortOption;
            }
            // Font size is 7% of the control height; for example, 0.07 × 600 = 42.
            double fontSize = 0.07 * MainWindow.UserControlHeight;
            this.btnNone.FontSize = fontSize;
            this.btnMagReader.FontSize = fontSize;
            this.btnBIOScript.FontSize = fontSize;
            this.btnPCPRox.FontSize = fontSize;
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts as None, so a button name not matched below stores None without blanking
                // the port strings.
                GlobalLibrary.ComOptions comOptions = GlobalLibrary.ComOptions.None;
                switch (((Button)sender).Name)
                {
                    case "btnNone":
                        {
                            comOptions = GlobalLibrary.ComOptions.None;
                            // Only None blanks the port name and HID. The other options keep
                            // whatever port was chosen before, so switching device type does not
                            // lose the port.
                            if (portOption == 1)
                            {
                                DAEIOBoard.DASettings.Com1Port = "";
                                DAEIOBoard.DASettings.Com1HID = "";
                            }
                            else
                            {
                                DAEIOBoard.DASettings.Com2Port = "";
                                DAEIOBoard.DASettings.Com2HID = "";
                            }
                            break;
                        }
                    case "btnMagReader":
                        {
                            comOptions = GlobalLibrary.ComOptions.MagReader;
                            break;
                        }
                    case "btnBIOScript":
                        {
                            comOptions = GlobalLibrary.ComOptions.BIOScript;
                            break;
                        }
                    case "btnPCPRox":
                        {
                            comOptions = GlobalLibrary.ComOptions.PCProx;
                            break;
                        }
                }
                // The option is written for the slot chosen in the constructor, after the switch
                // has settled its value.
                if (portOption == 1)
                {
                    DAEIOBoard.DASettings.Com1Option = comOptions;
                }
                else
                {
                    DAEIOBoard.DASettings.Com2Option = comOptions;
                }
                // The refresh runs after the option is stored so that it reads the new value, and
                // only then does navigation go back.
                MainWindow.GetInstance.RefreshComms();
                MainWindow.BackBreadCrumb(1);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void BaseControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
