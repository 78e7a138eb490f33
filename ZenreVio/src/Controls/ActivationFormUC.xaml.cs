/*
 * Drives a full-screen form with two flows: checking an admin password before opening the settings
 * view, and activating the application or starting a trial through an InstallationSession. The
 * registration constructor creates a BackgroundWorker and shows a choice screen.
 * ActivationButton_Click then sets formType to Activation or Trial and shows key entry, and
 * btnContinue_Click (also reached from the keypad's Enter key) starts the worker.
 * BwActivator_DoWork makes the session calls off the UI thread, and BwActivator_RunWorkerCompleted
 * uses the outcome to show a message, close the window or reopen input. The public isValid flag
 * becomes true only after a successful activation.
 */
#region Using

using EBInstaller;
using ZenreVio.Keyboards;
using HelperLibrary;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DASettings = DAEIOBoard.DASettings;
using SysProcess = System.Diagnostics.Process;

#endregion

namespace ZenreVio.Controls
{
    public partial class ActivationFormUC
    {
        /// <summary>
        /// Selects which flow the form runs. Invalid stays until a constructor sets a real value,
        /// and the Registration flow switches to Activation or Trial once the user picks a button.
        /// </summary>
        public enum FormType
        {
            Invalid = -1,

            AdminPassword,
            Registration,
            Activation,
            Trial
        }

        #region Fields

        FormType formType = FormType.Invalid;

        InstallationSession instSess = null;
        Version version = null;

        /// <summary>
        /// Counts finished worker runs. DoWork increments it in a finally block, so failed runs
        /// count too, and an expired trial in RunWorkerCompleted decrements it again.
        /// </summary>
        int tryCount = 0;

        /// <summary>
        /// Set only by the trial path of DoWork and null for activation; a null or non-positive
        /// value is treated as an expired trial.
        /// </summary>
        int? trialDaysLeft = null;

        /// <summary>
        /// Created only by the registration constructor.
        /// </summary>
        readonly BackgroundWorker bwActivator;

        /// <summary>
        /// Meant to be read after the window closes: true only after a successful activation, and
        /// BtnExit_Click sets it false.
        /// </summary>
        public bool isValid = false;
        public bool IsAdminPassword { get => formType == FormType.AdminPassword; }

        #endregion

        public ActivationFormUC()
        {
            InitializeComponent();

            // Sizes the layout once for the current screen before subscribing, so the first layout
            // does not wait for a display change.
            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            // The static SystemEvents event keeps this control referenced until
            // OnShowingNewUserControl removes the handler.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            ContentGrid.Width = SystemParameters.PrimaryScreenWidth;
            // Content takes the full width and two-thirds of the height; on a 1920x1080 screen
            // that is 1920 by 712.8.
            ContentGrid.Height = SystemParameters.PrimaryScreenHeight * 0.66;
            ContentViewbox.Width = SystemParameters.PrimaryScreenWidth;
            ContentViewbox.Height = SystemParameters.PrimaryScreenHeight * 0.66;

            // Landscape screens get a smaller left margin on the loading icon than portrait ones
            // (250 versus 450).
            if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
                LoadingIcon.Margin = new Thickness(250, 0, 0, 0);
            else
                LoadingIcon.Margin = new Thickness(450, 0, 0, 0);
        }

        #region Construct

        /// <summary>
        /// Registration/Trial constructor
        /// </summary>
        /// <param name="ISess"></param>
        /// <param name="CurrVer"></param>
        public ActivationFormUC(InstallationSession ISess, Version CurrVer)
            : this()
        {
            // Starts on the choice screen; ActivationButton_Click sets the concrete Activation or
            // Trial type later.
            formType = FormType.Registration;
            instSess = ISess;
            version = CurrVer;

            bwActivator = new BackgroundWorker();
            bwActivator.DoWork += new DoWorkEventHandler(BwActivator_DoWork);
            bwActivator.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BwActivator_RunWorkerCompleted);
            // Lets DoWork end a run early with e.Cancel when CancellationPending is set.
            bwActivator.WorkerSupportsCancellation = true;

            HeaderText.Text = "Sytaria Emergency Mustering Activation";
            // Appends major.minor.build of the running assembly to the version text already set in
            // markup.
            VersionText.Text += Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            
            // Moves the content into the second grid row and keeps it to a single row.
            Grid.SetRow(ContentViewbox, 1);
            Grid.SetRowSpan(ContentViewbox, 1);

            // The initial state shows only the activate/trial choice, its note, exit, breadcrumb
            // and footer; key entry stays hidden until a choice is made.
            CancelAndContinueButtons.Visibility = Visibility.Hidden;
            Keypad.Visibility = Visibility.Hidden;
            InputText.Visibility = Visibility.Hidden;
            NoteTextActivation.Visibility = Visibility.Visible;
            btnExit.Visibility = Visibility.Visible;
            ActivationButtons.Visibility = Visibility.Visible;
            BreadCrumbHeader.Visibility = Visibility.Visible;
            Footer.Visibility = Visibility.Visible;
            
            textBoxInput.Width = 197;
        }

        /// <summary>
        /// AdminPassword constructor
        /// </summary>
        /// <param name="e"></param>
        public ActivationFormUC(ControlsEventArgs.ControlEventArgs e)
            : this()
        {
            formType = FormType.AdminPassword;
            // Keeps the navigation arguments; btnContinue_Click later reads
            // ParentControlEventArgs.ItemName to decide how far back to go.
            ControlEventArgs = e;
        }

        #endregion

        #region Events

        private void ActivationFormUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                textBoxInput.Focus();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        public override void OnShowingNewUserControl(ControlsEventArgs.ControlEventArgs newUserControlEventArgs)
        {
            try
            {
                base.OnShowingNewUserControl(newUserControlEventArgs);
                // Detaches the display-change handler when navigating away.
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);

            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, false);
            }
        }

        private void BwActivator_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Activation marks the install in use, starts the session with the trimmed key,
                // then records Activated and saves to the registry; any exception becomes e.Error
                // for RunWorkerCompleted.
                if (formType == FormType.Activation)
                {
                    instSess.UpdateInstallStatusUsingMAC(InstallStatus.InUse);

                    // StartSession runs on the UI thread through Dispatcher.Invoke because it
                    // reads textBoxInput, which belongs to that thread; an exception thrown inside
                    // is rethrown here and fails the run.
                    Dispatcher.Invoke(new Action(() => instSess.StartSession(textBoxInput.Text.Trim(), version)));

                    // Checked between starting the session and writing Activated, so a cancelled
                    // run does not reach the registry save.
                    if (bwActivator.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    instSess.UpdateInstallStatus(InstallStatus.Activated);
                    instSess.SaveInstallationInfoToRegistry();
                }
                else if (formType == FormType.Trial)
                {
                    // The trial session is inserted or updated on the UI thread for the same
                    // reason, then the remaining days are read back for the completion handler.
                    Dispatcher.Invoke(() => instSess.InsertUpdateTrialSession(version, textBoxInput.Text.Trim()));

                    trialDaysLeft = instSess.GetTrialDaysLeft();
                }

                if (bwActivator.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
            }
            finally
            {
                // Runs on success, failure and cancellation alike.
                tryCount++;
            }
        }

        /// <summary>
        /// Declared async void so it can wait before closing the window; BackgroundWorker raises
        /// this on the thread that started it, so controls are touched directly.
        /// </summary>
        private async void BwActivator_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                LoadingIcon.Visibility = Visibility.Hidden;

                // Any exception from DoWork lands here: input is re-enabled, refocused and an
                // error message shown.
                if (e.Error != null)
                {
                    textBoxInput.IsEnabled = true;
                    SubmitButtons.IsEnabled = true;
                    Keypad.IsEnabled = true;
                    textBoxInput.Focus();

                    if (tryCount < 0)
                    {
                        MessageText.Visibility = Visibility.Visible;
                        MessageText.Text = "You reached the maximum number of tries and the application will be closed";

                        bwActivator.Dispose();
                        await System.Threading.Tasks.Task.Delay(3000);
                        Window.GetWindow(this).Close();
                    }
                    else
                    {
                        MessageText.Visibility = Visibility.Visible;
                        MessageText.Text = "Your code is not valid. Please make sure you entered the correct code.";
                    }
                }
                else
                {
                    // With no error, Activation shows success in green, sets isValid and closes
                    // the window after 2 seconds.
                    if (formType == FormType.Activation)
                    {
                        MessageText.Visibility = Visibility.Visible;
                        MessageText.Text = "Registered Successfully";
                        MessageText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#7DC242"));
                        isValid = true;

                        bwActivator.Dispose();
                        await System.Threading.Tasks.Task.Delay(2000);
                        Window.GetWindow(this).Close();
                    }
                    else
                    {
                        // A positive day count, such as 14, shows the expiry message and closes
                        // after 2 seconds; null or 0 means the trial has run out.
                        if (trialDaysLeft.HasValue && trialDaysLeft.Value > 0)
                        {
                            MessageText.Visibility = Visibility.Visible;
                            MessageText.Text = $"Trial started successfully and will expire in {trialDaysLeft.Value} day(s)";
                            MessageText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#7DC242"));

                            bwActivator.Dispose();
                            await System.Threading.Tasks.Task.Delay(2000);
                            Window.GetWindow(this).Close();
                        }
                        else
                        {
                            IsEnabled = true;
                            // Re-enables the input that btnContinue_Click disabled, so the user
                            // can enter another code or cancel.
                            textBoxInput.IsEnabled = true;
                            SubmitButtons.IsEnabled = true;
                            Keypad.IsEnabled = true;
                            // Undoes the increment DoWork made, so an expired trial does not use
                            // up a try, and the expired-trial text replaces the message.
                            tryCount--;
                            MessageText.Visibility = Visibility.Collapsed;
                            ExpiredTrialText.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, false);
            }
        }

        /// <summary>
        /// Maps on-screen keypad keys onto the input box: Clear empties it, Backspace and character
        /// keys focus the box then go through ProcessInput, and Enter acts as the Continue button.
        /// </summary>
        private void KeypadUC_ButtonClick(object sender, KeyboardKeyEventArgs e)
        {
            try
            {
                switch (e.CustomKey)
                {
                    case KeyboardCustomKeys.Clear:
                        textBoxInput.Clear();
                        break;

                    case KeyboardCustomKeys.Backspace:
                        if (!textBoxInput.IsFocused)
                            textBoxInput.Focus();

                        ProcessInput(System.Windows.Input.Key.Back);
                        break;

                    case KeyboardCustomKeys.Enter:
                        btnContinue_Click(this, new RoutedEventArgs());
                        break;

                    default:
                        if (!string.IsNullOrEmpty(e.Text))
                        {
                            if (!textBoxInput.IsFocused)
                                textBoxInput.Focus();

                            ProcessInput(e.Text);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        private void ActivationButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's Name picks the flow; any other sender leaves formType unchanged
            // but still switches to the key-entry screen.
            if (((System.Windows.Controls.Button)sender).Name == "btnActivate")
            {
                formType = FormType.Activation;
            }
            else if (((System.Windows.Controls.Button)sender).Name == "btnTrial")
            {
                formType = FormType.Trial;
            }

            HeaderText.Text = "Enter Activation Key";
            ActivationButtons.Visibility = Visibility.Hidden;
            NoteTextActivation.Visibility = Visibility.Hidden;
            btnExit.Visibility = Visibility.Hidden;
            
            InputText.Visibility = Visibility.Visible;
            Keypad.Visibility = Visibility.Visible;
            NoteTextActivationKey.Visibility = Visibility.Visible;
            CancelAndContinueButtons.Visibility = Visibility.Visible;
            MessageText.Visibility = Visibility.Hidden;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // AdminPassword steps back one breadcrumb. The activation flows return to the choice
            // screen, leaving formType as Activation or Trial until the next choice.
            switch (formType)
            {
                case FormType.AdminPassword:
                    try
                    {
                        MainWindow.BackBreadCrumb(1); //back crumb items count is 1
                    }
                    catch (Exception ex)
                    {
                        AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, false);
                    }
                    break;

                case FormType.Registration:
                case FormType.Activation:
                case FormType.Trial:
                    HeaderText.Text = "Sytaria Emergency Mustering Activation";
                    InputText.Visibility = Visibility.Hidden;
                    Keypad.Visibility = Visibility.Hidden;
                    NoteTextActivationKey.Visibility = Visibility.Hidden;
                    CancelAndContinueButtons.Visibility = Visibility.Hidden;
                    ActivationButtons.Visibility = Visibility.Visible;
                    NoteTextActivation.Visibility = Visibility.Visible;
                    btnExit.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            if (formType == FormType.AdminPassword)
            {
                // The typed text is compared exactly, without trimming; when the stored setting is
                // empty, a fixed default is expected instead.
                if (textBoxInput.Text != (DASettings.SettingsAdminPassword == "" ? "ADMIN_PASSWORD_PLACEHOLDER" : DASettings.SettingsAdminPassword))
                {
                    MessageText.Visibility = Visibility.Visible;
                    textBoxInput.Focus();
                }
                else
                {
                    // A correct password clears the shared InputLocked flag that
                    // LockMusteringUC.LoadData sets, then opens Settings.
                    DASettings.InputLocked = false;

                    // Coming from the LOCK screen the breadcrumb goes back two items, otherwise
                    // one; either way Settings opens with these arguments as parent.
                    if (ControlEventArgs.ParentControlEventArgs.ItemName == "LOCK")
                    {
                        MainWindow.BackBreadCrumb(2); //back crumb items count is 2
                        LoadForm.LoadContainAreaUC(new ControlsEventArgs.ControlEventArgs(Views.Settings, ControlEventArgs));
                    }
                    else
                    {
                        MainWindow.BackBreadCrumb(1); //back crumb items count is 1
                        LoadForm.LoadContainAreaUC(new ControlsEventArgs.ControlEventArgs(Views.Settings, ControlEventArgs));
                    }
                }
            }
            else
            {
                // Registry access is checked first because a successful activation ends in
                // SaveInstallationInfoToRegistry.
                if (!instSess.CanWriteToRegistry())
                {
                    AdvMessageBox.Show("You do not have permission to activate the application, please run the application as Admin.", "Error", AdvMessageBoxIcon.Error); 
                    return;
                }

                // The trimmed text is written back so DoWork sees the same value; a blank entry
                // only refocuses the box.
                textBoxInput.Text = textBoxInput.Text.Trim();

                if (textBoxInput.Text.Length == 0)
                {
                    textBoxInput.Focus();
                }
                else if (!bwActivator.IsBusy)
                {
                    // Locks input and shows the loading icon until RunWorkerCompleted re-enables
                    // it or closes the window.
                    Dispatcher.Invoke(() =>
                        {
                            LoadingIcon.Visibility = Visibility.Visible;
                            textBoxInput.IsEnabled = false;
                            SubmitButtons.IsEnabled = false;
                            Keypad.IsEnabled = false;
                        }
                    );

                    bwActivator.RunWorkerAsync();
                }
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            SysProcess.Start(e.Uri.AbsoluteUri); 
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            // Disposes the worker and reports not valid before closing the hosting window.
            bwActivator.Dispose();
            isValid = false;
            Window.GetWindow(this).Close();
        }
        #endregion
    }
}
