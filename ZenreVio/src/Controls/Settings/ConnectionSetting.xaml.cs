/*
 * Edits the web service address and admin credentials, tests them, and can start a full
 * synchronization. Loaded copies the stored settings into the boxes through LoadData. Unloaded,
 * and a tap on the server or username box, write the boxes back through ValidateAndSaveSettings
 * without checking required fields. Every address passes through CorrectingWebAddress, so it is
 * normalized before it is shown, tested or stored. The connection test runs on a worker task and
 * reports back through the UI dispatcher, and TestConnectionIsBusy turns away a second click while
 * a test is running.
 */
using DAEIOBoard;
using ZenreVio.ControlsEventArgs;
using HelperLibrary;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZenreVio.Controls.Settings
{
    /// <summary>
    /// Interaction logic for ConnectionSetting.xaml
    /// </summary>
    public partial class ConnectionSetting : BaseControl
    {
        /// <summary>
        /// Set on the UI thread just before the test task starts. Cleared in the dispatcher
        /// callback when the task ends, whether it succeeded or failed.
        /// </summary>
        private bool testConnectionIsBusy;

        public bool TestConnectionIsBusy
        {
            get
            {
                return testConnectionIsBusy;
            }
            set
            {
                // The comparison only skips assigning the same value again; no change notification
                // is raised either way.
                if (testConnectionIsBusy != value)
                {
                    testConnectionIsBusy = value;
                }
            }
        }

        public ConnectionSetting()
        {
            InitializeComponent();

            // Loaded and Unloaded can fire more than once as the page enters and leaves the visual
            // tree, so the load and the save run each time.
            this.Loaded += ConnectionSetting_Loaded;
            this.Unloaded += ConnectionSetting_Unloaded;
        }

        public ConnectionSetting(ControlEventArgs e) : this()
        {
            ControlEventArgs = e;

            // Applies the layout once right away, so the page has its width before any display
            // change; the constructor without arguments does not subscribe.
            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// False while LoadData fills the boxes; ValidateAndSaveSettings refuses to write while it
        /// is false, so a half-filled form cannot overwrite the stored values.
        /// </summary>
        protected bool IsDataLoaded { get; set; }

        private void ConnectionSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The widths are computed again at load time, because the screen may have changed
                // since construction.
                SystemEvents_DisplaySettingsChanged(this, EventArgs.Empty);
                LoadData();

                this.textBoxServer.Focus();
                // Puts the caret after any stored address, so new typing is added at its end.
                if (this.textBoxServer.Text.Length > 0)
                {
                    this.textBoxServer.Select(this.textBoxServer.Text.Length, 0);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ExceptionEx.ToStringRecursive(ex));
            }
        }

        private void ConnectionSetting_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saves without required-field checks, so leaving the page never shows a prompt; blank
            // boxes are stored as blank values.
            ValidateAndSaveSettings(false);
        }

        private void textBoxAdminUsername_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Stores the current boxes first; the keyboard callback then overwrites only the
                // username, with null mapped to an empty string.
                ValidateAndSaveSettings(false);
                LoadForm.ShowKeyboard(ControlEventArgs, "Username", (value) => { DASettings.AdminUserName = value ?? ""; }, sender as TextBox, true);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void textBoxAdminPassword_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The callback writes the entered password straight to the stored setting, with
                // null stored as an empty string.
                LoadForm.ShowKeyboard(ControlEventArgs, "Password", (value) => { DASettings.AdminPassword = value ?? ""; }, sender as PasswordBox, true);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);
            // SystemEvents is static, so the handler would keep this page alive once replaced.
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                // The input panel gets 40% of the width, only in landscape. The button grid gets
                // width divided by 1.02, so 1920 gives about 1882.
                if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
                {
                    InputSettings.Width = SystemParameters.PrimaryScreenWidth * 0.4;
                }
                ButtonsGrid.Width = SystemParameters.PrimaryScreenWidth / 1.02;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void textBoxServer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ValidateAndSaveSettings(false);
                LoadForm.ShowKeyboard(ControlEventArgs, "Server Address", (value) => { DASettings.WebServiceAddress = CorrectingWebAddress(value); }, sender as TextBox, true);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A click while a test is running does nothing. Required fields are checked so the
                // test never runs with a blank server, username or password.
                if (TestConnectionIsBusy || !ValidateSettings(true))
                {
                    return;
                }

                // The values are read on the UI thread before the task starts, because WPF
                // controls cannot be read from a worker thread.
                var server = CorrectingWebAddress(textBoxServer.Text);
                var username = textBoxAdminUsername.Text.Trim();
                var password = textBoxAdminPassword.Password.Trim();

                TestConnectionIsBusy = true;
                // The continuation runs after success and after a fault alike, so the busy flag is
                // cleared in both cases.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    return DAServer.TestAuthentication(server, username, password, false);
                }).ContinueWith((antecedent) =>
                {
                    // The continuation may run off the UI thread, so the message boxes and the
                    // busy flag go through the dispatcher.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                    {
                        try
                        {
                            TestConnectionIsBusy = false;
                            if (antecedent.IsFaulted)
                            {
                                // A faulted task wraps its error in an AggregateException; only
                                // the first inner exception is shown.
                                AdvMessageBox.Show(antecedent.Exception.InnerExceptions.FirstOrDefault(), "Error", AdvMessageBoxIcon.Error, suppressError: false);
                            }
                            else if (antecedent.Result)
                            {
                                AdvMessageBox.Show("Test connection succeeded.", "Info", AdvMessageBoxIcon.Info);
                            }
                            else
                            {
                                AdvMessageBox.Show("Invalid User Name or Password.", "Error", AdvMessageBoxIcon.Error);
                            }
                        }
                        catch (Exception ex)
                        {
                            AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
                        }
                    }));
                });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnRefreshNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Requires all three fields and a finished load. The synchronization starts only
                // after the values have been saved.
                if (!ValidateAndSaveSettings(true))
                {
                    return;
                }
                // Only exceptions raised before this call returns reach the catch below.
                DACommon.CurrentObject.SyncEngine.SynchronizeAsync(DAEIOBoard.SyncEngineRunMode.FullLoadRequired);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns false without saving when a required field is blank or LoadData has not
        /// finished. Otherwise it trims and stores all three values. The server box already holds
        /// the corrected address, because ValidateSettings rewrites it first.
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

            DASettings.WebServiceAddress = textBoxServer.Text.Trim();
            DASettings.AdminUserName = textBoxAdminUsername.Text.Trim();
            DASettings.AdminPassword = textBoxAdminPassword.Password.Trim();
            return true;
        }

        public void LoadData()
        {
            // Cleared first, so a save that runs while the boxes are being filled is refused.
            IsDataLoaded = false;
            try
            {
                // Stored addresses are shown in corrected form, but the corrected form is only
                // stored at the next save.
                var address = CorrectingWebAddress(DASettings.WebServiceAddress);
                textBoxServer.Text = address;
                textBoxAdminUsername.Text = DASettings.AdminUserName;
                textBoxAdminPassword.Password = DASettings.AdminPassword;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
            finally
            {
                // Set in finally, so the page can still save after a failed load.
                IsDataLoaded = true;
            }
        }

        private bool ValidateSettings(bool checkRequiredFields = true)
        {
            var address = CorrectingWebAddress(textBoxServer.Text);
            if (!string.Equals(address, textBoxServer.Text, StringComparison.InvariantCultureIgnoreCase))
            {
                textBoxServer.Text = address;
            }

            // The checks run in box order and stop at the first blank box, which gets the focus; a
            // whitespace-only value counts as blank.
            if (checkRequiredFields && string.IsNullOrWhiteSpace(textBoxServer.Text))
            {
                AdvMessageBox.Show("Server is required", "Info", AdvMessageBoxIcon.Info);
                SetElementFocus(textBoxServer);
                return false;
            }

            if (checkRequiredFields && string.IsNullOrWhiteSpace(textBoxAdminUsername.Text))
            {
                AdvMessageBox.Show("Username is required.", "Info", AdvMessageBoxIcon.Info);
                SetElementFocus(textBoxAdminUsername);
                return false;
            }

            if (checkRequiredFields && string.IsNullOrWhiteSpace(textBoxAdminPassword.Password))
            {
                AdvMessageBox.Show("Password is required.", "Info", AdvMessageBoxIcon.Info);
                SetElementFocus(textBoxAdminPassword);
                return false;
            }

            return true;
        }

        public static string CorrectingWebAddress(string webAddress, string defaultServerName = "")
        {
            if (string.IsNullOrWhiteSpace(webAddress))
            {
                return defaultServerName;
            }

            // Lower-casing first makes the suffix removal case-insensitive. The invariant culture
            // keeps host names the same on every locale.
            webAddress = webAddress.Trim().ToLowerInvariant().Replace("webservice/service.asmx", "");

            if (webAddress.EndsWith("/"))
            {
                webAddress = webAddress.Remove(webAddress.Length - 1);
            }

            if (!webAddress.StartsWith("http://") && !webAddress.StartsWith("https://"))
            {
                webAddress = "http://" + webAddress;
            }

            webAddress = ConvertOldWebAddress(webAddress);

            return webAddress;
        }

        /// <summary>
        /// An address that matches the legacy host patterns is replaced by one fixed https address,
        /// whatever its path. The two excluded test hosts pass through unchanged, and so does every
        /// other address.
        /// </summary>
        private static string ConvertOldWebAddress(string webAddr)
        {
            var webAddress = webAddr;
            if (!string.IsNullOrWhiteSpace(webAddr))
            {
                if (webAddr.ToLower().Contains("://legacyboard.example") || webAddr.ToLower().Contains("www.legacyboard.example"))
                {
                    if (!webAddr.ToLower().Contains("v10test.legacyboard.example") && !webAddr.ToLower().Contains("v10staging.legacyboard.example"))
                    {
                        webAddress = "https://cloud.workplace.example";
                    }
                }
            }

            return webAddress;
        }

        private void SetElementFocus(TextBox textbox)
        {
            // Queued at Input priority, so the focus change happens after the current handler has
            // returned. SelectAll highlights the content, so the next input replaces it.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                textbox.Focus();
                textbox.SelectAll();
                System.Windows.Input.Keyboard.Focus(textbox);
            }));
        }

        /// <summary>
        /// PasswordBox is not a TextBox, so it needs its own overload; it gets the same queued
        /// focus and select-all.
        /// </summary>
        private void SetElementFocus(PasswordBox passwordbox)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                passwordbox.Focus();
                passwordbox.SelectAll();
                System.Windows.Input.Keyboard.Focus(passwordbox);
            }));
        }
    }
}
