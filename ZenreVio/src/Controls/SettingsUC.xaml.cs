/*
 * Shows the settings screen, copying values from the static DASettings store into text boxes,
 * password boxes and toggle buttons, and writing them back after range checks. LoadData fills the
 * controls, ValidateSettings corrects or rejects the input, and ValidateAndSaveSettings stores it.
 * HandleControls then enables or disables dependent controls from the toggles and from the state
 * of the shared sync engine. Most navigation buttons save first and refuse to leave when
 * validation fails. On-screen keypad and keyboard callbacks write single settings straight to
 * DASettings. When the screen is left, it unhooks its event handlers, saves without required-field
 * checks, and starts a full sync if the saved server or credentials differ from the ones the sync
 * engine holds.
 */
using DAEIOBoard;
using ZenreVio.ControlsEventArgs;
using HelperLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZenreVio.Controls
{
	public partial class SettingsUC : BaseControl
	{
		#region Members:

		/// <summary>
		/// Backing field for TestConnectionIsBusy; HandleControls reads it directly to enable or
		/// disable the test-connection button.
		/// </summary>
		bool testConnectionIsBusy;

		public bool TestConnectionIsBusy
		{
			get { return testConnectionIsBusy; }
			// The value is compared first, so HandleControls runs only on a real change.
			// Dispatcher.Invoke lets the property be set from any thread, which the
			// test-connection continuation relies on.
			set
			{
				if(testConnectionIsBusy != value)
				{
					testConnectionIsBusy = value;
					Dispatcher.Invoke(HandleControls);
				}
			}
		}

		/// <summary>
		/// False while LoadData copies settings into the controls, so toggle handlers raised during
		/// loading return early instead of saving half-loaded values. ValidateAndSaveSettings also
		/// refuses to store anything while it is false.
		/// </summary>
		protected bool IsDataLoaded
		{
			get;
			set;
		}

		#endregion



		#region Constructors:

		public SettingsUC()
		{
			InitializeComponent();

			// These subscriptions are on a shared engine object and on a static system event, so
			// they outlive this control. OnShowingNewUserControl removes all three.
			DACommon.CurrentObject.SyncEngine.ProgressChanged += SyncEngine_ProgressChanged;
			DACommon.CurrentObject.SyncEngine.SynchronizationCompleted += SyncEngine_SynchronizationCompleted;

			// Sizes the layout once for the current screen before subscribing, since the event
			// only fires on later display changes.
			SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
			SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
		}

		/// <summary>
		/// Runs the parameterless constructor first, so the subscriptions are in place before the
		/// navigation arguments are stored.
		/// </summary>
		public SettingsUC(ControlEventArgs e) : this()
		{
			ControlEventArgs = e;
		}

		#endregion



		#region Event Handlers:

		/// <summary>
		/// The sync engine can raise this from a worker thread, so the control update is marshalled
		/// with Dispatcher.Invoke. The IsInitialized check skips events that arrive before the XAML
		/// elements exist.
		/// </summary>
		void SyncEngine_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			try
			{
				if(!IsInitialized) return;
				Dispatcher.Invoke(HandleControls);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Re-enables the sync-now button after a sync ends, because HandleControls reads the
		/// engine's IsBusy flag.
		/// </summary>
		void SyncEngine_SynchronizationCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				if(!IsInitialized) return;
				Dispatcher.Invoke(HandleControls);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			try
			{
				// Only landscape resizes the general section; in portrait the section keeps
				// whatever width it already had. For example, a 1920-wide screen gives a width of
				// 768.
				if(SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight) // Landscape.
					GeneralSection.Width = SystemParameters.PrimaryScreenWidth * 0.4; // 40% of the width of the screen, when in Landscape mode.

				// Keeps the buttons grid slightly narrower than the screen; for example, 1920 /
				// 1.02 is about 1882.
				ButtonsGrid.Width = SystemParameters.PrimaryScreenWidth / 1.02;
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
		{
			base.OnShowingNewUserControl(newUserControlEventArgs);

			// Handlers are detached before saving, so no sync callback reaches this control once
			// it is being replaced.
			SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
			DACommon.CurrentObject.SyncEngine.ProgressChanged -= SyncEngine_ProgressChanged;
			DACommon.CurrentObject.SyncEngine.SynchronizationCompleted -= SyncEngine_SynchronizationCompleted;

			// Saves without required-field checks, so leaving the screen never stops on a missing
			// server, username or password. Values that fail the group or location checks are not
			// saved.
			if(IsDataLoaded)
				ValidateAndSaveSettings(false);

			// Starts a full sync only when the saved connection differs from the engine's current
			// server, username or password, and only if all three saved values are non-empty.
			if((DACommon.CurrentObject.SyncEngine.CurrentServer != DASettings.WebServiceAddress)
				|| DACommon.CurrentObject.SyncEngine.CurrentUsername != DASettings.AdminUserName
				|| DACommon.CurrentObject.SyncEngine.CurrentPassword != DASettings.AdminPassword)
			{
				if(!string.IsNullOrEmpty(DASettings.WebServiceAddress)
					&& !string.IsNullOrEmpty(DASettings.AdminUserName)
					&& !string.IsNullOrEmpty(DASettings.AdminPassword))
				{
					DACommon.CurrentObject.SyncEngine.SynchronizeAsync(SyncEngineRunMode.Full);
				}
			}
		}

		#endregion



		#region Functions:

		/// <summary>
		/// Called from the Loaded handler. IsDataLoaded is set to true in the finally block, so an
		/// error in the middle still leaves the screen able to save.
		/// </summary>
		public void LoadData()
		{
			IsDataLoaded = false;

			try
			{
				textBoxServer.Text = DASettings.WebServiceAddress;
				textBoxAdminUsername.Text = DASettings.AdminUserName;
				textBoxAdminPassword.Password = DASettings.AdminPassword;
				textBoxSyncPeriod.Text = DASettings.AutoSynchPeriodInSeconds.ToString();
				// The setting is kept in milliseconds but shown in seconds; the division is
				// integer division, so 15500 ms shows as 15.
				textBoxInactivityTimeBeforeUpdateSeconds.Text = (DASettings.AutoUpdateInactivityTimeInMilliseconds / 1000).ToString();
				textBoxConnectionCheckPeriod.Text = DASettings.ConnectionCheckPeriod.ToString();
				textBoxNumOfColumnsInMiniView.Text = DASettings.NumOfColumnsInMiniView.ToString();
				textBoxStatusBoardFontSize.Text = DASettings.StatusBoardFontSize.ToString();
				textBoxSettingsAdminPassword.Password = DASettings.SettingsAdminPassword;
				
				btnEnableAutoSync.Value = DASettings.EnableAutoSynch;
				// Auto-update is shown on only when auto-sync is also on, matching the rule
				// ValidateAndSaveSettings keeps when storing it.
				btnEnableAutoUpdate.Value = (DASettings.EnableAutoUpdate && DASettings.EnableAutoSynch);
				btnIncludeGuests.Value = DASettings.ShowGuests;
				btnEnableLog.Value = DASettings.EnableLog;
				btnShowTitleBar.Value = DASettings.ShowTitleBar;
				btnRollCallStartPromptUser.Value = DASettings.PromptUserOnRollCallStartUp;
				btnEnableTouchScreenKeyboard.Value = DASettings.EnableTouchScreenKeyboard;
				btnRequireSettingsPassword.Value = DASettings.RequireSettingsAdminPassword;
				btnShowStatusColor.Value = DASettings.ShowStatusColor;
				btnValidateUserLoginAgainstUserPINOnly.Value = DASettings.ValidateUserLoginAgainstUserPINOnly;

				btnSetGroupTo.Value = DASettings.SetGroupTo;
				// Group and location lists are queried only when their toggle is on; the toggle
				// handlers load them later when switched on.
				if(btnSetGroupTo.Value) LoadGroups();

				btnSetLocationTo.Value = DASettings.SetLocationTo;
				if(btnSetLocationTo.Value) LoadLocations();

				HandleControls();
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
			finally
			{
				IsDataLoaded = true;
			}
		}

		/// <summary>
		/// Recomputes enabled states from the toggles, the busy flag and the sync engine. It may
		/// run on any call to the dispatcher, so it only reads state and sets control properties.
		/// </summary>
		void HandleControls()
		{
			textBoxSyncPeriod.IsEnabled = btnEnableAutoSync.Value;
			textBoxInactivityTimeBeforeUpdateSeconds.IsEnabled = btnEnableAutoUpdate.Value;
			textBoxSettingsAdminPassword.IsEnabled = btnRequireSettingsPassword.Value;
			btnTestConnection.IsEnabled = !testConnectionIsBusy;
			btnSyncNow.IsEnabled = !DACommon.CurrentObject.SyncEngine.IsBusy;
			// The auto-update toggle is reset from the stored settings, not from the pending
			// toggle value. Callers must therefore store DASettings.EnableAutoUpdate before
			// calling this, or the toggle snaps back to its old state.
			btnEnableAutoUpdate.Value = (DASettings.EnableAutoUpdate && DASettings.EnableAutoSynch);
			btnEnableAutoUpdate.IsEnabled = btnEnableAutoSync.Value;
			cmbGroupList.IsEnabled = btnSetGroupTo.Value;
			cmbLocationList.IsEnabled = btnSetLocationTo.Value;
		}

		/// <summary>
		/// Focus is queued at Input priority rather than set at once, so it takes effect after the
		/// current handler, such as the message box shown during validation, has finished.
		/// </summary>
		void SetElementFocus(TextBox textbox)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(delegate()
			{
				textbox.Focus();
				textbox.SelectAll();
				Keyboard.Focus(textbox);
			}));
		}

		/// <summary>
		/// PasswordBox overload of the same deferred focus-and-select logic.
		/// </summary>
		void SetElementFocus(PasswordBox passwordbox)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(delegate()
			{
				passwordbox.Focus();
				passwordbox.SelectAll();
				Keyboard.Focus(passwordbox);
			}));
		}

		/// <summary>
		/// Corrects the numeric text boxes in place as a side effect, even when it later returns
		/// false. Unparsable text reverts to the stored value, and values out of range are clamped
		/// to the limit they cross. The inactivity time is the exception: any value outside 10..999
		/// reverts to the stored value instead of being clamped.
		/// </summary>
		bool ValidateSettings(bool checkRequiredFields = true)
		{
			int intValue;
			if(!int.TryParse(textBoxSyncPeriod.Text.Trim(), out intValue))
				textBoxSyncPeriod.Text = DASettings.AutoSynchPeriodInSeconds.ToString();
			else if(intValue < 10)
				textBoxSyncPeriod.Text = "10";

			if(!int.TryParse(textBoxInactivityTimeBeforeUpdateSeconds.Text.Trim(), out intValue))
				textBoxInactivityTimeBeforeUpdateSeconds.Text = (DASettings.AutoUpdateInactivityTimeInMilliseconds / 1000).ToString();
			else if(intValue < 10 || intValue > 999)
				textBoxInactivityTimeBeforeUpdateSeconds.Text = (DASettings.AutoUpdateInactivityTimeInMilliseconds / 1000).ToString();

			// Columns are clamped into 1..10; for example, 0 becomes "1" and 15 becomes "10".
			if(!int.TryParse(textBoxNumOfColumnsInMiniView.Text.Trim(), out intValue))
				textBoxNumOfColumnsInMiniView.Text = DASettings.NumOfColumnsInMiniView.ToString();
			else if(intValue < 1)
				textBoxNumOfColumnsInMiniView.Text = "1";
			else if(intValue > 10)
				textBoxNumOfColumnsInMiniView.Text = "10";

			// Font size is clamped into 1..72, the same range the keypad for this field offers.
			if(!int.TryParse(textBoxStatusBoardFontSize.Text.Trim(), out intValue))
				textBoxStatusBoardFontSize.Text = DASettings.StatusBoardFontSize.ToString();
			else if(intValue < 1)
				textBoxStatusBoardFontSize.Text = "1";
			else if(intValue > 72)
				textBoxStatusBoardFontSize.Text = "72";

			// Only a lower bound of 3 is applied here, while the keypad for this field limits
			// input to 3..99.
			if(!int.TryParse(textBoxConnectionCheckPeriod.Text.Trim(), out intValue))
				textBoxConnectionCheckPeriod.Text = DASettings.ConnectionCheckPeriod.ToString();
			else if(intValue < 3)
				textBoxConnectionCheckPeriod.Text = "3";

			if(!int.TryParse(textBoxSyncPeriod.Text.Trim(), out intValue))
				textBoxSyncPeriod.Text = DASettings.AutoSynchPeriodInSeconds.ToString();
			else if(intValue < 10)
				textBoxSyncPeriod.Text = "10";


			// The comparison ignores case, so text that differs from the corrected address only in
			// letter case is left as typed.
			string webAddress = CorrectingWebAddress(textBoxServer.Text);
			if(!string.Equals(webAddress, textBoxServer.Text, StringComparison.InvariantCultureIgnoreCase))
				textBoxServer.Text = webAddress;


			// Server, username, password and settings password are checked only when
			// checkRequiredFields is true. Each failure shows a message, moves focus to the field
			// and stops at the first problem.
			if(checkRequiredFields && string.IsNullOrWhiteSpace(textBoxServer.Text))
			{
				AdvMessageBox.Show("Server is required", "Info", AdvMessageBoxIcon.Info);
				SetElementFocus(textBoxServer);
				return false;
			}

			if(checkRequiredFields && string.IsNullOrWhiteSpace(textBoxAdminUsername.Text))
			{
				AdvMessageBox.Show("Username is required.", "Info", AdvMessageBoxIcon.Info);
				SetElementFocus(textBoxAdminUsername);
				return false;
			}

			if(checkRequiredFields && string.IsNullOrWhiteSpace(textBoxAdminPassword.Password))
			{
				AdvMessageBox.Show("Password is required.", "Info", AdvMessageBoxIcon.Info);
				SetElementFocus(textBoxAdminPassword);
				return false;
			}
			if(checkRequiredFields && btnRequireSettingsPassword.Value && string.IsNullOrWhiteSpace(textBoxSettingsAdminPassword.Password))
			{
				AdvMessageBox.Show("You must either set or disable the password for Settings access.", "Info", AdvMessageBoxIcon.Info);
				SetElementFocus(textBoxSettingsAdminPassword);
				return false;
			}

			// Unlike the required fields, the group and location checks always run. A null
			// selection or an id of 0 fails even when saving with checkRequiredFields false.
			if(btnSetGroupTo.Value)
			{
				if(cmbGroupList.SelectedValue == null || (int)cmbGroupList.SelectedValue == 0)
				{
					AdvMessageBox.Show("A Group must be selected. Toggle the 'Set Group to' setting to 'Off' or select a Group from the dropdown.", "Info", AdvMessageBoxIcon.Info);
					return false;
				}
			}

			if(btnSetLocationTo.Value)
			{
				if(cmbLocationList.SelectedValue == null || (int)cmbLocationList.SelectedValue == 0)
				{
					AdvMessageBox.Show("A Location must be selected. Toggle the 'Set Status Location to' setting to 'Off' or select a Location from the dropdown.", "Info", AdvMessageBoxIcon.Info);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Validation runs before the IsDataLoaded check, so text-box corrections still happen even
		/// when nothing is saved. A false result means no setting was written.
		/// </summary>
		bool ValidateAndSaveSettings(bool checkRequiredFields = true)
		{
			if(!ValidateSettings(checkRequiredFields)) return false;

			if(!IsDataLoaded) return false;

			DASettings.WebServiceAddress = textBoxServer.Text.Trim();
			DASettings.AdminUserName = textBoxAdminUsername.Text.Trim();
			// Both passwords are stored trimmed, so leading or trailing spaces never reach the
			// settings.
			DASettings.AdminPassword = textBoxAdminPassword.Password.Trim();
			DASettings.SettingsAdminPassword = textBoxSettingsAdminPassword.Password.Trim();
			DASettings.EnableAutoSynch = btnEnableAutoSync.Value;
			// Auto-update is stored as on only when auto-sync is also on.
			DASettings.EnableAutoUpdate = (btnEnableAutoUpdate.Value && btnEnableAutoSync.Value);
			DASettings.ShowGuests = btnIncludeGuests.Value;
			DASettings.EnableLog = btnEnableLog.Value;
			DASettings.ShowTitleBar = btnShowTitleBar.Value;
			DASettings.PromptUserOnRollCallStartUp = btnRollCallStartPromptUser.Value;
			DASettings.EnableTouchScreenKeyboard = btnEnableTouchScreenKeyboard.Value;
			DASettings.RequireSettingsAdminPassword = btnRequireSettingsPassword.Value;

			int intValue;
			// Parsing falls back to the current stored value. After ValidateSettings has run, the
			// text boxes already hold parsable, range-checked numbers.
			DASettings.AutoSynchPeriodInSeconds = (int.TryParse(textBoxSyncPeriod.Text.Trim(), out intValue) ? intValue : DASettings.AutoSynchPeriodInSeconds);
			// Seconds in the text box become milliseconds in the store; for example, 30 is stored
			// as 30000.
			DASettings.AutoUpdateInactivityTimeInMilliseconds = (int.TryParse(textBoxInactivityTimeBeforeUpdateSeconds.Text.Trim(), out intValue) ? intValue * 1000 : DASettings.AutoUpdateInactivityTimeInMilliseconds);
			DASettings.ConnectionCheckPeriod = (int.TryParse(textBoxConnectionCheckPeriod.Text.Trim(), out intValue) ? intValue : DASettings.ConnectionCheckPeriod);
			DASettings.NumOfColumnsInMiniView = (int.TryParse(textBoxNumOfColumnsInMiniView.Text.Trim(), out intValue) ? intValue : DASettings.NumOfColumnsInMiniView);
			DASettings.StatusBoardFontSize = (int.TryParse(textBoxStatusBoardFontSize.Text.Trim(), out intValue) ? intValue : DASettings.StatusBoardFontSize);
			DASettings.ShowStatusColor = btnShowStatusColor.Value;
			DASettings.ValidateUserLoginAgainstUserPINOnly = btnValidateUserLoginAgainstUserPINOnly.Value;

			// Group and location ids are written only when the toggle is on and an item is
			// selected. Otherwise the flag is forced off and the previously stored id is left
			// unchanged.
			if(btnSetGroupTo.Value && cmbGroupList.SelectedIndex >= 0)
			{
				DASettings.SetGroupTo = btnSetGroupTo.Value;
				DASettings.SetGroupToGroupSys = (int)cmbGroupList.SelectedValue;
			}
			else
			{
				DASettings.SetGroupTo = false;
			}

			if(btnSetLocationTo.Value && cmbLocationList.SelectedIndex >= 0)
			{
				DASettings.SetLocationTo = btnSetLocationTo.Value;
				DASettings.SetLocationToLocationSys = (int)cmbLocationList.SelectedValue;
			}
			else
			{
				DASettings.SetLocationTo = false;
			}

			return true;
		}

		#endregion



		#region Form Event Handlers:

		/// <summary>
		/// Resizes again because the control may be created before it is placed on screen. It then
		/// loads values and puts the caret at the end of the server address.
		/// </summary>
		void SettingsUC_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				SystemEvents_DisplaySettingsChanged(this, EventArgs.Empty);

				LoadData();

				textBoxServer.Focus();
				if(textBoxServer.Text.Length > 0)
					textBoxServer.Select(textBoxServer.Text.Length, 0);
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToStringRecursive());
			}
		}

		/// <summary>
		/// Marking the boundary feedback as handled stops WPF from shifting the whole window when a
		/// touch scroll hits the end of the content.
		/// </summary>
		private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
		{
			e.Handled = true;
		}

		private void ScrollViewer_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			Control_ManipulationDelta(sender, e);
		}

		/// <summary>
		/// Uses the full, required-field validation, so with an empty server the toggle changes on
		/// screen but the setting is not stored. When auto-sync ends up on and the engine is idle,
		/// a full sync starts at once.
		/// </summary>
		void btnEnableAutoSync_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if(!IsLoaded || !IsDataLoaded) return;

				if(!ValidateAndSaveSettings()) return;

				// Stored before HandleControls, which reloads the auto-update toggle from this
				// value.
				DASettings.EnableAutoUpdate = (btnEnableAutoSync.Value && btnEnableAutoUpdate.Value);
				HandleControls();
				if(DASettings.EnableAutoSynch && !DACommon.CurrentObject.SyncEngine.IsBusy)
					DACommon.CurrentObject.SyncEngine.SynchronizeAsync(SyncEngineRunMode.Full);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Same ordering as the auto-sync handler: save, store the combined flag, then refresh the
		/// controls.
		/// </summary>
		void btnEnableAutoUpdate_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if(!IsLoaded || !IsDataLoaded) return;

				if(!ValidateAndSaveSettings()) return;

				DASettings.EnableAutoUpdate = (btnEnableAutoUpdate.Value && btnEnableAutoSync.Value);
				HandleControls();
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Applies the change to the hosting window at once, besides storing it.
		/// </summary>
		void btnShowTitleBar_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if(!IsLoaded || !IsDataLoaded) return;

				DASettings.ShowTitleBar = btnShowTitleBar.Value;
				Window win = Window.GetWindow(this);

				if(DASettings.ShowTitleBar)
					win.WindowStyle = WindowStyle.SingleBorderWindow;
				else
				{
					// After the border is removed, the state is set to Normal and then Maximized
					// so that the window is maximized again under the new borderless style.
					win.WindowStyle = WindowStyle.None;
					win.WindowState = WindowState.Normal;
					win.WindowState = WindowState.Maximized;
				}
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Reinitialises logging at once with the new on/off state; the other two arguments are
		/// passed as fixed values.
		/// </summary>
		void btnEnableLog_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if(!IsLoaded || !IsDataLoaded) return;

				DASettings.EnableLog = btnEnableLog.Value;

				EBOfflineData.InitLog(DASettings.EnableLog, 52428800, 5);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		void btnIncludeGuests_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if(!IsLoaded || !IsDataLoaded) return;

				DASettings.ShowGuests = btnIncludeGuests.Value;
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		void btnBootStartup_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if(!IsLoaded || !IsDataLoaded) return;
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		void btnEnableTouchScreenKeyboard_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if(!IsLoaded || !IsDataLoaded) return;

				DASettings.EnableTouchScreenKeyboard = btnEnableTouchScreenKeyboard.Value;
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		void btnRollCallStartPromptUser_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if(!IsLoaded || !IsDataLoaded) return;

				DASettings.PromptUserOnRollCallStartUp = btnRollCallStartPromptUser.Value;
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Saves without required-field checks and ignores the result, so the application shuts
		/// down even if nothing could be saved.
		/// </summary>
		private void btnExitApplication_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ValidateAndSaveSettings(false);

				Application.Current.Shutdown();
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Navigation to the sub-screens needs full validation and passes this screen's own
		/// ControlEventArgs to the next screen.
		/// </summary>
		private void btnRollCallConfig_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(!ValidateAndSaveSettings()) return;

				LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.RollCallProfiles, ControlEventArgs));
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		private void btnCommOptions_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(!ValidateAndSaveSettings()) return;

				LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.CommSettings, ControlEventArgs));
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Validates the input without saving it and tests the values currently typed, not the
		/// stored ones. The busy flag blocks repeated clicks until the test returns.
		/// </summary>
		private void btnTestConnection_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(TestConnectionIsBusy) return;

				if(!ValidateSettings(true)) return;

				string server = CorrectingWebAddress(textBoxServer.Text);
				string username = textBoxAdminUsername.Text.Trim();
				string password = textBoxAdminPassword.Password.Trim();

				TestConnectionIsBusy = true;

				// The authentication call runs on a pool thread. The continuation marshals back to
				// the UI thread, clears the busy flag and reports one of three outcomes: an
				// exception, a success, or rejected credentials.
				System.Threading.Tasks.Task.Factory.StartNew(() => DAServer.TestAuthentication(server, username, password, false))
					.ContinueWith(antecedent =>
						{
							Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(delegate ()
							{
								try
								{
									TestConnectionIsBusy = false;

									if(antecedent.IsFaulted)
										AdvMessageBox.Show(antecedent.Exception.InnerExceptions.FirstOrDefault(), "Error", AdvMessageBoxIcon.Error, false);
									else if(antecedent.Result)
										AdvMessageBox.Show("Test connection succeeded.", "Info", AdvMessageBoxIcon.Info);
									else
										AdvMessageBox.Show("Invalid User Name or Password.", "Error", AdvMessageBoxIcon.Error);
								}
								catch(Exception ex)
								{
									AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
								}
							}));
						});
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// HandleControls runs right after the sync is started, so the sync-now button is disabled
		/// while the engine reports busy. SyncEngine_SynchronizationCompleted enables it again.
		/// </summary>
		private void btnSyncNow_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(!ValidateAndSaveSettings()) return;

				DACommon.CurrentObject.SyncEngine.SynchronizeAsync(SyncEngineRunMode.Full);
				HandleControls();
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Unlike the sub-screen buttons, this passes null instead of its own arguments when
		/// opening the main options screen.
		/// </summary>
		private void btnDone_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(!ValidateAndSaveSettings()) return;

				DACommon.CurrentObject.SyncEngine.SynchronizeAsync(SyncEngineRunMode.Full);

				LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.MainOptions, null));
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Enter acts like the Done button. Other keys return early and are left unhandled for
		/// other handlers.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			try
			{
				base.OnKeyUp(e);

				if(e.Handled) return;

				if(e.Key == Key.Return)
					btnDone_Click(this, new RoutedEventArgs());
				else
					return;

				e.Handled = true;
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToStringRecursive());
			}
		}

		/// <summary>
		/// The keypad callback writes DASettings directly, bypassing ValidateAndSaveSettings; the
		/// 10..999 limits passed to the keypad are its only range check.
		/// </summary>
		private void textBoxSyncPeriod_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				LoadForm.ShowKeypad(ControlEventArgs,
									"Sync Period (Seconds)",
									delegate(int value)
									{
										DASettings.AutoSynchPeriodInSeconds = value;
									},
									sender as TextBox,
									10,
									999);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		private void textBoxInactivityTimeBeforeUpdateSeconds_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				LoadForm.ShowKeypad(ControlEventArgs,
									"Inactive Time (Seconds)",
									delegate(int value)
									{
										// Keypad input is in seconds and is stored in
										// milliseconds.
										DASettings.AutoUpdateInactivityTimeInMilliseconds = value * 1000;
									},
									sender as TextBox,
									10,
									999);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		private void textBoxNumOfColumnsInMiniView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				LoadForm.ShowKeypad(ControlEventArgs,
									"Number of Columns in Mini View",
									delegate(int value)
									{
										DASettings.NumOfColumnsInMiniView = value;
									},
									sender as TextBox,
									1,
									10);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}
		
		private void textBoxConnectionCheckPeriod_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				LoadForm.ShowKeypad(ControlEventArgs,
									"Reconnect After (Seconds)",
									delegate (int value)
									{
										DASettings.ConnectionCheckPeriod = value;
									},
									sender as TextBox,
									3,
									99);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}
		
		private void textBoxStatusBoardFontSize_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				LoadForm.ShowKeypad(ControlEventArgs,
									"Status Board Text Size",
									delegate(int value)
									{
										DASettings.StatusBoardFontSize = value;
									},
									sender as TextBox,
									1,
									72);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Saves first, without required-field checks, so other pending edits are kept before the
		/// keyboard opens. The callback normalises the entered address before storing it.
		/// </summary>
		private void textBoxServer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				ValidateAndSaveSettings(false);

				LoadForm.ShowKeyboard(ControlEventArgs,
									  "Server Address",
									  delegate(string value)
									  {
										  DASettings.WebServiceAddress = CorrectingWebAddress(value);
									  },
									  sender as TextBox,
									  true);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		private void textBoxAdminUsername_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				ValidateAndSaveSettings(false);

				LoadForm.ShowKeyboard(ControlEventArgs,
									  "Username",
									  delegate (string value)
									  {
										  // A null result from the keyboard is stored as an empty
										  // string.
										  DASettings.AdminUserName = (value ?? "");
									  },
									  sender as TextBox,
									  true);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		private void textBoxAdminPassword_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				LoadForm.ShowKeyboard(ControlEventArgs,
									  "Password",
									  delegate (string value)
									  {
										  DASettings.AdminPassword = (value ?? "");
									  },
									  sender as PasswordBox,
									  true);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		public static string CorrectingWebAddress(string webAddress, string defaultServerName = "")
		{
			if(string.IsNullOrWhiteSpace(webAddress))
				return defaultServerName;

			webAddress = webAddress.Trim().ToLowerInvariant().Replace("webservice/service.asmx", "");
			if(webAddress.EndsWith("/"))
				webAddress = webAddress.Remove(webAddress.Length-1);

			if(!webAddress.StartsWith("http://") && !webAddress.StartsWith("https://"))
				webAddress = "http://" + webAddress;

			return webAddress;
		}
		/// <summary>
		/// Switching the toggle on reloads the group list from the local store. Switching it off
		/// only disables the combo box; the stored flag changes on the next save.
		/// </summary>
		private void btnSetGroupTo_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if(!IsLoaded || !IsDataLoaded) return;
				if(btnSetGroupTo.Value) LoadGroups();
				HandleControls();
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		private void btnSetLocationTo_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if(!IsLoaded || !IsDataLoaded) return;
				if(btnSetLocationTo.Value) LoadLocations();
				HandleControls();
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// When the query returns null, the combo box keeps its previous items. Otherwise the
		/// stored group id is reselected.
		/// </summary>
		private void LoadGroups()
		{
			var groups = DACommon.CurrentObject.DALocal.LoadSQL<DAEIOBoard.BasicData.BDGroup>(DACommon.CurrentObject.DALocal.GetGroupsQuery());
			if(groups != null)
			{
				cmbGroupList.ItemsSource = groups;
				cmbGroupList.SelectedValue = DASettings.SetGroupToGroupSys;
			}
		}

		/// <summary>
		/// Same pattern as LoadGroups, for locations and the stored location id.
		/// </summary>
		private void LoadLocations()
		{
			var locations = DACommon.CurrentObject.DALocal.LoadSQL<DAEIOBoard.BasicData.BDLocation>(DACommon.CurrentObject.DALocal.GetLocationsQuery());
			if(locations != null)
			{
				cmbLocationList.ItemsSource = locations;
				cmbLocationList.SelectedValue = DASettings.SetLocationToLocationSys;
			}
		}

		private void textBoxSettingsAdminPassword_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				LoadForm.ShowKeyboard(ControlEventArgs,
									  "Settings Password",
									  delegate (string value)
									  {
										  DASettings.SettingsAdminPassword = (value ?? "");
									  },
									  sender as PasswordBox,
									  true);
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Stores the flag at once and enables the password box to match, without going through
		/// validation.
		/// </summary>
		private void BtnRequireSettingsPassword_ValueChanged(object sender, EventArgs e)
		{
			DASettings.RequireSettingsAdminPassword = btnRequireSettingsPassword.Value;
			textBoxSettingsAdminPassword.IsEnabled = btnRequireSettingsPassword.Value;
		}

		private void BtnShowStatusColor_ValueChanged(object sender, EventArgs e)
		{
			DASettings.ShowStatusColor = btnShowStatusColor.Value;
		}

		private void BtnValidateUserLoginAgainstUserPINOnly_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if(!IsLoaded || !IsDataLoaded) return;

				DASettings.ValidateUserLoginAgainstUserPINOnly = btnValidateUserLoginAgainstUserPINOnly.Value;
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}

		#endregion

		/// <summary>
		/// Needs full validation like the other sub-screen buttons, and passes this screen's
		/// ControlEventArgs on.
		/// </summary>
		private void btnInputOptions_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(!ValidateAndSaveSettings()) return;

				LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.InputSettings, ControlEventArgs));
			}
			catch(Exception ex)
			{
				AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
			}
		}
	}
}
