/*
 * Settings page that shows the static DAEIOBoard.DASettings values in toggles, text boxes, combo
 * boxes and checkboxes, and writes the user's changes back. LoadData fills the controls while
 * IsDataLoaded is false, so the guarded ValueChanged handlers ignore those assignments. It then
 * sets enabled states through HandleControls, fills the batch-size list and fetches facial
 * integrations on a background worker. Most toggles write one setting at once, while the auto-sync
 * and auto-update toggles and the Unloaded event first run ValidateAndSaveSettings, which corrects
 * the text boxes and then copies every control into DASettings. Numeric and password fields are
 * edited through LoadForm keypad or keyboard popups that receive a setter callback. A
 * display-settings subscription resizes InputSettings until OnShowingNewUserControl removes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ZenreVio.Controls.Settings
{
    /// <summary>
    /// Interaction logic for SystemSetting.xaml
    /// </summary>
    public partial class SystemSetting : BaseControl
    {
        /// <summary>
        /// Used only by PopulateFacialIntegrationComboBox, on the worker thread, to fetch the list
        /// of facial recognition integrations.
        /// </summary>
        DAEIOBoard.DAIntegration _daIntegration = new DAEIOBoard.DAIntegration();

        /// <summary>
        /// Wires Loaded and Unloaded only; the subscription to display-setting changes is made by
        /// the other constructor.
        /// </summary>
        public SystemSetting()
        {
            InitializeComponent();
            this.Loaded += SystemSetting_Loaded;
            this.Unloaded += SystemSetting_Unloaded; 
        }

        private void SystemSetting_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the page saves every control value; if the password check fails, a message
            // is shown and DASettings keeps its earlier values, though the text boxes may already
            // have been corrected.
            ValidateAndSaveSettings();
        }


        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent has created InputSettings
        /// before the width handler is called directly below.
        /// </summary>
        public SystemSetting(ControlsEventArgs.ControlEventArgs e) : this()
        {
            this.ControlEventArgs = e;
            // Sizes the panel for the current screen now; the subscription then repeats this on
            // every display change until OnShowingNewUserControl removes it.
            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Gate for the ValueChanged handlers: false while LoadData assigns control values, so
        /// those assignments are not written back or used to start a sync. Its initial false also
        /// ignores events raised before the first load.
        /// </summary>
        protected bool IsDataLoaded { get; set; } = false;


        private void SystemSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Refreshing the width on each load also covers a page built by the parameterless
                // constructor, which has no display subscription; errors are only traced.
                SystemEvents_DisplaySettingsChanged(this, EventArgs.Empty);
                LoadData();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
        }

        public override void OnShowingNewUserControl(ControlsEventArgs.ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);
            // SystemEvents is static, so the handler would keep this page alive once replaced.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Only a landscape primary screen changes the width: at 1920x1080 the panel becomes 1920 *
        /// 0.72 = 1382.4 device-independent units; in portrait the previous width stays.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
                {
                    InputSettings.Width = SystemParameters.PrimaryScreenWidth * 0.72;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Saves first so EnableAutoSynch and the numeric fields are current; if validation fails
        /// the toggle stays changed on screen but nothing is stored. The stored auto-update flag is
        /// true only when both toggles are on, and HandleControls then resets the toggle from that
        /// flag, so auto-update cannot show on while auto-sync is off.
        /// </summary>
        private void btnEnableAutoUpdate_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!(this.IsLoaded && IsDataLoaded))
                {
                    return;
                }

                if (!ValidateAndSaveSettings())
                {
                    return;
                }

                DAEIOBoard.DASettings.EnableAutoUpdate = btnEnableAutoUpdate.Value && btnEnableAutoSync.Value;
                HandleControls();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }


        /// <summary>
        /// Same save-and-combine path as auto-update. After saving, if auto-sync is now on and the
        /// shared sync engine reports it is not busy, one synchronization is started in default
        /// mode; the call is not awaited, so the handler returns at once.
        /// </summary>
        private void btnEnableAutoSync_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!(this.IsLoaded && IsDataLoaded))
                {
                    return;
                }

                if (!ValidateAndSaveSettings())
                {
                    return;
                }

                DAEIOBoard.DASettings.EnableAutoUpdate = btnEnableAutoSync.Value && btnEnableAutoUpdate.Value;
                HandleControls();

                if (DAEIOBoard.DASettings.EnableAutoSynch && !DAEIOBoard.DACommon.CurrentObject.SyncEngine.IsBusy)
                {
                    DAEIOBoard.DACommon.CurrentObject.SyncEngine.SynchronizeAsync(DAEIOBoard.SyncEngineRunMode.Default);
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void textBoxSyncPeriod_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The popup gets the prompt, a setter callback, the text box and the bounds 10 and
                // 999; the callback writes the chosen value straight into DASettings, apart from
                // the save path.
                LoadForm.ShowKeypad(this.ControlEventArgs, "Sync Period (Seconds)", (int value) => { DAEIOBoard.DASettings.AutoSynchPeriodInSeconds = value; }, sender as TextBox, 10, 999);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void textBoxInactivityTimeBeforeUpdateSeconds_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Entered in seconds but stored in milliseconds, so 30 is stored as 30000;
                // LoadData and ValidateSettings divide by 1000 to show seconds again.
                LoadForm.ShowKeypad(this.ControlEventArgs, "Inactive Time (Seconds)", (int value) => { DAEIOBoard.DASettings.AutoUpdateInactivityTimeInMilliseconds = value * 1000; }, sender as TextBox, 10, 999);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnEnableLog_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!(this.IsLoaded && IsDataLoaded))
                {
                    return;
                }

                // The new flag is also passed to EBOfflineData.InitLog right away, so logging is
                // reconfigured without a save pass.
                DAEIOBoard.DASettings.EnableLog = btnEnableLog.Value;
                EBOfflineData.InitLog(DAEIOBoard.DASettings.EnableLog);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void textBoxConnectionCheckPeriod_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Bounds 3 and 99 are passed to the keypad; for typed text ValidateSettings raises
                // values below 3 to 3.
                LoadForm.ShowKeypad(this.ControlEventArgs, "Reconnect After (Seconds)", (int value) => { DAEIOBoard.DASettings.ConnectionCheckPeriod = value; }, sender as TextBox, 3, 99);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnEnableTouchScreenKeyboard_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!(this.IsLoaded && IsDataLoaded))
                {
                    return;
                }

                // Guarded like the other simple toggles and written straight to DASettings, with
                // no validation.
                DAEIOBoard.DASettings.EnableTouchScreenKeyboard = btnEnableTouchScreenKeyboard.Value;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnValidateUserLoginAgainstUserPINOnly_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!(this.IsLoaded && IsDataLoaded))
                {
                    return;
                }

                DAEIOBoard.DASettings.ValidateUserLoginAgainstUserPINOnly = btnValidateUserLoginAgainstUserPINOnly.Value;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnRollCallStartPromptUser_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!(this.IsLoaded && IsDataLoaded))
                {
                    return;
                }

                DAEIOBoard.DASettings.PromptUserOnRollCallStartUp = btnRollCallStartPromptUser.Value;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnBootStartup_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!(this.IsLoaded && IsDataLoaded))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnShowTitleBar_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!(this.IsLoaded && IsDataLoaded))
                {
                    return;
                }

                // Applied to the hosting window at once as well as stored.
                DAEIOBoard.DASettings.ShowTitleBar = btnShowTitleBar.Value;

                Window window = Window.GetWindow(this);

                if (DAEIOBoard.DASettings.ShowTitleBar)
                {
                    // Turning the title bar on only changes the style and leaves the window state
                    // as it is.
                    window.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                }
                else
                {
                    window.WindowStyle = System.Windows.WindowStyle.None;
                    // Stepping through Normal makes the state really change, since assigning
                    // Maximized to an already maximized window does nothing, so the borderless
                    // window is laid out again at full size.
                    window.WindowState = System.Windows.WindowState.Normal;
                    window.WindowState = System.Windows.WindowState.Maximized;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Has no IsDataLoaded guard, so the flag is written whenever the event is raised,
        /// including during LoadData; the password box is enabled to match.
        /// </summary>
        private void btnRequireSettingsPassword_ValueChanged(object sender, EventArgs e)
        {
            DAEIOBoard.DASettings.RequireSettingsAdminPassword = btnRequireSettingsPassword.Value;
            textBoxSettingsAdminPassword.IsEnabled = btnRequireSettingsPassword.Value;
        }

        private void textBoxSettingsAdminPassword_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Entered through the on-screen keyboard bound to the PasswordBox; a null result
                // is stored as an empty string. ValidateAndSaveSettings later overwrites this with
                // the box's trimmed content.
                LoadForm.ShowKeyboard(this.ControlEventArgs, "Settings Password", (string value) => { DAEIOBoard.DASettings.SettingsAdminPassword = value ?? ""; }, sender as PasswordBox, true);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void textBoxNumOfColumnsInMiniView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The bounds 1 and 10 match the clamping ValidateSettings applies to typed text.
                LoadForm.ShowKeypad(this.ControlEventArgs, "Columns in mini view", (int value) => { DAEIOBoard.DASettings.NumOfColumnsInMiniView = value; }, sender as TextBox, 1, 10);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Order matters: the text-box enabled states are read from the toggles before
        /// btnEnableAutoUpdate is reset from DASettings, so the inactivity box follows that toggle
        /// as it was on entry. The barcode toggle and panel reflect whether a BarcodeSetting is
        /// stored; with none, both checkboxes are cleared.
        /// </summary>
        private void HandleControls()
        {
            textBoxSyncPeriod.IsEnabled = btnEnableAutoSync.Value;
            textBoxInactivityTimeBeforeUpdateSeconds.IsEnabled = btnEnableAutoUpdate.Value;
            textBoxSettingsAdminPassword.IsEnabled = btnRequireSettingsPassword.Value;

            btnEnableAutoUpdate.Value = DAEIOBoard.DASettings.EnableAutoUpdate && DAEIOBoard.DASettings.EnableAutoSynch;
            btnEnableAutoUpdate.IsEnabled = btnEnableAutoSync.Value;

            comboBoxBatchSize.IsEnabled = btnEnableBatchSyncing.Value;

            DAEIOBoard.BarcodeSetting barcodeSetting = DAEIOBoard.DASettings.BarcodeSetting;
            // Chained assignment: BarcodeTypes.IsEnabled receives the bool first and the toggle
            // then gets the same value.
            btnEnableBarcodeRecognition.Value = this.BarcodeTypes.IsEnabled = barcodeSetting != null;
            CBBarcodePDF417.IsChecked = barcodeSetting?.RecognizePdf417 == true;
            CBBarcodeQR.IsChecked = barcodeSetting?.RecognizeQR == true;
        }

        /// <summary>
        /// Validation runs before the IsDataLoaded check, so text boxes can be corrected even when
        /// nothing is saved. Returns false when the required password is blank or loading has not
        /// finished; otherwise it copies every control into DASettings and returns true.
        /// </summary>
        private bool ValidateAndSaveSettings(bool checkRequiredFields = true)
        {
            if (!ValidateSettings(checkRequiredFields))
            {
                return false;
            }

            if (!IsDataLoaded)
            {
                return false;
            }

            // Surrounding spaces are dropped, so " pw " is stored as "pw".
            DAEIOBoard.DASettings.SettingsAdminPassword = this.textBoxSettingsAdminPassword.Password.Trim();

            DAEIOBoard.DASettings.EnableAutoSynch = this.btnEnableAutoSync.Value;
            DAEIOBoard.DASettings.EnableAutoUpdate = this.btnEnableAutoUpdate.Value && btnEnableAutoSync.Value;
            DAEIOBoard.DASettings.EnableLog = this.btnEnableLog.Value;
            DAEIOBoard.DASettings.ShowTitleBar = this.btnShowTitleBar.Value;
            DAEIOBoard.DASettings.EnableTouchScreenKeyboard = this.btnEnableTouchScreenKeyboard.Value;
            DAEIOBoard.DASettings.RequireSettingsAdminPassword = this.btnRequireSettingsPassword.Value;

            int numericValue;

            // Each numeric field keeps the stored value when its text does not parse, so bad text
            // never becomes zero; ValidateSettings has normally rewritten such text already.
            DAEIOBoard.DASettings.AutoSynchPeriodInSeconds = int.TryParse(this.textBoxSyncPeriod.Text.Trim(), out numericValue) ? numericValue : DAEIOBoard.DASettings.AutoSynchPeriodInSeconds;
            // A box showing 45 stores 45000 milliseconds.
            DAEIOBoard.DASettings.AutoUpdateInactivityTimeInMilliseconds = int.TryParse(this.textBoxInactivityTimeBeforeUpdateSeconds.Text.Trim(), out numericValue) ? numericValue * 1000 : DAEIOBoard.DASettings.AutoUpdateInactivityTimeInMilliseconds;
            DAEIOBoard.DASettings.ConnectionCheckPeriod = int.TryParse(this.textBoxConnectionCheckPeriod.Text.Trim(), out numericValue) ? numericValue : DAEIOBoard.DASettings.ConnectionCheckPeriod;
            DAEIOBoard.DASettings.NumOfColumnsInMiniView = int.TryParse(this.textBoxNumOfColumnsInMiniView.Text.Trim(), out numericValue) ? numericValue : DAEIOBoard.DASettings.NumOfColumnsInMiniView;
            DAEIOBoard.DASettings.ShowOpenKioskButton = this.btnShowOpenKioskButton.Value;

            // With no integration selected from the loaded list, facial recognition is stored as
            // off. An empty list, still loading or failed to load, keeps the stored integration.
            if (comboBoxFacialIntegration.SelectedIndex == -1 && comboBoxFacialIntegration.Items.Count > 0)
            {
                DAEIOBoard.DASettings.FacialRecognitionIntegration = null;
            }

            // Clearing both checkboxes stores no barcode setting; with at least one checked, the
            // setting stays as BarcodeType_Changed left it.
            if (CBBarcodePDF417.IsChecked == false && CBBarcodeQR.IsChecked == false)
            {
                DAEIOBoard.DASettings.BarcodeSetting = null;
            }

            return true;
        }

        /// <summary>
        /// Corrects each numeric text box in place rather than rejecting it: unparsable text
        /// becomes the stored value and out-of-range numbers become a bound. For example sync "5"
        /// becomes "10", columns "0" becomes "1" and "12" becomes "10", and connection "2" becomes
        /// "3". Inactivity "5" or "1500" becomes the stored milliseconds divided by 1000, so 60000
        /// shows "60". Only the password check can return false, and passing false for
        /// checkRequiredFields skips it.
        /// </summary>
        private bool ValidateSettings(bool checkRequiredFields = true)
        {
            int numericValue;

            if (!int.TryParse(this.textBoxSyncPeriod.Text.Trim(), out numericValue))
            {
                this.textBoxSyncPeriod.Text = DAEIOBoard.DASettings.AutoSynchPeriodInSeconds.ToString();
            }
            else if (numericValue < 10)
            {
                this.textBoxSyncPeriod.Text = "10";
            }

            if (!int.TryParse(this.textBoxInactivityTimeBeforeUpdateSeconds.Text.Trim(), out numericValue))
            {
                this.textBoxInactivityTimeBeforeUpdateSeconds.Text = (DAEIOBoard.DASettings.AutoUpdateInactivityTimeInMilliseconds / 1000).ToString();
            }
            else if (numericValue < 10 || numericValue > 999)
            {
                this.textBoxInactivityTimeBeforeUpdateSeconds.Text = (DAEIOBoard.DASettings.AutoUpdateInactivityTimeInMilliseconds / 1000).ToString();
            }

            if (!int.TryParse(this.textBoxNumOfColumnsInMiniView.Text.Trim(), out numericValue))
            {
                this.textBoxNumOfColumnsInMiniView.Text = DAEIOBoard.DASettings.NumOfColumnsInMiniView.ToString();
            }
            else if (numericValue < 1)
            {
                this.textBoxNumOfColumnsInMiniView.Text = "1";
            }
            else if (numericValue > 10)
            {
                this.textBoxNumOfColumnsInMiniView.Text = "10";
            }

            if (!int.TryParse(this.textBoxConnectionCheckPeriod.Text.Trim(), out numericValue))
            {
                this.textBoxConnectionCheckPeriod.Text = DAEIOBoard.DASettings.ConnectionCheckPeriod.ToString();
            }
            else if (numericValue < 3)
            {
                this.textBoxConnectionCheckPeriod.Text = "3";
            }

            if (!int.TryParse(this.textBoxSyncPeriod.Text.Trim(), out numericValue))
            {
                this.textBoxSyncPeriod.Text = DAEIOBoard.DASettings.AutoSynchPeriodInSeconds.ToString();
            }
            else if (numericValue < 10)
            {
                this.textBoxSyncPeriod.Text = "10";
            }

            // A password is required only while its toggle is on; whitespace-only text counts as
            // blank, and the box gets focus so it can be filled in.
            if (checkRequiredFields && this.btnRequireSettingsPassword.Value)
            {
                if (string.IsNullOrWhiteSpace(this.textBoxSettingsAdminPassword.Password))
                {
                    AdvMessageBox.Show("You must either set or disable the password for Settings access.", "Info", AdvMessageBoxIcon.Info);
                    SetElementFocus(this.textBoxSettingsAdminPassword);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Queued at Input priority, so focus and selection are applied after the current handler
        /// and its message box have returned. SelectAll makes new typing replace the old content,
        /// and Keyboard.Focus adds keyboard focus to the logical focus.
        /// </summary>
        private void SetElementFocus(PasswordBox passwordbox)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                new Action(delegate ()
                {
                    passwordbox.Focus();
                    passwordbox.SelectAll();
                    System.Windows.Input.Keyboard.Focus(passwordbox);
                }));
        }

        /// <summary>
        /// Called on every Loaded. The finally sets IsDataLoaded to true on success, after the
        /// return inside try, and after an exception alike. Facial integrations arrive later from a
        /// worker, so their selection is applied after the flag is already true.
        /// </summary>
        public void LoadData()
        {
            IsDataLoaded = false;

            try
            {
                this.textBoxSyncPeriod.Text = DAEIOBoard.DASettings.AutoSynchPeriodInSeconds.ToString();
                // Integer division shows whole seconds: 45500 milliseconds displays as "45".
                this.textBoxInactivityTimeBeforeUpdateSeconds.Text = (DAEIOBoard.DASettings.AutoUpdateInactivityTimeInMilliseconds / 1000).ToString();
                this.textBoxConnectionCheckPeriod.Text = DAEIOBoard.DASettings.ConnectionCheckPeriod.ToString();
                this.textBoxNumOfColumnsInMiniView.Text = DAEIOBoard.DASettings.NumOfColumnsInMiniView.ToString();
                this.textBoxSettingsAdminPassword.Password = DAEIOBoard.DASettings.SettingsAdminPassword;

                btnEnableAutoSync.Value = DAEIOBoard.DASettings.EnableAutoSynch;
                // Shown as on only when both stored flags are on, matching the rule the save path
                // applies.
                btnEnableAutoUpdate.Value = DAEIOBoard.DASettings.EnableAutoUpdate && DAEIOBoard.DASettings.EnableAutoSynch;
                btnEnableLog.Value = DAEIOBoard.DASettings.EnableLog;
                btnShowTitleBar.Value = DAEIOBoard.DASettings.ShowTitleBar;
                btnEnableTouchScreenKeyboard.Value = DAEIOBoard.DASettings.EnableTouchScreenKeyboard;
                btnRequireSettingsPassword.Value = DAEIOBoard.DASettings.RequireSettingsAdminPassword;
                btnValidateUserLoginAgainstUserPINOnly.Value = DAEIOBoard.DASettings.ValidateUserLoginAgainstUserPINOnly;
                btnRollCallStartPromptUser.Value = DAEIOBoard.DASettings.PromptUserOnRollCallStartUp;
                btnShowOpenKioskButton.Value = DAEIOBoard.DASettings.ShowOpenKioskButton;

                btnEnableBatchSyncing.Value = DAEIOBoard.DASettings.EnableBatchSync;
                // Chained assignment: the combo is enabled and the toggle set only when an
                // integration is stored.
                btnEnableFacialRecognition.Value = comboBoxFacialIntegration.IsEnabled = DAEIOBoard.DASettings.FacialRecognitionIntegration != null;

                // HandleControls reads the toggle values assigned above, and the batch-size
                // selection depends on the batch toggle, so these calls come after them.
                HandleControls();
                SetComboBoxBatchSizeTextAndItems();
                PopulateFacialIntegrationComboBox();
                return;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
            finally
            {
                IsDataLoaded = true;
            }
        }

        private void btnShowOpenKioskButton_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!(this.IsLoaded && IsDataLoaded))
                {
                    return;
                }

                DAEIOBoard.DASettings.ShowOpenKioskButton = btnShowOpenKioskButton.Value;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Items are strings such as "25 (poor internet)"; Split() on whitespace takes the first
        /// word, so "25" is stored as 25 and "1000" as 1000. There is no load guard, so selections
        /// made by SetComboBoxBatchSizeTextAndItems are written back too; a null selection is
        /// ignored.
        /// </summary>
        private void comboBoxBatchSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBoxBatchSize.SelectedItem != null)
                {
                    int batchSize;
                    if (int.TryParse(comboBoxBatchSize.SelectedItem.ToString().Split()[0], out batchSize))
                    {
                        DAEIOBoard.DASettings.BatchSize = batchSize;
                    }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Not guarded. HandleControls enables or disables the combo, then the selection is redone:
        /// off clears it to -1, on selects the stored size.
        /// </summary>
        private void btnEnableBatchSyncing_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                DAEIOBoard.DASettings.EnableBatchSync = btnEnableBatchSyncing.Value;
                HandleControls();
                SetComboBoxBatchSizeTextAndItems();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Items are added only on the first call; later calls just change the selection.
        /// </summary>
        private void SetComboBoxBatchSizeTextAndItems()
        {
            if (comboBoxBatchSize.Items.Count == 0)
            {
                AddBatchSizeComboboxItem();
            }

            comboBoxBatchSize.SelectedIndex = btnEnableBatchSyncing.Value ? GetSelectedBatchSizeIndex() : -1;
        }

        /// <summary>
        /// A stored size of 0 selects the first item, and the selection handler then stores 25.
        /// Otherwise the first item whose trimmed text starts with the stored number wins: 300
        /// gives index 4, and 100 matches "100" at index 2 before "1000" at index 7. A size not in
        /// the list gives -1, so nothing is selected.
        /// </summary>
        private int GetSelectedBatchSizeIndex()
        {
            if (DAEIOBoard.DASettings.BatchSize == 0)
                return 0;

            for (int i = 0; i < comboBoxBatchSize.Items.Count; i++)
            {
                if (comboBoxBatchSize.Items[i].ToString().Trim().StartsWith(DAEIOBoard.DASettings.BatchSize.ToString()))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Each item must begin with its number, because the selection handler parses the first
        /// word and GetSelectedBatchSizeIndex matches by prefix.
        /// </summary>
        private void AddBatchSizeComboboxItem()
        {
            comboBoxBatchSize.Items.Add("25 (poor internet)");
            comboBoxBatchSize.Items.Add("50");
            comboBoxBatchSize.Items.Add("100");
            comboBoxBatchSize.Items.Add("200");
            comboBoxBatchSize.Items.Add("300");
            comboBoxBatchSize.Items.Add("400");
            comboBoxBatchSize.Items.Add("500");
            comboBoxBatchSize.Items.Add("1000");
            comboBoxBatchSize.Items.Add("1300 (good internet)");
        }

        /// <summary>
        /// Not guarded. Turning off clears the selection and the stored integration; turning on
        /// only enables the combo, and an integration is stored once an item is selected.
        /// </summary>
        private void btnEnableFacialRecognition_ValueChanged(object sender, EventArgs e)
        {
            comboBoxFacialIntegration.IsEnabled = btnEnableFacialRecognition.Value;

            if (!btnEnableFacialRecognition.Value)
            {
                comboBoxFacialIntegration.SelectedIndex = -1;
                DAEIOBoard.DASettings.FacialRecognitionIntegration = null;
            }
        }

        private void comboBoxFacialIntegration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves the stored integration unchanged; clearing is done by the
            // toggle handler and by ValidateAndSaveSettings.
            DAEIOBoard.IntegrationSetting selectedItem = comboBoxFacialIntegration.SelectedItem as DAEIOBoard.IntegrationSetting;
            if (selectedItem != null)
            {
                DAEIOBoard.DASettings.FacialRecognitionIntegration = selectedItem;
            }
        }

        /// <summary>
        /// Items are cleared at once, and the fetch runs on a worker thread. The completion handler
        /// runs on the UI thread because the worker is started from it. If the fetch throws, the
        /// completion handler still runs with the empty list created here, so the hint is shown and
        /// nothing is selected.
        /// </summary>
        private void PopulateFacialIntegrationComboBox()
        {
            comboBoxFacialIntegration.Items.Clear();
            List<DAEIOBoard.IntegrationSetting> availableIntegrations = new List<DAEIOBoard.IntegrationSetting>();
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += delegate (object sender1, System.ComponentModel.DoWorkEventArgs e1)
                {
                    availableIntegrations = _daIntegration.GetFacialRecognitionIntegrations();
                };
            worker.RunWorkerCompleted += delegate (object sender2, System.ComponentModel.RunWorkerCompletedEventArgs e2)
            {
                if (availableIntegrations.Count == 0)
                {
                    ConfigureIntegrationHint.Visibility = Visibility.Visible;
                }
                foreach (var integration in availableIntegrations)
                {
                    comboBoxFacialIntegration.Items.Add(integration);
                }

                // Positions in availableIntegrations equal positions in the combo, since the items
                // were cleared and then added in the same order. No match gives -1, leaving no
                // selection.
                var index = availableIntegrations.FindIndex((x) => x.Sys == DAEIOBoard.DASettings.FacialRecognitionIntegration?.Sys);

                comboBoxFacialIntegration.SelectedIndex = index;
            };
            worker.RunWorkerAsync();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Builds the address from the stored web service address plus a fixed path;
            // UseShellExecute lets the system's default handler open the URL.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(DAEIOBoard.DASettings.WebServiceAddress + "/Administration/AccessIntegration.aspx") { UseShellExecute = true });
        }

        private void btnEnableBarcodeRecognition_ValueChanged(object sender, EventArgs e)
        {
            // Turning off clears the stored setting; turning on only enables the checkbox panel,
            // and a setting is created when a checkbox changes.
            BarcodeTypes.IsEnabled = btnEnableBarcodeRecognition.Value;

            if (!btnEnableBarcodeRecognition.Value)
            {
                DAEIOBoard.DASettings.BarcodeSetting = null;
            }
        }

        private void BarcodeType_Changed(object sender, RoutedEventArgs e)
        {
            // Reuses the stored object or creates one. An indeterminate checkbox counts as
            // unchecked, and with both types off the stored setting becomes null.
            DAEIOBoard.BarcodeSetting barcodeSetting = DAEIOBoard.DASettings.BarcodeSetting ?? new DAEIOBoard.BarcodeSetting();
            barcodeSetting.RecognizePdf417 = CBBarcodePDF417.IsChecked.GetValueOrDefault();
            barcodeSetting.RecognizeQR = CBBarcodeQR.IsChecked.GetValueOrDefault();

            if (!barcodeSetting.RecognizePdf417 && !barcodeSetting.RecognizeQR)
            {
                barcodeSetting = null;
            }
            DAEIOBoard.DASettings.BarcodeSetting = barcodeSetting;
        }
    }
}
