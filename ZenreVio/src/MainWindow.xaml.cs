/*
 * Hosts the application's main WPF window as a lazily created singleton and drives its background
 * work from five dispatcher timers that tick on the UI thread. While connected, a once-a-second
 * countdown starts server synchronization and, when a newer recommended version exists, downloads
 * an installer that is launched silently once the machine has been idle long enough. While
 * disconnected, a second countdown probes the web service on a background worker until it answers,
 * and the timers are swapped back. Status text flows through a queue of StatusBarMessage entries
 * that a three-second timer drains, falling back to a connection and last-sync summary when the
 * queue is empty. Card data typed as keystrokes and user IDs sent over the app-utility service
 * both end in opening a roll call profile, and static breadcrumb helpers keep the navigation stack
 * that Escape walks back.
 */
using ZenreVio.Classes;
using ZenreVio.Controls;
using ZenreVio.ControlsEventArgs;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using HelperLibrary;
using SerialPortLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EioboardAppUtilityService;
using EioboardAppUtilityClientService;

namespace ZenreVio
{
    public partial class MainWindow : Window, EioboardAppUtilityClientService.IAppUtilityServiceClientManagerCallback
    {
        /// <summary>
        /// Created in the constructor, re-initialized on the application dispatcher whenever the
        /// window is activated or RefreshComms is called, and disposed when the window closes.
        /// </summary>
        public SerialPortListener serialPortListener;
        /// <summary>
        /// Collects text typed by a keyboard-wedge card reader until it ends in a carriage return
        /// or newline. It is cleared only in ParseKeyStrokes, once a terminated string has been
        /// taken out.
        /// </summary>
        StringBuilder sbKeyStrokes = new StringBuilder();
        /// <summary>
        /// Set on the UI thread when a probe is requested while the worker is still running. The
        /// worker's DoWork loop reads it and runs the test again, so a late request is folded into
        /// the running probe instead of being lost.
        /// </summary>
        bool detectConnectionAgain = false;
        DispatcherTimer timerDetectConnection, timerSyncToServer, timerKeyStrokes, timerLastMessage, timerInactiveTime;
        /// <summary>
        /// Nullable so that the first assignment of any value, 0 included, counts as a change in
        /// the setter and refreshes the countdown text. The getter reports null as 0.
        /// </summary>
        int? counterSyncToServer = null;
        int? counterDetectConnection = null;
        readonly BackgroundWorker bwDetectConnection;
        /// <summary>
        /// The message currently on the status bar. Its IsOverridable flag and DisplayedTime decide
        /// whether queued messages may replace it.
        /// </summary>
        StatusBarMessage lastStatusBarMessage;
        /// <summary>
        /// The last non-overridable message shown. The drain loop checks its type to let a run of
        /// error messages replace one another.
        /// </summary>
        StatusBarMessage lastNoOverrideStatusBarMessage;
        /// <summary>
        /// Error from the most recent synchronization, or null after a successful one.
        /// SetMessageForLastSync turns it into the red summary text.
        /// </summary>
        Exception lastSyncError;
        /// <summary>
        /// A single WebClient downloads the installer. IsUpdateRequired checks its IsBusy so a
        /// second download is not started while one is still running.
        /// </summary>
        WebClient httpUpdateWorker;
        PVersion currentVersion = null;
        /// <summary>
        /// Set once the installer has been launched. It blocks a second launch and stops the
        /// countdown text in timerInactiveTime_Tick.
        /// </summary>
        bool updateInProgress = false;
        /// <summary>
        /// Counts ticks of timerSyncToServer before the kiosk callback subscription is renewed. It
        /// starts at 5, so the first attempt comes about five seconds after that timer starts, and
        /// it is then reset to 30. It only counts down while the sync timer runs, and that timer is
        /// stopped when disconnected.
        /// </summary>
        private int checkUtilServiceIsHostedForKiosk = 5;
        /// <summary>
        /// Setting this makes the next sync-timer tick renew the kiosk subscription at once,
        /// whatever the countdown holds.
        /// </summary>
        public bool ResetServiceConnectionForKiosk = false;

        /// <summary>
        /// Uses 87% of the screen height: FullPrimaryScreenHeight when the title bar is shown,
        /// otherwise the full PrimaryScreenHeight. For a 1080-pixel screen height the result is
        /// 1080 × 0.87 = 939.6.
        /// </summary>
        public static double UserControlHeight => (DASettings.ShowTitleBar ? SystemParameters.FullPrimaryScreenHeight : SystemParameters.PrimaryScreenHeight) * .87;

        /// <summary>
        /// Uses 6% of the screen width for the left and right margins and 6% of the height for the
        /// top and bottom. On 1920×1080 that gives 115.2 on the sides and 64.8 on top and bottom.
        /// </summary>
        public static Thickness GetGridScreenMargin()
        {
            var sideMargin = SystemParameters.PrimaryScreenWidth * 0.06;
            var topBottomMargin = SystemParameters.PrimaryScreenHeight * 0.06;

            return new Thickness(sideMargin, topBottomMargin, sideMargin, topBottomMargin);
        }

        /// <summary>
        /// In landscape the submit-button row gets 0.4 of the star space, in portrait or square
        /// 0.2.
        /// </summary>
        public static GridLength GetSubmitButtonsRowHeight()
        {
            return new GridLength((SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight ? .4 : .2), GridUnitType.Star);
        }

        /// <summary>
        /// The submit-button column gets a star weight of 2 in landscape and 3 in portrait or
        /// square.
        /// </summary>
        public static GridLength GetSubmitButtonsColWidth()
        {
            return new GridLength((SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight ? 2 : 3), GridUnitType.Star);
        }

        /// <summary>
        /// ItemIndex gives the depth the new item should take in the stack. A value of 0 starts a
        /// new root. An index within the stack cuts it down to its first ItemIndex entries. An
        /// index past the end appends without cutting anything. For example, with A,B,C,D and
        /// ItemIndex 2, the loop removes D and C, and the result is A,B,X.
        /// </summary>
        internal static void AddBreadCrumbItems( ControlEventArgs item)
        {
            if (item.ItemIndex == 0)
            {
                BreadCrumbItems.Clear();
            }
            else if (item.ItemIndex <= BreadCrumbItems.Count)
            {
                // The loop walks downward from the last index so RemoveAt never shifts an element
                // that has not yet been visited. It keeps exactly ItemIndex items.
                for (int i = BreadCrumbItems.Count - 1; i > item.ItemIndex - 1; i--)
                {
                    BreadCrumbItems.RemoveAt (i);
                }
            }

            // An item whose name equals the current top is not pushed, so reloading the same view
            // does not add a duplicate crumb.
            if (BreadCrumbItems.Count == 0 || BreadCrumbItems.Last().ItemName != item.ItemName)
            {
                // The caller's object is changed in place, so the name it holds afterwards is
                // upper-case.
                item.ItemName = item.ItemName.ToUpper();
                BreadCrumbItems.Add(item);
            }
        }

        /// <summary>
        /// Sends the whole stack to the base control, then lets the top item decide which crumbs
        /// are visible. Nothing is hidden or shown when the stack is empty.
        /// </summary>
        public static void RefreshBreadCrumb()
        {
            GetInstance.baseUserControl1.LoadBreadCrumb(BreadCrumbItems);
            if (BreadCrumbItems.Count > 0)
                ShowHideBreadCrumbItems(BreadCrumbItems[BreadCrumbItems.Count - 1]);
        }

        /// <summary>
        /// With no argument the current top of the stack is used. The stack must then be non-empty,
        /// because CurrentControlEventArgs returns null and reading View from it would throw.
        /// </summary>
        public static void ShowHideMenuBar(ControlEventArgs item = null)
        {
            GetInstance.baseUserControl1.ShowHideMenuBar(item != null ? item.View : CurrentControlEventArgs.View);
        }

        public static void UpdateCameraIcon(bool isCameraWindowOpen)
        {
            GetInstance.baseUserControl1.UpdateCameraIcon(isCameraWindowOpen);
        }

        public static void ShowHideBreadCrumbItems(ControlEventArgs e)
        {
            GetInstance.baseUserControl1.ShowHideBreadCrumbItems(e);
        }

        /// <summary>
        /// Shared navigation stack. Index 0 is the root view and the last entry is the view on
        /// screen.
        /// </summary>
        public static List<ControlEventArgs> BreadCrumbItems = new List<ControlEventArgs>();

        /// <summary>
        /// A level below 1 is raised to 1. The target is Count − (level + 1), so with four crumbs
        /// and level 1 it is index 2, the view before the current one. A level that reaches past
        /// the root gives a negative index and nothing happens.
        /// </summary>
        public static void BackBreadCrumb(int level = 1)
        {
            if (level < 1)
                level = 1;
            var targetIndex = BreadCrumbItems.Count - (level + 1);
            if (targetIndex >= 0 && targetIndex < BreadCrumbItems.Count)
            {
                var item = BreadCrumbItems[targetIndex];
                // Records the view being left so the target view knows where navigation came from.
                item.NavigatedFrom = BreadCrumbItems.Last().View;
                LoadForm.LoadContainAreaUC(item);
            }
        }

        private static DALocal daLocal = new DALocal(null);
        private static MainWindow instance = null;
        /// <summary>
        /// Builds the window on first access. The constructor also stores itself in instance, so a
        /// GetInstance call made during construction returns this window instead of constructing
        /// another one.
        /// </summary>
        public static MainWindow GetInstance
        {
            get { if (instance == null) { instance = new MainWindow(); } return instance; }
        }

        public static bool ShowMiniView
        {
            get
            {
                return DASettings.MiniView;
            }
            // Acts only on a real change. It then reloads a displayed status board with true,
            // while LoadControlData reloads it with false.
            set
            {
                if (DASettings.MiniView != value)
                {
                    DASettings.MiniView = value;
                    if (GetInstance.baseUserControl1.SurfaceContent is StatusBoardUC statusBoard)
                        statusBoard.LoadData(true);
                }
            }
        }

        public static bool HasValidConfigurations
        {
            get
            {
                // All four settings must be present. Otherwise the status bar shows the
                // not-configured message and the loaded window opens connection settings.
                return DASettings.OrganizationSys > 0
                    && !string.IsNullOrEmpty(DASettings.WebServiceAddress)
                    && !string.IsNullOrEmpty(DASettings.AdminUserName)
                    && !string.IsNullOrEmpty(DASettings.AdminPassword);
            }
        }

        /// <summary>
        /// Interface number used to select this application's entry among the server versions.
        /// </summary>
        private static int musteringInterfaceSys = 8;
        private BDVersions VersionCheck
        {
            get
            {
                // Evaluated again on every access, so each read sees the sync engine's latest
                // server version list.
                var musteringVersions = DACommon.CurrentObject.SyncEngine.ServerVersions.Where(x => { return x.InterfaceSys == musteringInterfaceSys; }).ToList();
                // Anything other than exactly one match throws. Every caller that reads
                // VersionCheck runs inside a try block or an event handler that logs the failure.
                if (musteringVersions.Count != 1)
                {
                    throw new Exception("[Auto Update]: Unable to check latest version of Emergency Mustering.");
                }

                return musteringVersions.First();
            }
        }

        private string DestinationFilePath
        {
            get
            {
                // GetTempPath returns a path ending in a separator, so plain concatenation with
                // the server's file name gives a valid full path. Each read goes through
                // VersionCheck and can throw the same way.
                return System.IO.Path.GetTempPath() + VersionCheck.FTPUpdateFileName;
            }
        }

        private PVersion CurrentVersion
        {
            get
            {
                // Parsed once from the product version reported by the Windows Forms Application
                // class, then cached for later comparisons.
                return currentVersion ?? (currentVersion = new PVersion(System.Windows.Forms.Application.ProductVersion));
            }
        }

        /// <summary>
        /// Seconds left before the next automatic sync. The setter refreshes the countdown text
        /// only when the value actually changes.
        /// </summary>
        public int CounterSyncToServer
        {
            get
            {
                return counterSyncToServer ?? 0;
            }
            set
            {
                if (counterSyncToServer != value)
                {
                    counterSyncToServer = value;
                    SetRefreshingInText();
                }
            }
        }

        /// <summary>
        /// Seconds left before the next connection probe while disconnected. It follows the same
        /// change-only refresh rule as CounterSyncToServer.
        /// </summary>
        public int CounterDetectConnection
        {
            get
            {
                return counterDetectConnection ?? 0;
            }
            set
            {
                if (counterDetectConnection != value)
                {
                    counterDetectConnection = value;
                    SetRefreshingInText();
                }
            }
        }

        public bool IsLocked { get { return GetInstance.baseUserControl1.IsLockScreenVisible; } }

        /// <summary>
        /// Text that no other element has handled goes into the wedge buffer, but only when the
        /// card-reader setting is on. Once the buffer ends with a terminator, the data is shown, a
        /// beep plays and the 1.5-second keystroke timer is started; parsing happens later in that
        /// timer's tick, not here.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            try
            {
                base.OnTextInput(e);
                if (e.Handled) return;

                if (DASettings.EnableHPTabletCardReader)
                {
                    sbKeyStrokes.Append(e.Text);
                    if (sbKeyStrokes.Length > 0)
                    {
                        // Logs the buffer both as hex of its Default-encoded bytes and as text, so
                        // control characters such as the trailing carriage return can be seen in
                        // the trace.
                        Trace.WriteLine("[Key Strokes]: Data: " + Hex.EncodeHexString(Encoding.Default.GetBytes(sbKeyStrokes.ToString())) + Environment.NewLine + sbKeyStrokes.ToString());
                        if (CheckKeyStrokes())
                        {
                            SetTextMessage("Keyboard Wedge - Data: " + sbKeyStrokes.ToString().Trim());
                            timerKeyStrokes.Start();
                            SystemSounds.Beep.Play();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// F5 starts a sync, and Escape goes back one crumb when there is a crumb to return to.
        /// Every other key returns early, so only these two keys are marked handled.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);
                if (e.Handled) return;

                if (e.Key == Key.F5)
                {
                    DACommon.CurrentObject.SyncEngine.SynchronizeAsync();
                }
                else if (e.Key == Key.Escape && BreadCrumbItems.Count > 1)
                {
                    BackBreadCrumb();
                }
                else
                {
                    return;
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        bool CheckKeyStrokes()
        {
            string data = sbKeyStrokes.ToString();
            // Environment.NewLine is "\r\n" on Windows. So "1234\r" and "1234\r\n" count as
            // complete, while "1234\n" on its own does not.
            return !string.IsNullOrWhiteSpace(data) && (data.EndsWith("\r") || data.EndsWith(Environment.NewLine));
        }

        #region Initialize Methods

        /// <summary>
        /// The order matters. The instance is stored before InitializeComponent builds
        /// baseUserControl1, and every timer and handler is wired before any timer is started or
        /// any message is shown.
        /// </summary>
        MainWindow()
            : base()
        {
            instance = this;
            InitializeComponent();

            timerLastMessage = new DispatcherTimer();
            timerLastMessage.Interval = TimeSpan.FromSeconds(3);
            timerLastMessage.Tick += new EventHandler(timerLastMessage_Tick);

            timerDetectConnection = new DispatcherTimer();
            timerDetectConnection.Interval = TimeSpan.FromSeconds(1);
            timerDetectConnection.Tick += new EventHandler(timerDetectConnection_Tick);

            timerSyncToServer = new DispatcherTimer();
            timerSyncToServer.Interval = TimeSpan.FromSeconds(1);
            timerSyncToServer.Tick += new EventHandler(timerSyncToServer_Tick);

            timerKeyStrokes = new DispatcherTimer();
            timerKeyStrokes.Interval = TimeSpan.FromMilliseconds(1500);
            timerKeyStrokes.Tick += new EventHandler(timerKeyStrokes_Tick);

            timerInactiveTime = new DispatcherTimer();
            timerInactiveTime.Interval = TimeSpan.FromSeconds(10);
            timerInactiveTime.Tick += new EventHandler(timerInactiveTime_Tick);
            
            bwDetectConnection = new BackgroundWorker();
            bwDetectConnection.DoWork += new DoWorkEventHandler(bwDetectConnection_DoWork);
            bwDetectConnection.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwDetectConnection_RunWorkerCompleted);
            
            httpUpdateWorker = new WebClient();
            httpUpdateWorker.DownloadProgressChanged += httpUpdateWorker_DownloadProgressChanged;
            httpUpdateWorker.DownloadFileCompleted += httpUpdateWorker_DownloadFileCompleted;

            DACommon.CurrentObject.SyncEngine.ProgressChanged += new ProgressChangedEventHandler(SyncEngine_ProgressChanged);
            DACommon.CurrentObject.SyncEngine.SynchronizationCompleted += new RunWorkerCompletedEventHandler(SyncEngine_SynchronizationCompleted);

            serialPortListener = new SerialPortListener();
            // Invoke runs the serial port setup on the application dispatcher and blocks until it
            // finishes. When the window is built on that same thread, the delegate runs inline.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                serialPortListener.Init();
            })); 

            timerLastMessage.Start();
            LoadControlData();
            // StartStopTimers chooses which countdown runs from the saved disconnected flag.
            StartStopTimers();
            if (DASettings.Disconnected)
            {
                // StartStopTimers has just set the probe countdown to the full period. Setting it
                // to 0 here makes the first detection tick probe the server at once instead of
                // waiting.
                CounterDetectConnection = 0;
            }
            
            SetMessageForLastSync();

            // Opening the app-utility host can fail. The failure is only traced, so the window
            // still works, but it cannot then receive activation or user IDs from other processes.
            try
            {
                AppUtilityServiceHostManager = new AppUtilityServiceHostManager();
                AppUtilityServiceHostManager.HostName = "Mustering";
                AppUtilityServiceHostManager.ActivateAppReceived += AppUtilityServiceHostManager_ActivateAppReceived;
                AppUtilityServiceHostManager.SendDataReceived += AppUtilityServiceHostManager_SendDataReceived;
                AppUtilityServiceHostManager.Open();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        /// <summary>
        /// Ignores data when input is locked and badge mustering is disabled, and ignores blank
        /// data. Unlike keyboard-wedge input, the received string is used as the ID without
        /// stripping any characters.
        /// </summary>
        private void AppUtilityServiceHostManager_SendDataReceived(object sender, EioboardAppUtilityService.SendDataEventArgs e)
        {
            if (DASettings.InputLocked && DASettings.InputDisableBadgeMustering) return;
            if (string.IsNullOrWhiteSpace(e.Data)) return;
            try
            {
                var userID = e.Data;

                Trace.WriteLine($"User ID: {userID} received from Kiosk");

                // The roll call profile is opened on the application dispatcher, because it
                // creates UI. The call blocks until that work is done.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The same two branches as ParseKeyStrokes: the value is treated as a PIN when
                    // PIN-only validation is on, and as a user ID otherwise.
                    if (DASettings.ValidateUserLoginAgainstUserPINOnly)
                    {
                        Functions.OpenRollCallProfile(userPin: userID, changeRollCallValue: true, rollCallValue: true);
                    }
                    else
                    {
                        Functions.OpenRollCallProfile(null, userID, true, true);
                    }
                }));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception in SendDataReceived: ");
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        void AppUtilityServiceHostManager_ActivateAppReceived(object sender, EioboardAppUtilityService.ActivateAppEventArgs e)
        {
            try
            {
                Trace.WriteLine($"[AppUtilityServiceHostManager]: ActivateAppReceived AppId: {e.AppId}");
                // Only requests for this application's id, compared case-insensitively, bring the
                // window forward. Any other id is only logged.
                if (string.Equals(e.AppId, "mustering", StringComparison.InvariantCultureIgnoreCase))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        serialPortListener.Init();
                    }));
                    Show();

                    // A minimized window is restored. Without a title bar it passes through Normal
                    // before Maximized, the same sequence the Loaded handler uses for the
                    // borderless layout.
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                        if (!DASettings.ShowTitleBar)
                        {
                            WindowState = WindowState.Normal;
                            WindowState = WindowState.Maximized;
                        }
                    }
                    ZenreVio.Classes.Win32.ForceActivate(this);
                    Trace.WriteLine($"Focused Element: {Keyboard.FocusedElement}");

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        /// <summary>
        /// Safe to call repeatedly: it only shows the pending text and starts the ten-second timer
        /// when they are not already on.
        /// </summary>
        private void StartInactiveTimeTimer()
        {
            if (!baseUserControl1.UpdatePendingTextIsVisible())
            {
                baseUserControl1.ShowUpdatePendingText();
            }

            if (!timerInactiveTime.IsEnabled)
            {
                timerInactiveTime.Start();
            }
        }

        /// <summary>
        /// The reverse of StartInactiveTimeTimer, with the same checks so repeated calls change
        /// nothing.
        /// </summary>
        private void StopInactiveTimeTimer()
        {
            if (baseUserControl1.UpdatePendingTextIsVisible())
            {
                baseUserControl1.HideUpdatePendingText();
            }

            if (timerInactiveTime.IsEnabled)
            {
                timerInactiveTime.Stop();
            }
        }

        /// <summary>
        /// Runs every ten seconds while an installer is waiting. The branches are checked in order:
        /// install, auto-update turned off, waiting for the network, or countdown text. With a
        /// threshold of 300000 ms and an idle time of 120000 ms, the text reads "Updating in 180
        /// seconds" (300 − 120).
        /// </summary>
        private void timerInactiveTime_Tick(object sender, EventArgs e)
        {
            try
            {
                if (Classes.Win32.GetIdleTime() > DASettings.AutoUpdateInactivityTimeInMilliseconds && !updateInProgress && !DASettings.Disconnected && DASettings.EnableAutoUpdate)
                {
                    // The timer is stopped before the installer starts, so a slow launch cannot
                    // trigger a second install on the next tick.
                    timerInactiveTime.Stop();

                    baseUserControl1.SetUpdatePendingText("Installing " + VersionCheck.Name);

                    // Runs the downloaded installer with quiet switches and a show command of 0,
                    // which keeps the launched window hidden. If this throws, the timer stays
                    // stopped and updateInProgress stays false, and the catch only traces.
                    System.Runtime.InteropServices.APIs.APIsShell.ShellExecute(
                        IntPtr.Zero,
                        "open",
                        DestinationFilePath,
                        @"/qn /quiet",
                        string.Empty,
                        0);

                    Trace.WriteLine("[Auto Sync]: Installation started...");
                    updateInProgress = true;   
                }
                else if (!DASettings.EnableAutoUpdate)
                {
                    StopInactiveTimeTimer();
                }
                else if (DASettings.Disconnected)
                {
                    baseUserControl1.SetUpdatePendingText("Update available. Waiting for network connectivity");
                }
                else if (!updateInProgress)
                {
                    baseUserControl1.SetUpdatePendingText("Waiting for inactivity before installing " + VersionCheck.Name + ". " 
                        + $"Updating in {(DASettings.AutoUpdateInactivityTimeInMilliseconds / 1000) - (Classes.Win32.GetIdleTime() / 1000)} seconds.");
                }
                
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[AutoUpdate]: " + ex.PrintExceptionRec());
            }
        }

        #endregion
        /// <summary>
        /// Every three seconds the next queued message is shown, or the last-sync summary when the
        /// queue is empty. It does nothing while a sync is running.
        /// </summary>
        void timerLastMessage_Tick(object sender, EventArgs e)
        {
            try
            {
                if (DACommon.CurrentObject.SyncEngine.IsBusy) return;
                ShowNextStatusBarMessage();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.PrintExceptionRec());
            }
        }

        /// <summary>
        /// Pending status bar messages. SetTextMessage adds to it with Enqueue, and
        /// ShowNextStatusBarMessage removes from it with Dequeue.
        /// </summary>
        ArrayList<ZenreVio.Classes.StatusBarMessage> statusBarMessages = new ArrayList<ZenreVio.Classes.StatusBarMessage>();

        void timerKeyStrokes_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping first makes this a one-shot timer, started again only by the next
                // terminated input.
                timerKeyStrokes.Stop();
                ParseKeyStrokes();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.PrintExceptionRec());
            }
        }

        void ParseKeyStrokes()
        {
            string data = sbKeyStrokes.ToString();
            // The terminator check is repeated because more keystrokes can arrive during the
            // 1.5-second delay. If the buffer no longer ends in a terminator, it is left to keep
            // growing.
            if (!string.IsNullOrWhiteSpace(data) && (data.EndsWith("\r") || data.EndsWith(Environment.NewLine)))
            {
                Trace.WriteLine("[DataReceived]: Source: Key Strokes, Data: " + Hex.EncodeHexString(Encoding.Default.GetBytes(data)) + Environment.NewLine + data);
                // The buffer is cleared before extraction, so an exception from GetMagUserID does
                // not leave the same data to be parsed again.
                sbKeyStrokes.Clear();

                // After extraction, carriage returns, line feeds and '?' characters are removed
                // and the result is trimmed. A returned "12345?\r" would become "12345", and an
                // empty result opens nothing.
                string userID = new DACom().GetMagUserID(data)
                    .Replace("\r", string.Empty)
                    .Replace("\n", string.Empty)
                    .Replace("?", string.Empty)
                    .Trim();

                if (!string.IsNullOrEmpty(userID))
                {
                    if (DASettings.ValidateUserLoginAgainstUserPINOnly)
                    {
                        // The PIN message leaves out the value, while the user-ID branch shows the
                        // ID in the status bar.
                        SetTextMessage("Keyboard Wedge - User PIN entered");
                        Functions.OpenRollCallProfile(userPin: userID, changeRollCallValue: true, rollCallValue: true);
                    }
                    else
                    {
                        SetTextMessage("Keyboard Wedge - User ID: " + userID);
                        Functions.OpenRollCallProfile(null, userID, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Marshals itself to the UI thread so the timers, sync events and counter setters can all
        /// call it. Precedence runs from sync running, to probe running, to disconnected countdown,
        /// to auto-sync countdown. For example, disconnected with 7 seconds left gives " Connecting
        /// in 7". Connected with auto-sync at 12 gives " | Refreshing in 12". When connected with
        /// auto-sync off, the text is cleared.
        /// </summary>
        void SetRefreshingInText()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(SetRefreshingInText));
                return;
            }

            string refreshingInText = "";

            if (DACommon.CurrentObject.SyncEngine.IsBusy)
            {
                refreshingInText = " Refreshing ...";
            }
            else if (bwDetectConnection.IsBusy)
            {
                refreshingInText = " Connecting ...";
            }
            else if (DASettings.Disconnected)
            {
                refreshingInText = CounterDetectConnection > 0 ? " Connecting in " + CounterDetectConnection : " Connecting ...";
            }
            else if (DASettings.EnableAutoSynch)
            {
                refreshingInText = CounterSyncToServer > 0 && !DACommon.CurrentObject.SyncEngine.IsBusy ? " | Refreshing in " + CounterSyncToServer : " Refreshing ...";
            }

            baseUserControl1.SetRefreshingInText(refreshingInText);
        }

        /// <summary>
        /// Returns true only when a newer recommended version exists, auto-update is on and no
        /// installer has been downloaded yet, which tells the caller to start a download. If the
        /// file is already there and neither the countdown nor a download is running, it starts the
        /// inactivity countdown and still returns false.
        /// </summary>
        private bool IsUpdateRequired()
        {
            if (CurrentVersion < VersionCheck?.RecommendedVersion && DASettings.EnableAutoUpdate)
            {
                if (!File.Exists(DestinationFilePath))
                {
                    Trace.WriteLine("[Auto Update]: File not found. Attempting to start download.");
                    return true;
                }
                else if (File.Exists(DestinationFilePath) && !timerInactiveTime.IsEnabled && !httpUpdateWorker.IsBusy)
                {
                    Trace.WriteLine("[Auto Update]: File found. Attempting to start installation.");
                    StartInactiveTimeTimer();
                }
            }
            return false;
        }

        /// <summary>
        /// Called when the sync countdown finds the app offline: an installer already downloaded
        /// for a newer version is reported as waiting for the network.
        /// </summary>
        private void OfflineUpdateAvailable()
        {
            if(CurrentVersion < VersionCheck?.RecommendedVersion && File.Exists(DestinationFilePath))
            {
                baseUserControl1.ShowUpdatePendingText();
                baseUserControl1.SetUpdatePendingText("Update available. Waiting for network connectivity");
            }
        }

        /// <summary>
        /// Ticks every second while connected. The counter is clamped to the configured period in
        /// case the setting was lowered. It is decremented after the zero check, so after a reset
        /// to 60 it reads 59 at once, and the next sync comes 60 ticks later.
        /// </summary>
        void timerSyncToServer_Tick(object sender, EventArgs e)
        {
            #region ConnectionCheckPeriod

            try
            {
                if (DASettings.EnableAutoSynch)
                {
                    if (CounterSyncToServer > DASettings.AutoSynchPeriodInSeconds)
                    {
                        CounterSyncToServer = DASettings.AutoSynchPeriodInSeconds;
                    }

                    if (CounterSyncToServer <= 0)
                    {
                        // Losing the connection switches modes: the sync timer stops, the full
                        // probe countdown starts, and any downloaded installer is reported as
                        // pending.
                        if (DASettings.Disconnected)
                        {
                            timerSyncToServer.Stop();
                            SetMessageForLastSync();
                            CounterDetectConnection = DASettings.ConnectionCheckPeriod;
                            timerDetectConnection.Start();
                            OfflineUpdateAvailable();
                        }
                        else
                        {
                            if (!DACommon.CurrentObject.SyncEngine.IsBusy)
                            {
                                DACommon.CurrentObject.SyncEngine.SynchronizeAsync();
                            }

                            // The counter is reset only when the engine is idle. While a sync is
                            // still running, the counter keeps falling below zero, each tick
                            // re-enters this branch, and SynchronizationCompleted later restores
                            // the full period.
                            if (!DACommon.CurrentObject.SyncEngine.IsBusy)
                            {
                                CounterSyncToServer = DASettings.AutoSynchPeriodInSeconds;
                            }

                            // When IsUpdateRequired reports a missing installer, the download
                            // starts; its completion handler then starts the inactivity countdown
                            // or deletes a failed file.
                            if ( DASettings.EnableAutoUpdate && IsUpdateRequired())
                            {   
                                httpUpdateWorker.DownloadFileAsync(new Uri(VersionCheck.HttpURL), DestinationFilePath);
                                Trace.WriteLine("[Auto Update]: File download started.");
                            }
                        }
                    }
                    CounterSyncToServer--;
                }
                else
                {
                    // With auto-sync off the counter is pinned at 0, and SetRefreshingInText then
                    // shows no countdown.
                    CounterSyncToServer = 0;
                }

                SetRefreshingInText();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.PrintExceptionRec());
            }
            #endregion

            #region CheckUtilServiceIsHostedForKiosk: Check every 30 seconds

            // A separate try block, so an error in the sync countdown does not stop the kiosk
            // subscription check from running.
            try
            {
                if (DASettings.ShowOpenKioskButton)
                {
                    if (checkUtilServiceIsHostedForKiosk == 0 || ResetServiceConnectionForKiosk)
                    {
                        // The counter is reset before the service calls, so it is back at 30
                        // whether those calls succeed or throw.
                        checkUtilServiceIsHostedForKiosk = 30;
                        ResetServiceConnectionForKiosk = false;
                        UtilityServiceClientManager.AppUtilityServiceClient.Unsubscribe();
                        // Renews the callback subscription with this window as the
                        // InstanceContext, since the window implements the client callback
                        // interface.
                        UtilityServiceClientManager.SetInstanceContext(new InstanceContext(this));
                    }
                    else if (checkUtilServiceIsHostedForKiosk > 0)
                    {
                        checkUtilServiceIsHostedForKiosk--;
                    }

                }
            }
            catch(EndpointNotFoundException)
            {
                Trace.WriteLine("No endpoint was found for Kiosk, meaning Kiosk is likely not running.");
                checkUtilServiceIsHostedForKiosk = 30;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }

            #endregion
        }

        /// <summary>
        /// Public entry point for the same unsubscribe-then-resubscribe sequence the sync timer
        /// runs on its kiosk countdown.
        /// </summary>
        public void SetInstanceContext()
        {
            UtilityServiceClientManager.AppUtilityServiceClient.Unsubscribe();
            UtilityServiceClientManager.SetInstanceContext(new InstanceContext(this));
        }

        /// <summary>
        /// May be raised from the sync engine's worker. SetRefreshingInText marshals itself onto
        /// the UI thread.
        /// </summary>
        void SyncEngine_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                SetRefreshingInText();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.PrintExceptionRec());
            }
        }

        /// <summary>
        /// The disconnected counterpart of the sync countdown: clamp to the period, act at zero,
        /// then decrement. While a probe is still running, the counter is not reset and keeps
        /// falling, so each tick asks DetectConnection again and the worker repeats its test.
        /// </summary>
        void timerDetectConnection_Tick(object sender, EventArgs e)
        {
            try
            {
                if (CounterDetectConnection > DASettings.ConnectionCheckPeriod)
                {
                    CounterDetectConnection = DASettings.ConnectionCheckPeriod;
                }
                if (CounterDetectConnection <= 0)
                {
                    if (DASettings.Disconnected)
                    {
                        DetectConnection();
                    }

                    if (!bwDetectConnection.IsBusy)
                    {
                        CounterDetectConnection = DASettings.ConnectionCheckPeriod;
                    }
                }
                CounterDetectConnection--;

                SetRefreshingInText();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.PrintExceptionRec());
            }
        }

        /// <summary>
        /// Shows download progress, for example "Downloading 2.1. Progress: 45%" when the version
        /// string is 2.1 and the download is at 45%.
        /// </summary>
        void httpUpdateWorker_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                string progressPercentage = e.ProgressPercentage.ToString();
                string version = VersionCheck.VersionString;
                string message = $"Downloading {version}. Progress: {progressPercentage}%";

                baseUserControl1.SetUpdatePendingText(message);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.PrintExceptionRec());
            }
        }

        /// <summary>
        /// On failure, the partial file is deleted so the next IsUpdateRequired call finds it
        /// missing and downloads it again. On success, the inactivity countdown takes over the
        /// install.
        /// </summary>
        void httpUpdateWorker_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                baseUserControl1.SetUpdatePendingText($"Unable to download {VersionCheck.HttpURL}{Environment.NewLine}Error: {e.Error.Message}");

                Trace.WriteLine(string.Format("[Auto Update]: Download failed for file: {0}. Error: {1}", VersionCheck.FTPUpdateFileName, e.Error));
                
                if (File.Exists(DestinationFilePath))
                {
                    File.Delete(DestinationFilePath);
                }
            }
            else
            {
                StartInactiveTimeTimer();
                Trace.WriteLine("[Auto Update]: Download completed.");
                Trace.WriteLine("[Auto Update]: Starting pending update countdown.");

            }
        }

        /// <summary>
        /// Requests made while a probe is running are merged into it through detectConnectionAgain,
        /// not queued as extra runs.
        /// </summary>
        void DetectConnection()
        {
            if (bwDetectConnection.IsBusy)
            {
                detectConnectionAgain = true;
            }
            else
            {
                bwDetectConnection.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a worker thread and repeats the test until no new request came in during the
        /// last one. Only the last test's result is kept.
        /// </summary>
        void bwDetectConnection_DoWork(object sender, DoWorkEventArgs e)
        {
            do
            {
                detectConnectionAgain = false;
                e.Result = DAServer.TestConnection(DASettings.WebServiceAddress);
            } while (detectConnectionAgain);
        }

        /// <summary>
        /// A worker exception counts as disconnected; otherwise the boolean test result decides.
        /// The timers are then swapped to match.
        /// </summary>
        void bwDetectConnection_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    Trace.WriteLine(e.Error.ToStringRecursive());
                    DASettings.Disconnected = true;
                }
                else
                {
                    DASettings.Disconnected = !Convert.ToBoolean(e.Result);
                }

                SetMessageForLastSync();

                if (DASettings.Disconnected)
                {
                    timerSyncToServer.Stop();
                    CounterDetectConnection = DASettings.ConnectionCheckPeriod;
                    timerDetectConnection.Start();
                }
                else // connected to server
                {
                    timerDetectConnection.Stop();
                    if (DASettings.EnableAutoSynch)
                    {
                        // A counter of 0 makes the first sync tick synchronize at once. With
                        // auto-sync off, neither countdown runs after reconnecting.
                        CounterSyncToServer = 0;
                        timerSyncToServer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.PrintExceptionRec());
            }
        }

        /// <summary>
        /// Builds the default status text, such as "Connected | Last Sync: &lt;date&gt;".
        /// Connection-lost errors are left out so they show as "Disconnected" and not in red. An
        /// error of "Timeout." becomes "Error: Timeout | Last Sync: …", because the prefix is added
        /// and a trailing period is dropped when the message is longer than one character.
        /// </summary>
        void SetMessageForLastSync()
        {
            if (!HasValidConfigurations)
            {
                SetTextMessage("Application settings are not configured yet.", Colors.Red, true);
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                Exception error = lastSyncError;
                var color = default(Color?);
                if (error != null && error.Message.Length > 0 && !DAServer.IsConnectionLostException(error))
                {
                    color = Colors.Red;
                    if (!error.Message.StartsWith("Error", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sb.Append("Error: ");
                    }
                    sb.Append(error.Message.Length > 1 && error.Message.EndsWith(".") ? error.Message.Substring(0, error.Message.Length - 1) : error.Message);
                }
                else
                {
                    sb.Append(DASettings.Disconnected ? "Disconnected" : "Connected");
                }

                if(DASettings.LastSynchDate != null)
                {
                    sb.Append(" | Last Sync: " + DASettings.LastSynchDate.Value.ToString());
                }else
                {
                    sb.Append(" | Data not Refreshed yet");
                }
                // A null color with the overridable flag set lets any new message replace this
                // summary straight away, and the summary is drawn in white.
                SetTextMessage(sb.ToString(), color, true);
            }
            SetRefreshingInText();
        }

        /// <summary>
        /// Handles sync completion on the UI thread by re-invoking itself there. Any error is
        /// recorded for the summary, and a connection-lost error marks the app disconnected. Both
        /// counters are reset, the displayed data is reloaded, and StartStopTimers then picks the
        /// countdown that matches the new connection state.
        /// </summary>
        void SyncEngine_SynchronizationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new RunWorkerCompletedEventHandler(SyncEngine_SynchronizationCompleted), sender, e);
                    return;
                }

                lastSyncError = e.Error;
                if (e.Error != null)
                {
                    Trace.WriteLine(e.Error.ToStringRecursive());
                    SetTextMessage(e.Error, isOverridable: true);
                    if (DAServer.IsConnectionLostException(e.Error))
                    {
                        DASettings.Disconnected = true;
                        SetMessageForLastSync();
                    }
                }
                else
                {
                    DASettings.Disconnected = false;
                }

                CounterSyncToServer = DASettings.AutoSynchPeriodInSeconds;
                CounterDetectConnection = DASettings.ConnectionCheckPeriod;

                SetRefreshingInText();
                LoadControlData();
                StartStopTimers();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        /// <summary>
        /// Static wrapper so callers do not need the instance. Errors are shown in a message box,
        /// not thrown.
        /// </summary>
        public static void AddControl(Controls.BaseControl control)
        {
            try
            {
                GetInstance.LoadControl(control);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// Null when the surface holds something other than a BaseControl.
        /// </summary>
        public Controls.BaseControl CurrentBaseControl
        {
            get
            {
                if (GetInstance == null || GetInstance.baseUserControl1 == null)
                    return null;
                return GetInstance.baseUserControl1.SurfaceContent as Controls.BaseControl;
            }
        }

        void LoadControl(Controls.BaseControl control)
        {
            try
            {
                // The outgoing control is told which control replaces it, but only when it is a
                // different instance. Setting the same control again sends no notification.
                if (GetInstance.baseUserControl1.SurfaceContent is Controls.BaseControl currentControl && currentControl != control)
                {
                    currentControl.OnShowingNewUserControl(control.ControlEventArgs);
                }

                GetInstance.baseUserControl1.SurfaceContent = control;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// The main options view is loaded first so the breadcrumb stack has its root before any
        /// other view is pushed. Without valid settings, the user is sent to connection settings.
        /// Otherwise a default roll call profile, if set, is opened later through BeginInvoke with
        /// the current crumb as its parent.
        /// </summary>
        private void MainOptionsUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.MainOptions));

                if (DASettings.ShowTitleBar)
                {
                    WindowStyle = WindowStyle.SingleBorderWindow;
                }
                else
                {
                    WindowStyle = WindowStyle.None;
                    WindowState = WindowState.Normal;
                    WindowState = WindowState.Maximized;                    
                }

                if (!HasValidConfigurations)
                {
                    SetTextMessage("Application settings are not configured yet.", Colors.Red);

                    if (this.IsLoaded && this.IsVisible)
                    {
                        LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.ConnectionSettings));
                    }
                }
                else
                {
                    if (DASettings.DefaultRollCallProfile != null)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var rollCall = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallViews>(
                                    DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(rollCallProfileSys: DASettings.DefaultRollCallProfile)).FirstOrDefault();

                            // When the profile's roll call view is not found in the local data,
                            // the window stays on main options.
                            if (rollCall != null)
                            {
                                LoadForm.LoadContainAreaUC(new RollCallViewControlEventArgs(Views.RollCallMiniView, BreadCrumbItems.LastOrDefault())
                                {
                                    ItemName = rollCall.RollCallViewName,
                                    RollCallView = rollCall
                                });
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// This method will set the status message on the bottom left of the screen. This message will automatically override another message and shows next in the queue.
        /// </summary>
        /// <param name="error">Exception whose message is shown</param>
        /// <param name="color">Message color</param>
        /// <param name="isOverridable">Specifies whether message can be overridden by a new message or not</param>
        public void SetTextMessage(Exception error, Color? color = null, bool? isOverridable = false)
        {
            // A null error or message does nothing. The "Error: " prefix is added only when the
            // message does not already start with "Error", in any case. The color defaults to red,
            // and the message is not overridable unless told otherwise.
            if (error == null || error.Message == null) return;
            string message = (error.Message.StartsWith("Error", StringComparison.InvariantCultureIgnoreCase) ? "" : "Error: ") + error.Message;
            SetTextMessage(message, color ?? Colors.Red, isOverridable);
        }

        /// <summary>
        /// This method will set the status message on the bottom left of the screen. This message will automatically override another message and shows next in the queue.
        /// </summary>
        /// <param name="message">Message text</param>
        /// <param name="color">Message color</param>
        /// <param name="isOverridable">Specifies whether message can be overridden by a new message or not</param>
        /// <param name="messageType">Denotes the type of message for prioritisation purposes</param>
        public void SetTextMessage(string message, Color? color = null, bool? isOverridable = null, StatusBarMessageType messageType = StatusBarMessageType.Other)
        {
            try
            {
                if (message == null) return;
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() => SetTextMessage(message, color, isOverridable, messageType)));
                    return;
                }

                // When not specified, a message is overridable only if it has no color.
                // SetTextMessage("Saved") can be replaced at once, while SetTextMessage("Failed",
                // Colors.Red) stays on screen until the display rules allow a replacement.
                if (!isOverridable.HasValue)
                {
                    isOverridable = !color.HasValue;
                }
                // Only text that differs from the message on screen is traced, so repeated
                // summaries do not flood the log.
                if ((lastStatusBarMessage == null || lastStatusBarMessage.Message != message))
                {
                    Trace.WriteLine("[Main Window Message]: " + message);
                }
                statusBarMessages.Enqueue(new StatusBarMessage() { Message = message, Color = color, IsOverridable = isOverridable.Value, MessageType = messageType });

                ShowNextStatusBarMessage(messageType);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// Restarting the three-second timer gives each newly shown message a full interval before
        /// the next tick can replace it.
        /// </summary>
        void SetTextMessageInternal(string message, Color? color = null)
        {
            timerLastMessage.Stop();
            timerLastMessage.Start();

            baseUserControl1.SetMessageText(message, color ?? Colors.White);
        }

        /// <summary>
        /// displays the next message in queue
        /// </summary>
        void ShowNextStatusBarMessage(StatusBarMessageType newestMessageType = StatusBarMessageType.Other)
        {
            // With nothing queued, the last-sync summary is shown.
            if (statusBarMessages.Count == 0)
            {
                SetMessageForLastSync();
                return;
            }

            // The queue is drained only when the message on screen may be replaced: it is
            // overridable, it has been shown for at least two seconds, or the newest message is an
            // error.
            if ((lastStatusBarMessage == null || lastStatusBarMessage.IsOverridable || (DateTime.Now.Subtract(lastStatusBarMessage.DisplayedTime).TotalSeconds >= 2) || (newestMessageType == StatusBarMessageType.Error)))
            {
                StatusBarMessage message;

                // Overridable messages are shown and replaced at once, so the loop stops at the
                // first non-overridable one or when the queue is empty. With [A overridable, B
                // not, C overridable], A is shown, then B, and C waits. During an error run, error
                // messages replace one another.
                do
                {
                    message = statusBarMessages.Dequeue();
                    message.DisplayedTime = DateTime.Now;

                    lastStatusBarMessage = message;

                    if (!message.IsOverridable)
                    {
                        lastNoOverrideStatusBarMessage = message;
                    }

                    SetTextMessageInternal(message.Message, message.Color);
                }
                while (statusBarMessages.Count > 0 && (message.IsOverridable || (newestMessageType == StatusBarMessageType.Error && lastNoOverrideStatusBarMessage.MessageType == StatusBarMessageType.Error)));
            }
        }

        /// <summary>
        /// Reads the message on the control's own dispatcher. Off that thread it calls itself
        /// through Invoke and copies the result back into the local variable.
        /// </summary>
        string GetTextMessage()
        {
            string theText = string.Empty;
            try
            {
                if (baseUserControl1.Dispatcher.CheckAccess())
                {
                    theText = baseUserControl1.GetMessageText();
                }
                else
                {
                    baseUserControl1.Dispatcher.Invoke(new Action(() =>
                    {
                        theText = GetTextMessage();
                    }));
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
            return theText;
        }

        internal void LoadControlData()
        {
            try
            {
                // Queued at Input priority so it runs after the current dispatcher work. Whichever
                // of the status board or roll call mini view is displayed reloads with false.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    if (GetInstance.baseUserControl1.SurfaceContent is Controls.StatusBoardUC sbUC)
                        sbUC.LoadData(false);
                    if (GetInstance.baseUserControl1.SurfaceContent is Controls.RollCallMiniViewUC rmvUC)
                        rmvUC.LoadData(false);
                }));
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// Puts the timers in the state that matches the connection flag. The countdown that starts
        /// is set to its full period, and the other timer is stopped, except that the sync timer is
        /// left as it is when disconnected.
        /// </summary>
        private void StartStopTimers()
        {
            if (DASettings.Disconnected)
            {
                timerSyncToServer.Stop();
                CounterDetectConnection = DASettings.ConnectionCheckPeriod;
                timerDetectConnection.Start();
            }
            else
            {
                CounterSyncToServer = DASettings.AutoSynchPeriodInSeconds;
                timerDetectConnection.Stop();
                timerSyncToServer.Start();
            }
            SetRefreshingInText();
        }

        public void RefreshRollCallMiniView()
        {
            // Queued on the dispatcher; errors raised while reloading are shown in a message box
            // rather than lost.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                try
                {
                    if (GetInstance.baseUserControl1.SurfaceContent is Controls.RollCallMiniViewUC rmvUC)
                        rmvUC.LoadData(false);
                }
                catch (Exception ex)
                {
                    AdvMessageBox.Show(ex, "Error");
                }
            }));
        }

        public void RefreshComms()
        {
            try
            {
                if (serialPortListener != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        serialPortListener.Init();
                    }));
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// Releases the serial ports when the window closes. An error is shown and does not cancel
        /// the close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (serialPortListener != null)
                {
                    serialPortListener.Dispose();
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        public static ControlEventArgs CurrentControlEventArgs
        {
            get
            {
                // The top of the breadcrumb stack, or null when it is empty.
                if (BreadCrumbItems != null && BreadCrumbItems.Count > 0)
                    return BreadCrumbItems[BreadCrumbItems.Count - 1];
                return null;
            }
        }

        /// <summary>
        /// Assigned in the constructor before Open is called. If its creation throws, this stays
        /// null.
        /// </summary>
        public AppUtilityServiceHostManager AppUtilityServiceHostManager { get; private set; }
        
        public void SetInputDeviceStatus(string statusMessage)
        {
            baseUserControl1.SetInputDeviceStatus(statusMessage);
        }

        /// <summary>
        /// Client side of the app-utility service, aimed at the kiosk host. The sync timer passes
        /// this window as its callback context.
        /// </summary>
        public AppUtilityServiceClientManager UtilityServiceClientManager = new AppUtilityServiceClientManager()
        {
            HostName = "Kiosk"
        };
        /// <summary>
        /// Starts or activates the kiosk application. When no process is found, Program Files and
        /// then Program Files (x86) are checked, and the first executable found is started and
        /// asked to activate. When a process is running, activation failure retries once with
        /// vsHostEnabled set to true; that inner call cannot recurse again, but it may start a new
        /// copy when no process is found.
        /// </summary>
        public void InternalOpenKiosk(bool vsHostEnabled = false)
        {
            #region This code is for debugging
            string processName = "EIOBoardKioskPC";
            Process[] processesByName = Process.GetProcessesByName(processName);
            // The ".vshost" process name is also checked only when the flag is set.
            if (vsHostEnabled && processesByName.Length == 0)
            {
                processesByName = Process.GetProcessesByName(processName + ".vshost");
            }
            #endregion

            if (processesByName.Length == 0)
            {
                string currentFilePath = Process.GetCurrentProcess().MainModule.FileName;
                string exe = processName + ".exe";
                string kioskFolder = @"Sytaria\Sytaria Workplace Kiosk";
                var pathsToCheck = new List<string>();
                pathsToCheck.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), kioskFolder, exe));
                pathsToCheck.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), kioskFolder, exe));

                foreach (string path in pathsToCheck)
                {
                    Trace.WriteLine("Checking for Kiosk at: " + path);
                    if (File.Exists(path))
                    {
                        Process.Start(path);
                        // Activation right after Process.Start can fail while the new process is
                        // still starting. Any such failure is only traced.
                        try
                        {
                            UtilityServiceClientManager.AppUtilityServiceClient.ActivateApp("kiosk");
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.ToStringRecursive());
                        }

                        return;
                    }
                }
                // Reached only when neither path exists; nothing is started.
                Trace.WriteLine("[Warning]: Kiosk file not found in any expected locations.");
            }
            else
            {
                try
                {
                    UtilityServiceClientManager.AppUtilityServiceClient.ActivateApp("kiosk");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToStringRecursive());
                    if (!vsHostEnabled)
                    {
                        InternalOpenKiosk(vsHostEnabled: true);
                    }
                }
            }
        }
    }
}
