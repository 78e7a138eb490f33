/*
 * Settings page for the input module: it loads the stored lock-message and mustering options plus
 * the input and device lists from the local database, and writes changes back to DASettings.
 * Switch buttons save their own value as soon as they are clicked. The two combo boxes share one
 * SelectionChanged handler that saves every control, then either reconfigures the consumer for the
 * chosen device or stops checking when no device is chosen. The handlers are attached only after
 * loading has preselected both combos, and are detached again on Unloaded together with the
 * display-settings subscription.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Input;
using System.Text.RegularExpressions;
using ZenreVio.ControlsEventArgs;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.Classes;

namespace ZenreVio.Controls
{
    public partial class InputSettingsUC : BaseControl
    {
        /// <summary>
        /// False while the lists and controls are being filled, so that the selection handler
        /// ignores changes made by loading itself.
        /// </summary>
        protected bool IsDataLoaded { get; set; }
        /// <summary>
        /// Static, so every instance shares these lists; they are reloaded from the database on
        /// each LoadSettings.
        /// </summary>
        private static IList<BDInput> _inputs;
        private static IList<BDDevices> _devices;
        private BDDevices _selectedPreviousDevice;
        private BDInput _selectedPreviousInput;

        public InputSettingsUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sizes the page once right away and then follows later display changes;
        /// BaseControl_Unloaded removes the subscription.
        /// </summary>
        public InputSettingsUC(ControlEventArgs e) : this()
        {
            this.ControlEventArgs = e;
            this.SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                // Only in landscape is the width set, to 45% of the screen width (1920 gives 864);
                // in portrait the current width is kept.
                if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
                {
                    InputSettings.Width = SystemParameters.PrimaryScreenWidth * 0.45;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void TextBoxMessage_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (!this.textBoxMessage.IsReadOnly)
                {
                    // The on-screen keyboard writes its result straight to the setting, and a null
                    // result is stored as an empty string.
                    LoadForm.ShowKeyboard(ControlEventArgs, "LockMessage", (string value) => DASettings.InputLockMessage = value ?? "", sender as TextBox, true);
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Copies every control into DASettings in one pass. A combo with nothing selected gives
        /// -1. The IP address is that of the device whose DeviceSys equals the selected Id, or null
        /// when none matches. The result is always true.
        /// </summary>
        private bool SaveSettings()
        {
            DASettings.InputLockMessage = this.textBoxMessage.Text;
            DASettings.InputEnableLockMessage = this.chkShowMessage.Value;
            DASettings.InputDisableMustering = this.chkDisableMustering.Value;
            DASettings.InputDisableBadgeMustering = this.chkDisableBadgeMustering.Value;
            int selectedInputDevice = (this.cmbInputInputModule.SelectedItem as ComboItem)?.Id ?? -1;
            string selectedInputDeviceIpAddress = _devices.FirstOrDefault(d => d.DeviceSys == selectedInputDevice)?.IPAddress;
            DASettings.InputSelectedModule = selectedInputDevice;
            DASettings.InputModuleSelectedInput = (this.cmbInputs.SelectedItem as ComboItem)?.Id ?? -1;
            DASettings.InputSelectedDeviceIpAddress = selectedInputDeviceIpAddress;
            return true;
        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SwitchButton butn = (SwitchButton)sender;
                // Each switch is told apart by its control name and saves its own setting at once;
                // any other switch name leads back one breadcrumb.
                switch (butn.Name)
                {
                    case nameof(chkDisableBadgeMustering):
                        {
                            DASettings.InputDisableBadgeMustering = butn.Value;
                            break;
                        }
                    case nameof(chkDisableMustering):
                        {
                            DASettings.InputDisableMustering = butn.Value;
                            break;
                        }
                    case nameof(chkShowMessage):
                        {
                            DASettings.InputEnableLockMessage = butn.Value;
                            // The message box can be edited only while the show-message switch is
                            // on.
                            textBoxMessage.IsEnabled = chkShowMessage.Value;
                            textBoxMessage.IsReadOnly = !chkShowMessage.Value;
                            break;
                        }

                    default:
                        {
                            MainWindow.BackBreadCrumb();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void InputSettingsUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SystemEvents_DisplaySettingsChanged(this, EventArgs.Empty);
                this.LoadData();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        public void LoadData()
        {
            // The finally block sets the flag back to true even when loading throws, so later
            // selection changes are handled again.
            this.IsDataLoaded = false;
            try
            {
                this.textBoxMessage.Text = DASettings.InputLockMessage;
                this.chkShowMessage.Value = DASettings.InputEnableLockMessage;
                this.textBoxMessage.IsReadOnly = !chkShowMessage.Value;
                this.chkDisableMustering.Value = DASettings.InputDisableMustering;
                this.chkDisableBadgeMustering.Value = DASettings.InputDisableBadgeMustering;

                LoadSettings();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
            finally
            {
                this.IsDataLoaded = true;
            }
        }

        /// <summary>
        /// The order matters: the lists are loaded and bound first, then both combos are
        /// preselected, and only then are the handlers attached, so preselection does not trigger a
        /// save or a reconfigure.
        /// </summary>
        private void LoadSettings()
        {
            EnsureVariablesAreLoaded();

            LoadComboBoxes();

            cmbInputInputModule.SelectedValue = DASettings.InputSelectedModule;
            // With no module (-1) the input is forced to -1 and its combo is disabled.
            cmbInputs.SelectedValue = DASettings.InputSelectedModule == -1 ? -1 : DASettings.InputModuleSelectedInput;
            cmbInputs.IsEnabled = DASettings.InputSelectedModule != -1;
            // Paired with DetachEvents in Unloaded.
            AttachEvents();
        }

        private void AttachEvents()
        {
            this.cmbInputInputModule.SelectionChanged += CmbInputInput_SelectionChanged;
            this.cmbInputs.SelectionChanged += CmbInputInput_SelectionChanged;
        }

        private void LoadComboBoxes()
        {
            // Devices and inputs are both shown as ComboItem, with Id taken from Sys and the text
            // taken from Name.
            Func<IBasicData, ComboItem> mapper = (IBasicData data) => new ComboItem
            {
                Id = data.Sys,
                Name = data.Name
            };

            this.cmbInputInputModule.ItemsSource = _devices?.Select(mapper);
            this.cmbInputs.ItemsSource = _inputs?.Select(mapper);

            cmbInputInputModule.SelectedValue = DASettings.InputSelectedModule;
            cmbInputs.SelectedValue = DASettings.InputModuleSelectedInput;
        }

        private void EnsureVariablesAreLoaded()
        {
            // LoadDevices also binds the combos, so the input list must already be loaded here.
            _inputs = DACommon.CurrentObject.DALocal.LoadSQL<BDInput>(DACommon.CurrentObject.DALocal.GetInputsQuery());
            LoadDevices();
        }

        private void CmbInputInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made while loading are ignored.
            if (!this.IsDataLoaded) return;
            this.SaveSettings();

            // Any module id of 0 or below, including the "None" entry's -1, counts as no module.
            bool stopServer = DASettings.InputSelectedModule <= 0;
            // Only a change of the module combo reconfigures; changing just the input is saved but
            // does not restart.
            if (!stopServer && sender is ComboBox combo && combo.Name == cmbInputInputModule.Name)
            {
                RestartSocketServer();
            }

            if (stopServer)
            {
                ConsumerConfiguration.Configurator.StopChecking();
                // Clearing the input combo here can raise this handler again for cmbInputs; that
                // pass saves once more and goes down the stop branch again.
                cmbInputs.SelectedValue = -1;
                DASettings.InputSelectedPort = -1;
            }

            cmbInputs.IsEnabled = !stopServer;

            // Set to the input whose Sys equals the saved input id, or null when none matches.
            _selectedPreviousInput = _inputs.FirstOrDefault(r => r.Sys == DASettings.InputModuleSelectedInput);
        }

        private void RestartSocketServer()
        {
            if (DASettings.InputSelectedModule <= 0)
            {
                _selectedPreviousDevice = null;
                return;
            }

            // If no device matches, the port becomes -1 and the name null, and ReConfigure still
            // runs.
            _selectedPreviousDevice = _devices.FirstOrDefault(d => d.DeviceSys == DASettings.InputSelectedModule);
            DASettings.InputSelectedPort = _selectedPreviousDevice?.Port ?? -1;
            DASettings.InputSelectedDeviceName = _selectedPreviousDevice?.DeviceName;

            ConsumerConfiguration.Configurator.ReConfigure();
        }

        private void BaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Text typed into the box without the keyboard callback is otherwise saved only by
            // SaveSettings, so it is stored here before the page goes away.
            DASettings.InputLockMessage = this.textBoxMessage.Text;
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            this.DetachEvents();
        }


        private void DetachEvents()
        {
            this.cmbInputInputModule.SelectionChanged -= CmbInputInput_SelectionChanged;
            this.cmbInputs.SelectionChanged -= CmbInputInput_SelectionChanged;
        }

        private void LoadDevices()
        {
            // The flag is cleared for the rebinding below and set again once the combos are bound.
            IsDataLoaded = false;
            _devices = DACommon.CurrentObject.DALocal.LoadSQL<BDDevices>(DACommon.CurrentObject.DALocal.GetDevicesQuery(false));
            // "None" is put at the top only when there is at least one device; with a null or
            // empty list no entry is added.
            if (_devices?.Count > 0)
            {
                _devices.Insert(0, new BDDevices { DeviceSys = -1, DeviceName = "None" });
            }

            LoadComboBoxes();
            IsDataLoaded = true;
        }

        private void txtPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // ContainsNonDigit is true when the text holds any character outside 0-9, so non-digits
            // are rejected. An empty string is let through.
            e.Handled = ContainsNonDigit(e.Text);
        }

        /// <summary>
        /// For example "42" gives false and "4a" gives true.
        /// </summary>
        private static bool ContainsNonDigit(string text)
        {
            Regex reg = new Regex("[^0-9]");
            return reg.IsMatch(text);
        }

        private void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The expanded section is stored on the current arguments before the hardware
                // settings view is opened with them as its parent.
                ControlEventArgs.CurrentHardwareSettingView = HardwareSettingExpandedView.InputConfiguration;
                LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.HardwareSettings, ControlEventArgs));
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }
    }
}
