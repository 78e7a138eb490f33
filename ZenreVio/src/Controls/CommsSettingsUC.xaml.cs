/*
 * Shows the current Com1 and Com2 serial settings and opens the port, baud and option pickers.
 * Btn_Click builds a CommControlEventArgs that carries the chosen view, this control's
 * ControlEventArgs and a PortOption of 1 or 2, then passes it to LoadForm.LoadContainAreaUC; the
 * pickers write DAEIOBoard.DASettings themselves. LoadData runs on Loaded and is public so other
 * code can call it. It copies the settings into the buttons and switches, and SwitchButton_Click
 * writes the two switches straight back.
 */
using ZenreVio.ControlsEventArgs;
using GlobalLibrary;
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace ZenreVio.Controls
{
    public partial class CommsSettingsUC : BaseControl
    {
        public CommsSettingsUC()
        {
            // These captions match what LoadData shows for a baud of 0 and an option of None.
            // LoadData replaces them once Loaded runs.
            InitializeComponent();
            btnCom1Baud.Content = "Auto";
            btnCom1Option.Content = "None";
            btnCom2Baud.Content = "Auto";
            btnCom2Option.Content = "None";
        }

        public CommsSettingsUC(ControlEventArgs e) : this()
        {
            // Stored so that Btn_Click can pass it as the second argument of each
            // CommControlEventArgs it builds.
            this.ControlEventArgs = e;
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (((Button)sender).Name)
                {
                    case "btnCom1Port":
                        {
                            // PortOption tells the picker which slot to write; each picker reads
                            // it in its constructor and defaults to 1 without it.
                            LoadForm.LoadContainAreaUC(new CommControlEventArgs(Views.CommSettingsPort, this.ControlEventArgs) { PortOption = 1 });
                            break;
                        }
                    case "btnCom1Baud":
                        {
                            LoadForm.LoadContainAreaUC(new CommControlEventArgs(Views.CommSettingsBaud, this.ControlEventArgs) { PortOption = 1 });
                            break;
                        }
                    case "btnCom1Option":
                        {
                            LoadForm.LoadContainAreaUC(new CommControlEventArgs(Views.CommSettingsOption, this.ControlEventArgs) { PortOption = 1 });
                            break;
                        }
                    // The Com2 cases repeat the Com1 ones with PortOption 2; the pickers treat any
                    // value other than 1 as Com2 when saving.
                    case "btnCom2Port":
                        {
                            LoadForm.LoadContainAreaUC(new CommControlEventArgs(Views.CommSettingsPort, this.ControlEventArgs) { PortOption = 2 });
                            break;
                        }
                    case "btnCom2Baud":
                        {
                            LoadForm.LoadContainAreaUC(new CommControlEventArgs(Views.CommSettingsBaud, this.ControlEventArgs) { PortOption = 2 });
                            break;
                        }
                    case "btnCom2Option":
                        {
                            LoadForm.LoadContainAreaUC(new CommControlEventArgs(Views.CommSettingsOption, this.ControlEventArgs) { PortOption = 2 });
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast assumes every handler source is a SwitchButton; any other sender throws
                // and is reported by the catch.
                SwitchButton btn = (SwitchButton)sender;
                switch (btn.Name)
                {
                    case "btnRemoveLeadingDigits":
                        {
                            // Only this switch triggers RefreshComms; the tablet card reader
                            // switch just stores its value.
                            DAEIOBoard.DASettings.RemoveLeadingDigits = btn.Value;
                            MainWindow.GetInstance.RefreshComms();
                            break;
                        }
                    case "btnEnableHPTabletCardReader":
                        {
                            DAEIOBoard.DASettings.EnableHPTabletCardReader = btn.Value;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void CommsSettingsUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each load re-reads the settings, so values changed in a picker show once this
                // control loads again.
                LoadData();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        public void LoadData()
        {
            try
            {
                this.btnRemoveLeadingDigits.Value = DAEIOBoard.DASettings.RemoveLeadingDigits;
                this.btnEnableHPTabletCardReader.Value = DAEIOBoard.DASettings.EnableHPTabletCardReader;
                ComOptions com1Option = DAEIOBoard.DASettings.Com1Option;
                this.btnCom1Option.Content = GetComOptionName(com1Option);
                btnCom1Port.Content = DAEIOBoard.DASettings.Com1Port;
                // A baud of 0 is shown as "Auto"; any other value shows its number, for example
                // 9600 shows "9600".
                btnCom1Baud.Content = (DAEIOBoard.DASettings.Com1Baud == 0 ? "Auto" : DAEIOBoard.DASettings.Com1Baud.ToString());
                ComOptions com2Option = DAEIOBoard.DASettings.Com2Option;
                this.btnCom2Option.Content = GetComOptionName(com2Option);
                btnCom2Port.Content = DAEIOBoard.DASettings.Com2Port;
                btnCom2Baud.Content = (DAEIOBoard.DASettings.Com2Baud == 0 ? "Auto" : DAEIOBoard.DASettings.Com2Baud.ToString());

                // The port and baud controls are usable only when an option other than None is
                // set. The option button stays enabled so a device type can be chosen first.
                bool com1Enabled = (com1Option != ComOptions.None);
                btnCom1Port.IsEnabled = com1Enabled;
                btnCom1Baud.IsEnabled = com1Enabled;
                tbkCom1Port.IsEnabled = com1Enabled;
                tbkCom1Baud.IsEnabled = com1Enabled;

                bool com2Enabled = (com2Option != ComOptions.None);
                btnCom2Port.IsEnabled = com2Enabled;
                btnCom2Baud.IsEnabled = com2Enabled;
                tbkCom2Port.IsEnabled = com2Enabled;
                tbkCom2Baud.IsEnabled = com2Enabled;

                // With no serial ports present both slot grids are disabled. There is no else
                // branch, so when ports exist the grids keep their current enabled state.
                if (SerialPort.GetPortNames().Length < 1)
                {
                    gridCom1Settings.IsEnabled = false;
                    gridCom2Settings.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Maps each ComOptions value to its caption; None and any value not listed fall through to
        /// "None".
        /// </summary>
        private string GetComOptionName(ComOptions comOption)
        {
            string retVal = "None";
            switch (comOption)
            {
                case ComOptions.MagReader:
                    retVal = "Magnetic Strip";
                    break;
                case ComOptions.BIOScript:
                    retVal = "Bioscript";
                    break;
                case ComOptions.PCProx:
                    retVal = "pcProx/Barcode";
                    break;
            }
            return retVal;
        }
    }
}
