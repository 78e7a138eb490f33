/*
 * A WPF user control that manages the input devices (name, IP address and port) stored in the
 * local database and records which one is the selected input in DASettings. Loading runs LoadData,
 * which reloads the device list into the combo box and then reapplies button, text box and text
 * values kept in static fields, so they outlive this instance. Selecting a device shows it
 * read-only. New and Edit unlock the text boxes, and Save validates them, inserts or updates the
 * row, reloads, stores the device in DASettings and calls Configurator.ReConfigure. Close either
 * cancels back to the previous device or navigates to the parent view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.Classes;
using ZenreVio.ConsumerConfiguration;
using ZenreVio.ControlsEventArgs;
using Microsoft.Win32;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for InputConfigurationsUC.xaml
    /// </summary>
    public partial class InputConfigurationsUC : BaseControl
    {
        /// <summary>
        /// Kept false while the device list or the whole view is being reloaded, so
        /// CmbInputInput_SelectionChanged ignores selection changes made by code.
        /// </summary>
        protected bool IsDataLoaded { get; set; }
        private const string DefaultPort = "80";
        private const string CloseName = "Close";
        private const string CancelName = "Cancel";
        /// <summary>
        /// Device list shared by all instances; LoadDevices replaces it from the database, and
        /// every lookup by DeviceSys reads this copy.
        /// </summary>
        private static IList<BDDevices> _devices;
        /// <summary>
        /// Snapshot of control states written by CaptureCurrentState before the on-screen keyboard
        /// opens; null means nothing was captured, and LoadData then derives the state from the
        /// combo selection.
        /// </summary>
        private static bool? _saveButtonState;
        private static bool? _deleteButtonState;
        private static bool? _nameTextBoxState;
        private static bool? _portTextBoxState;
        private static bool? _ipAddressTextBoxState;
        private static bool? _editButtonState;
        private static string _closeButtonState;

        /// <summary>
        /// Text typed through the on-screen keyboard, or seeded by Edit and New; when any of these
        /// is set, LoadTextboxesIfDeviceSelected leaves the text boxes as LoadData restored them.
        /// </summary>
        private static string _deviceNameFromKeyboard;
        private static string _portNumberFromKeyboard;
        private static string _ipaddressFromKeyboard;

        /// <summary>
        /// True between New and Save or Close; while set, LoadSettings selects no device and
        /// LoadData keeps the combo box disabled.
        /// </summary>
        private static bool _isNewModeEnabled;
        /// <summary>
        /// Device shown before editing started; ResetValues restores it when the user cancels.
        /// </summary>
        private BDDevices _selectedPreviousDevice;

        public InputConfigurationsUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null or non-int SelectedValue becomes 0, so both "nothing selected" and the -1
        /// placeholder count as none.
        /// </summary>
        public bool IsNoneSelected => (cmbInputInputModule.SelectedValue as int?).GetValueOrDefault() <= 0;

        public int SelectedDeviceSys => (cmbInputInputModule.SelectedValue as int?).GetValueOrDefault();

        public InputConfigurationsUC(ControlEventArgs e) : this()
        {
            this.ControlEventArgs = e;
            // Applies the width once for the current screen before subscribing, so the layout is
            // right without waiting for a display change.
            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Handle screen resolution change and adjust UI accordingly.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                // Only landscape screens resize the panel; for example, a width of 1920 gives 1920
                // * 0.26 = 499.2.
                if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
                {
                    InputSettings.Width = SystemParameters.PrimaryScreenWidth * 0.26;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Save the input and output ports - SAVE INTO DATABASE
        /// </summary>
        /// <param name="port">port number</param>
        /// <param name="deviceName">device name (custom name, doesn't matter)</param>
        /// <param name="ipAddress">device's IP address</param>
        private void SaveSettings(int port, string deviceName, string ipAddress)
        {
            // UPDATE/INSERT SYSTEM SETTINGS FOR INPUT DEVICE CONNECTION:
            DASettings.InputSelectedModule = SelectedDeviceSys; // Device ID as primary key
            // SelectedDeviceSys is read from the combo box, so callers must select the saved
            // device with LoadComboBoxes before calling this.
            DASettings.InputSelectedPort = port; // Port number for socket communication
            DASettings.InputSelectedDeviceName = deviceName;
            DASettings.InputSelectedDeviceIpAddress = ipAddress;
        }

        private void InputConfigurationsUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SystemEvents_DisplaySettingsChanged(this, EventArgs.Empty);
                this.LoadData();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        public void LoadData()
        {
            this.IsDataLoaded = false;
            try
            {
                // Runs first so the IP box holds the machine address, though the later restore of
                // _ipaddressFromKeyboard overwrites it.
                AssignSystemIpAddress();
                LoadSettings();

                // With no captured state, Edit and Delete follow the selection, and Save stays
                // disabled.
                btnEdit.IsEnabled = _editButtonState ?? (!this.IsNoneSelected);
                btnDelete.IsEnabled = _deleteButtonState ?? (!this.IsNoneSelected);
                btnSave.IsEnabled = (_saveButtonState ?? false);
                // Keeps the text set in markup when no state was captured.
                closeButtonText.Text = _closeButtonState ?? closeButtonText.Text;
                this.txtName.Text = _deviceNameFromKeyboard;
                this.txtPort.Text = _portNumberFromKeyboard;
                this.txtIpAddress.Text = _ipaddressFromKeyboard;
                cmbInputInputModule.IsEnabled = !_isNewModeEnabled;

                // Runs last, so device values fill the text boxes only when no keyboard text was
                // restored.
                LoadTextboxesIfDeviceSelected();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
            finally
            {
                this.IsDataLoaded = true;
            }
        }

        private void LoadTextboxesIfDeviceSelected()
        {
            txtName.IsEnabled = _nameTextBoxState ?? false;
            txtPort.IsEnabled = _portTextBoxState ?? false;
            txtIpAddress.IsEnabled = _ipAddressTextBoxState ?? false;

            // Uses the device saved in DASettings, not the combo selection; with no saved device
            // the boxes keep whatever LoadData put in them.
            if (DASettings.InputSelectedModule <= 0)
            {
                return;
            }

            // Find the input device in database values:
            _selectedPreviousDevice = _devices.FirstOrDefault(d => d.DeviceSys == DASettings.InputSelectedModule);
            // In New mode the port is seeded with 80, so this branch is skipped and the typed
            // values stay.
            if (String.IsNullOrEmpty(_deviceNameFromKeyboard)
                && String.IsNullOrEmpty(_portNumberFromKeyboard)
                && String.IsNullOrEmpty(_ipaddressFromKeyboard))
            {
                txtName.Text = _selectedPreviousDevice?.DeviceName;
                txtPort.Text = _selectedPreviousDevice?.Port.ToString();
                txtIpAddress.Text = _selectedPreviousDevice?.IPAddress;
            }
        }

        private void EnableDisableControls()
        {
            btnEdit.IsEnabled = !this.IsNoneSelected;
            btnDelete.IsEnabled = !this.IsNoneSelected;
            btnSave.IsEnabled = false;
        }

        /// <summary>
        /// Assigns the system ip address if mode is new. In other modes, this won't be used.
        /// </summary>
        private void AssignSystemIpAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            // Picks the first IPv4 address of this host, or null when it has none; Dns errors
            // reach the caller's catch.
            txtIpAddress.Text = host.AddressList?.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork)?.ToString();
        }

        private void LoadSettings()
        {
            LoadDevices();
            // In New mode -1 is passed so no device is selected.
            LoadComboBoxes(_isNewModeEnabled ? -1 : DASettings.InputSelectedModule);
            AttachEvents();
        }

        /// <summary>
        /// Attach the selection event of the input module combo box
        /// </summary>
        private void AttachEvents()
        {
            // On the first load this runs after LoadComboBoxes, so the initial selection does not
            // reach the handler.
            cmbInputInputModule.SelectionChanged += CmbInputInput_SelectionChanged;
        }

        private void LoadComboBoxes(int deviceSys)
        {
            // Load the item sources for comboboxes:
            Func<IBasicData, ComboItem> mapper = data => new ComboItem { Id = data.Sys, Name = data.Name };
            // The projection is lazy, so the combo box enumerates _devices when it binds, and each
            // device becomes an item holding its Sys and Name.
            cmbInputInputModule.ItemsSource = _devices.Select(mapper);
            // With an empty list -1 is selected, which IsNoneSelected treats as none.
            cmbInputInputModule.SelectedValue = _devices.Count > 0 ? deviceSys : -1;
        }

        private void CmbInputInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // LoadDevices sets IsDataLoaded back to true, so a LoadComboBoxes call made after it,
            // such as in Save or Delete, does reach this handler.
            if (!this.IsDataLoaded)
            {
                return;
            }

            EnableDisableControls();

            if (!this.IsNoneSelected)
            {
                this.ShowSelectedDevice();
            }

            if (this.IsNoneSelected)
            {
                txtName.Text = string.Empty;
                txtPort.Text = string.Empty;
                txtIpAddress.Text = String.Empty;
                txtName.IsEnabled = false;
                txtPort.IsEnabled = false;
                txtIpAddress.IsEnabled = false;
            }

            // Any selection change ends Edit or New mode as far as the Close button is concerned.
            closeButtonText.Text = CloseName;
        }

        private void ShowSelectedDevice()
        {
            if (SelectedDeviceSys <= 0)
            {
                _selectedPreviousDevice = null;
                return;
            }

            // An id missing from _devices yields null, and the text boxes then become empty.
            _selectedPreviousDevice = _devices.FirstOrDefault(d => d.DeviceSys == this.SelectedDeviceSys);
            txtName.Text = _selectedPreviousDevice?.DeviceName;
            txtIpAddress.Text = _selectedPreviousDevice?.IPAddress;
            txtPort.Text = _selectedPreviousDevice?.Port.ToString();
            txtName.IsEnabled = false;
            txtPort.IsEnabled = false;
            txtIpAddress.IsEnabled = false;
        }

        private void BaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // SystemEvents is static and holds a reference to this handler, so it must be removed
            // when the control unloads.
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            DetachEvents();
        }

        private void DetachEvents()
        {
            cmbInputInputModule.SelectionChanged -= CmbInputInput_SelectionChanged;
        }


        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsValid()) return;

            // Cleared before saving, so the reload after Save derives the button and text box
            // state from the selection instead of from a stale snapshot.
            ClearStaticFields();

            // Title-cases the name, for example "front gate" becomes "Front Gate"; words already
            // in capitals stay as they are.
            string deviceNameTrimmed = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(txtName.Text.Trim());
            string ipAddressTrimmed = txtIpAddress.Text.Trim();
            // IsValid has already checked the port, so this parse succeeds.
            int.TryParse(txtPort.Text?.Trim(), out var port);

            // Device is already selected hence modify device
            if (SelectedDeviceSys > 0)
            {
                // MODIFY DEVICE into database
                DACommon.CurrentObject.DALocal.ExecuteNonQuery(DACommon.CurrentObject.DALocal.GetDeviceUpdateQuery(SelectedDeviceSys, deviceNameTrimmed, ipAddressTrimmed, port), false);

                this.LoadDevices();
                // Reselects the edited device before SaveSettings, which reads SelectedDeviceSys.
                this.LoadComboBoxes(SelectedDeviceSys);
                this.SaveSettings(port, deviceNameTrimmed, ipAddressTrimmed);
                Configurator.ReConfigure();

                txtName.IsEnabled = false;
                txtPort.IsEnabled = false;
                txtIpAddress.IsEnabled = false;
                closeButtonText.Text = CloseName;
                cmbInputInputModule.IsEnabled = true;
                return;
            }

            // SAVE NEW DEVICE into database
            DACommon.CurrentObject.DALocal.ExecuteNonQuery(DACommon.CurrentObject.DALocal.GetDeviceInsertQuery(deviceNameTrimmed, ipAddressTrimmed, port), false);

            txtName.IsEnabled = false;
            txtPort.IsEnabled = false;
            txtIpAddress.IsEnabled = false;
            closeButtonText.Text = CloseName;
            cmbInputInputModule.IsEnabled = true;
            this.LoadDevices();

            // The new row's id is unknown after the insert, so it is found by name and port; if
            // several match, the last one in the loaded list wins, and if none matches the
            // settings are left unchanged.
            BDDevices device = _devices.LastOrDefault(d => d.DeviceName == deviceNameTrimmed && d.Port == port);
            if(device != null)
            {
                this.LoadComboBoxes(device.DeviceSys);
                this.SaveSettings(port, device.DeviceName, ipAddressTrimmed);
                Configurator.ReConfigure();
            }
        }

        /// <summary>
        /// Resets every value LoadData restores, so the next load starts from the current selection
        /// and leaves New mode.
        /// </summary>
        private static void ClearStaticFields()
        {
            _deviceNameFromKeyboard = null;
            _portNumberFromKeyboard = null;
            _ipaddressFromKeyboard = null;

            _saveButtonState =
            _editButtonState =
            _deleteButtonState =
            _nameTextBoxState =
            _portTextBoxState =
            _ipAddressTextBoxState = null;
            _closeButtonState = null;

            _isNewModeEnabled = false;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Delete is enabled only while a device is selected, so a match is expected here;
            // First throws if none exists.
            var device = _devices.First(d => d.DeviceSys == this.SelectedDeviceSys);
            var mw = new MessageWindow($"Are you sure you want to delete {device.DeviceName}?\n(This action cannot be undone)");
            bool? answer = mw.ShowDialog();

            // Only an explicit true from the dialog deletes; false or null (closed) does nothing.
            if (answer.HasValue && answer.Value)
            {
                // DELETE DEVICE
                DACommon.CurrentObject.DALocal.ExecuteNonQuery(DACommon.CurrentObject.DALocal.GetDeviceDeleteQuery(this.SelectedDeviceSys), false);

                // Clear data for selected input :
                txtName.Text = string.Empty;
                txtPort.Text = string.Empty;
                _selectedPreviousDevice = null;
                this.LoadDevices();
                // Selecting -1 raises SelectionChanged, which clears and disables all three text
                // boxes.
                this.LoadComboBoxes(-1);

                // Handle input/output system settings if deleted device is used by offline scan.
                if (device.DeviceSys == DASettings.InputSelectedModule)
                {
                    // Resets the saved input module and port when the deleted device was the
                    // configured input, and Configurator stops checking it.
                    DASettings.InputSelectedModule = -1;
                    DASettings.InputSelectedPort = -1;
                    Configurator.StopChecking();
                }
            }
        }

        private bool IsValid()
        {
            lblErrorName.Text = string.Empty;

            if (string.IsNullOrEmpty(txtName.Text?.Trim()))
            {
                AdvMessageBox.Show("Please enter device name.", "Input", AdvMessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(txtIpAddress.Text?.Trim()))
            {
                AdvMessageBox.Show("Please enter IP address.", "Input", AdvMessageBoxIcon.Warning);
                return false;
            }

            if (txtIpAddress.Text?.Trim().Count(c => c == '.') != 3 || !IPAddress.TryParse(txtIpAddress.Text?.Trim(), out IPAddress ip))
            {
                AdvMessageBox.Show("Please enter correct IP address formate, e.g 192.168.1.1", "Input", AdvMessageBoxIcon.Warning);
                return false;
            }

            // The port must be a whole number from 1 to 65535; for example, "0", "70000" and "abc"
            // are all rejected.
            if (!int.TryParse(txtPort.Text?.Trim(), out int port) || port <= 0 || port > 65535)
            {
                AdvMessageBox.Show("Please enter port number between 1 to 65535.", "Input", AdvMessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Load known devices from database
        /// </summary>
        private void LoadDevices()
        {
            // Suppresses the selection handler while _devices is being replaced.
            this.IsDataLoaded = false;
            _devices = DACommon.CurrentObject.DALocal.LoadSQL<BDDevices>(DACommon.CurrentObject.DALocal.GetDevicesQuery(false));
            ClearMessages();
            this.IsDataLoaded = true;
        }


        private void txtPort_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The keyboard opens only when the box is not read-only; IsEnabled is not checked
                // here.
                if (!txtPort.IsReadOnly)
                    LoadForm.ShowKeyboard(this.ControlEventArgs, "Port Number", value =>
                    {
                        // The current buttons and text boxes are saved before the value is stored,
                        // so the next LoadData restores the same screen with the typed value.
                        CaptureCurrentState();
                        _portNumberFromKeyboard = value;
                    }, sender as TextBox, true);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void txtName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!txtName.IsReadOnly)
                    LoadForm.ShowKeyboard(this.ControlEventArgs, "Device Name", value =>
                    {
                        CaptureCurrentState();
                        _deviceNameFromKeyboard = value;
                    }, sender as TextBox, true);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void txtIpAddress_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!txtIpAddress.IsReadOnly)
                    LoadForm.ShowKeyboard(this.ControlEventArgs, "IP Address", value =>
                    {
                        CaptureCurrentState();
                        _ipaddressFromKeyboard = value;
                    }, sender as TextBox, true);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Fills the static snapshot that LoadData reapplies.
        /// </summary>
        private void CaptureCurrentState()
        {
            _saveButtonState = btnSave.IsEnabled;
            _editButtonState = btnEdit.IsEnabled;
            _deleteButtonState = btnDelete.IsEnabled;
            _nameTextBoxState = txtName.IsEnabled;
            _portTextBoxState = txtPort.IsEnabled;
            _ipAddressTextBoxState = txtIpAddress.IsEnabled;
            _closeButtonState = closeButtonText.Text;
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            ClearMessages();
            lblSuccessMessage.Text = string.Empty;
        }

        private void ClearMessages()
        {
            lblErrorName.Text = string.Empty;
        }

        private void txtPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marks the input handled when it contains any non-digit, so for example "7" is
            // inserted but "a" is dropped; IsValid still checks the range.
            e.Handled = ContainsNonDigit(e.Text);
        }

        private static bool ContainsNonDigit(string text)
        {
            var reg = new Regex("[^0-9]");
            return reg.IsMatch(text);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Clears old state, then seeds the keyboard values with the shown device, so a reload
            // during editing keeps these values.
            ClearStaticFields();

            _deviceNameFromKeyboard = txtName.Text;
            _portNumberFromKeyboard = txtPort.Text;
            _ipaddressFromKeyboard = txtIpAddress.Text;

            btnSave.IsEnabled = true;
            btnEdit.IsEnabled = false;
            txtName.IsEnabled = true;
            txtPort.IsEnabled = true;
            txtIpAddress.IsEnabled = true;
            closeButtonText.Text = CancelName;
            // Locks the combo box so the selection cannot change while the device is being edited.
            cmbInputInputModule.IsEnabled = false;
            txtName.Focus();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Runs in both branches, so after Cancel or navigation no captured state or New mode
            // remains.
            ClearStaticFields();
            // The text Cancel marks an active Edit or New, which is reverted instead of leaving
            // the view.
            if (closeButtonText.Text == CancelName)
            {
                closeButtonText.Text = CloseName;
                ResetValues();
                return;
            }

            LoadForm.LoadContainAreaUC(MainWindow.CurrentControlEventArgs.ParentControlEventArgs);
        }

        private void ResetValues()
        {
            // With no previous device the selection becomes null, which IsNoneSelected treats as
            // none.
            cmbInputInputModule.SelectedValue = _selectedPreviousDevice?.DeviceSys;
            txtName.Text = _selectedPreviousDevice?.DeviceName;
            txtIpAddress.Text = _selectedPreviousDevice?.IPAddress;
            txtPort.Text = _selectedPreviousDevice?.Port.ToString();
            txtName.IsEnabled = false;
            txtPort.IsEnabled = false;
            txtIpAddress.IsEnabled = false;
            cmbInputInputModule.IsEnabled = true;
            // Runs last to reset Edit, Delete and Save from the restored selection.
            this.EnableDisableControls();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            ClearStaticFields();
            _isNewModeEnabled = true;

            // Stored as keyboard text too, so LoadTextboxesIfDeviceSelected does not replace the
            // new entry with the saved device.
            _portNumberFromKeyboard = DefaultPort;

            // Clearing the selection first lets the selection handler clear and disable the boxes;
            // the lines below then re-enable them and switch to Cancel.
            cmbInputInputModule.SelectedValue = -1;
            cmbInputInputModule.IsEnabled = false;

            txtName.IsEnabled = true;
            txtPort.IsEnabled = true;
            txtIpAddress.IsEnabled = true;

            txtName.Text = string.Empty;
            txtPort.Text = DefaultPort;
            AssignSystemIpAddress();
            // Stored too, so that a reload after using the keyboard still shows the system IP.
            _ipaddressFromKeyboard = txtIpAddress.Text;
            btnSave.IsEnabled = true;
            btnEdit.IsEnabled = false;
            btnDelete.IsEnabled = false;
            closeButtonText.Text = CancelName;
            txtName.Focus();
            // Opens the keyboard for the name at once; the handler does not use its event
            // argument, so null is passed.
            this.txtName_PreviewMouseDown(txtName, null);
        }
    }
}
