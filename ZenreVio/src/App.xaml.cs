/*
 * Runs the WPF application as a single instance. On the first launch it prepares a local SQL
 * Server database behind a splash screen and then opens the main window; a later launch brings the
 * running window forward and exits. OnStartup calls InitApplication on the UI thread, which
 * attaches the unhandled-exception handlers, hooks database-upgrade and synchronization progress
 * events and builds the splash screen. The activation check, database preparation and upgrade then
 * run in a background task. Progress messages go to the splash screen until the main window has
 * loaded, and to the main window after that.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace ZenreVio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Definitions
        /// <summary>
        /// Created in InitApplication and set to null by the main window's Loaded handler;
        /// DACommon_ProgressChanged reads null as the sign to send messages to the main window
        /// instead.
        /// </summary>
        CustomSplashScreen splashScreen;
        /// <summary>
        /// Held in a field so the named mutex stays open while the application runs, and later
        /// launches then see createdNew as false.
        /// </summary>
        System.Threading.Mutex mutex;
        #endregion

        #region Constructors
        public App()
        {
            
        }
        #endregion

        

        #region Procedures and Functions
        /// <summary>
        /// Last handler for exceptions from any thread. It writes a trace entry and shows a dialog,
        /// and each fallback level is wrapped in its own try so that a failure while reporting
        /// never leaves this handler.
        /// </summary>
        private void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = null;
            try
            {
                // A terminating exception gets the longer text asking the user to save their work;
                // a non-terminating one gets only the apology.
                string exMessage = e.IsTerminating ? "Sorry for the inconvenience. Save your work because the application is closing.\r\nPlease contact your administrator about this problem." :
                                                     "Sorry for the inconvenience. Please contact your administrator about this problem.";

                // ExceptionObject is typed as object, so a non-Exception throw gives null here and
                // goes to the string-wrapping branch below.
                ex = e.ExceptionObject as Exception;
                if (ex != null)
                {
                    System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(new HelperLibrary.PException(exMessage, ex)));
                    // A non-terminating error shows the raw exception; a terminating one shows it
                    // wrapped with the explanatory text under the "Fatal Error" caption.
                    if (!e.IsTerminating)
                        AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, false);
                    else
                        AdvMessageBox.Show( new HelperLibrary.PException(exMessage, ex), "Fatal Error", AdvMessageBoxIcon.Error, false);
                }
                else
                {
                    // The non-Exception object is turned into text with Convert.ToString and
                    // wrapped twice, so the trace and the dialog still show the message and the
                    // value that was thrown.
                    System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(new HelperLibrary.PException(exMessage, new HelperLibrary.PException(Convert.ToString(e.ExceptionObject)))));
                    AdvMessageBox.Show(new HelperLibrary.PException(exMessage, new HelperLibrary.PException(Convert.ToString(e.ExceptionObject))), "Fatal Error", AdvMessageBoxIcon.Error, false);
                }
            }
            catch (Exception e1)
            {
                try
                {
                    // If the dialog failed after ex was known, the original exception is traced
                    // with the closing text; otherwise the reporting failure itself is traced.
                    if (ex != null)
                        System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(new HelperLibrary.PException("Sorry for the inconvenience. Save your work because the application is closing.\r\nPlease contact your administrator about this problem.", ex)));
                    else
                        System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(e1));
                }
                catch (Exception e2)
                {
                    try { System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(e2)); }
                    catch { }
                }
            }
        }
        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Set before any logging or dialog, so the exception counts as handled and the
                // application keeps running even if the reporting below throws.
                e.Handled = true;
                System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(
                                                           new HelperLibrary.PException("Sorry for the inconvenience. Please contact your administrator about this problem.", e.Exception)));
                AdvMessageBox.Show(e.Exception, "Error", AdvMessageBoxIcon.Error);
                
            }
            catch (Exception e1)
            {
                try 
                { 
                    System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(
                                                           new HelperLibrary.PException("Sorry for the inconvenience. Please contact your administrator about this problem.", e.Exception))); 
                    System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(e1));
                }
                catch (Exception e2) 
                { 
                    try { System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(e2)); }
                    catch { }
                }
            }
        }

        private void InitApplication()
        {
            // The log is started before the exception handlers are attached; its first argument is
            // the settings flag that turns logging on.
            EBOfflineData.InitLog(DAEIOBoard.DASettings.EnableLog, 52428800L, 5L);

            //Обрабатываем необработанные исключения, возникшие в любом потоке приложения.
            AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;

            //Обрабатываем необработанные исключения, возникшие в основном потоке приложения.
            //Such exceptions don't call the AppDomain.UnhandledException event. But they call the Application.DispatcherUnhandledException event.
            //Если свойство Handled установлено в значение true, дальнейшая обработка необработанного исключения предотвращается.Если свойство Handled установлено в значение false, среда выполнения также вызывает событие AppDomain.UnhandledException, а затем прерывает программу.
            //Событие DispatcherUnhandledException может обрабатывать только исключения из основного потока приложения, выполняющегося в определенном экземпляре AppDomain.Как правило, основной поток приложения — это поток, в котором был создан первый экземпляр Application. Однако вы можете проверить, является ли текущий поток основным потоком приложения, определяя, возвращает ли свойство Dispatcher.CheckAccess значение true.
            Application.Current.DispatcherUnhandledException += Dispatcher_UnhandledException;

            //инициализируем ключи для расшифровки паролей
            try
            {
                // Reads the property and writes the same value back, so its getter and setter both
                // run once at startup; a failure is only traced and startup goes on.
                DAEIOBoard.DASettings.AdminPassword = DAEIOBoard.DASettings.AdminPassword;
            }
            catch (Exception ex) 
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(ex));
            }

            // These handlers are attached before OnStartup begins the database upgrade or
            // synchronization, so their progress reaches the splash screen from the start.
            DAEIOBoard.DACommon.CurrentObject.DALocal.UpgradeDBProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(DACommon_ProgressChanged);
            DAEIOBoard.DACommon.CurrentObject.SyncEngine.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(DACommon_ProgressChanged);
            DAEIOBoard.DACommon.CurrentObject.SyncEngine.SynchronizationCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(SyncEngine_SynchronizationCompleted);

            //Инициализируем необходимые компоненты доступа
            if (DAEIOBoard.DASettings.OrganizationSys > 0 && !String.IsNullOrEmpty(DAEIOBoard.DASettings.AdminUserName))
            {
                // The offset is stored in minutes; for example 180 becomes new TimeSpan(0, 180,
                // 0), which is three hours. It is applied only when an organization and an admin
                // user name are configured.
                if (DAEIOBoard.DASettings.ServerTimeZoneOffSet != null)
                    DAEIOBoard.DACommon.CurrentObject.DAServer.ServerTimeZoneOffset = new TimeSpan(0, DAEIOBoard.DASettings.ServerTimeZoneOffSet.Value, 0);
            }

            //параметры заставки
            splashScreen = new CustomSplashScreen();
            splashScreen.CopyrightText = "Copyright © 2003-" + System.DateTime.Now.Year.ToString();
            splashScreen.VersionText = "v. " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            System.Diagnostics.Trace.WriteLine(splashScreen.VersionText);
        }
        void DACommon_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            try
            {
                // Progress events can come from worker threads, so the message is built and shown
                // on the UI thread. This keeps the null check of splashScreen in step with the
                // Loaded handler, which clears it on that same thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // For example, 40 percent with the state "Upgrading" gives "40% Upgrading".
                    string msg = string.Format("{0}% {1}", e.ProgressPercentage, e.UserState);
                    if (splashScreen != null)
                        splashScreen.SetTextMessage(msg);
                    else if (this.MainWindow != null && this.MainWindow is MainWindow)
                        ((MainWindow)this.MainWindow).SetTextMessage(msg);
                    else
                        System.Diagnostics.Trace.WriteLine(msg);
                }));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
        }
        /// <summary>
        /// Only traces the error of a synchronization run; OnStartup detaches this handler once the
        /// main window is shown.
        /// </summary>
        void SyncEngine_SynchronizationCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                    System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(e.Error));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            //excludes multiple instances of the application
            bool createdNew;
            bool isNewDBFiles = false;
            string assemblyVersion;
            // With initiallyOwned true, the first process to create the name gets createdNew true;
            // any later launch gets false and takes the else branch.
            mutex = new System.Threading.Mutex(true, "ZenreVio", out createdNew);
            if (createdNew)//if we have the first instance of program
            {
                try
                {
                    InitApplication();
                    /* Task for application initialization*/
                    splashScreen.Show();
                    splashScreen.SetTextMessage("Initializing the application.");
                    // The task is created unstarted so the continuation can be attached before
                    // Start is called at the end.
                    Task<bool> startupTask = new Task<bool>(() =>
                    {
                        try
                        {
                            splashScreen.SetTextMessage("Checking application registration.", System.Windows.Media.Colors.Blue);
                            if (!Activation.CheckRegisteredVersion())
                            {
                                splashScreen.SetTextMessage("Activation failed.", System.Windows.Media.Colors.Red);
                                // Shutdown has to run on the UI thread, so it is queued through
                                // the dispatcher. Returning false then stops the continuation from
                                // opening the main window.
                                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, () =>
                                {
                                    System.Windows.Application.Current.Shutdown();
                                });
                                return false;
                            }

                            try
                            {
                                // Pooled connections are cleared, this user's sqlservr processes
                                // are stopped and the user-instance registry key is removed, in
                                // that order, before the database files are removed or created.
                                System.Data.SqlClient.SqlConnection.ClearAllPools();
                                KillLocalSqlProcess();
                                RemoveSQLLocalInstanceRegKey();
                                // When no database version has been recorded, the existing files
                                // are removed so that CreateDBFiles starts from scratch.
                                if (DAEIOBoard.DASettings.LocalDBVersion == "")
                                    DAEIOBoard.DACommon.CurrentObject.DALocal.RemoveDBFiles();
                                // isNewDBFiles is used later to force the upgrade script and the
                                // first synchronization.
                                isNewDBFiles = DAEIOBoard.DACommon.CurrentObject.DALocal.CreateDBFiles();

                                splashScreen.SetTextMessage("Connecting to the local database...", System.Windows.Media.Colors.Blue);
                                DAEIOBoard.DACommon.CurrentObject.DALocal.TestConnection();
                                splashScreen.SetTextMessage("Connected to the local database.", System.Windows.Media.Colors.Blue);
                            }
                            catch (Exception ex)
                            {
                                splashScreen.SetTextMessage("Failed to open the local database.", System.Windows.Media.Colors.Red);
                                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, () =>
                                {
                                    AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, false);
                                    System.Windows.Application.Current.Shutdown();
                                });
                                return false;
                            }


                            /*load procedures into the database*/
                            try
                            {
                                assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
                                if (DAEIOBoard.DASettings.LocalDBVersion != assemblyVersion | isNewDBFiles)
                                {
                                    DAEIOBoard.DACommon.CurrentObject.DALocal.ExecuteDBUpgradeScript(isNewDBFiles);
                                    // The version is stored only after the script succeeds; if the
                                    // script throws, the old value stays and the upgrade is tried
                                    // again on the next start.
                                    DAEIOBoard.DASettings.LocalDBVersion = assemblyVersion;
                                }
                            }
                            catch (Exception ex)
                            {
                                splashScreen.SetTextMessage("Failed to upgrade the local database.", System.Windows.Media.Colors.Red);
                                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, () =>
                                {
                                    AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, false);
                                    System.Windows.Application.Current.Shutdown();
                                });
                                return false;
                            }

                            //Now we able to do syncronization
                            if (ZenreVio.MainWindow.HasValidConfigurations)
                            {
                                // Synchronization runs in the background and reports through
                                // DACommon_ProgressChanged. It starts only when the configuration
                                // is valid and either the database is new or auto-sync is enabled.
                                if (isNewDBFiles || DAEIOBoard.DASettings.EnableAutoSynch)
                                    DAEIOBoard.DACommon.CurrentObject.SyncEngine.SynchronizeAsync(DAEIOBoard.SyncEngineRunMode.SyncWithOfflineUpdates);
                            }

                            try
                            {
                                LoadAssemblies();
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(ex));
                            }

                        }
                        catch (Exception ex)
                        {
                            // Errors that reach this point are only traced and the task still
                            // returns true, so the main window opens anyway.
                            System.Diagnostics.Trace.WriteLine(HelperLibrary.AdvMessageBox.PrintExceptionRec(ex));
                        }
                        return true;
                    });
                    // FromCurrentSynchronizationContext is taken inside OnStartup on the UI
                    // thread, which is why the continuation may create and show windows.
                    startupTask.ContinueWith((t) =>
                        {
                            /* Executed on UI thread.*/
                            if (startupTask.Result)
                            {
                                var instance = ZenreVio.MainWindow.GetInstance;
                                // Closing the splash screen and clearing the field only after the
                                // main window has loaded sends later progress messages to the main
                                // window.
                                instance.Loaded += (sender, args) =>
                                    {
                                        splashScreen.Close();
                                        splashScreen = null;
                                    };
                                this.MainWindow = instance; // MUST be set before calling Show
                                instance.Show();
                                // The relay is set up only after the checks pass and the main window it reports to is shown.
                                ConsumerConfiguration.Configurator.Configure();
                                // After this, completed synchronizations are no longer traced by
                                // this class.
                                DAEIOBoard.DACommon.CurrentObject.SyncEngine.SynchronizationCompleted -= SyncEngine_SynchronizationCompleted;
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    startupTask.Start();
                }
                catch (Exception ex)
                {
                    AdvMessageBox.Show(ex, "Fatal Error", AdvMessageBoxIcon.Error, false);
                }
                finally
                {
                    // Releases the startup ownership of the mutex. The field keeps the mutex open,
                    // so the name still marks a running instance.
                    mutex.ReleaseMutex();
                }
            }
            else//if we have addition instance of program
            {
                //bring previous instance to top
                System.Diagnostics.Process curProcess = System.Diagnostics.Process.GetCurrentProcess();
                // Every process with the same name except this one that has a main window is
                // maximized and brought to the front.
                foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcessesByName(curProcess.ProcessName))
                {
                    if ((p.Handle != curProcess.Handle) && (p != null) && (p.MainWindowHandle != IntPtr.Zero))
                    {
                        HelperLibrary.User32.ShowWindow(p.MainWindowHandle, HelperLibrary.User32.ShowWindowFlags.Maximize);
                        HelperLibrary.User32.SetForegroundWindow(p.MainWindowHandle);//bring process to front
                    }
                }

                // This launch only activates the running instance, then ends.
                Current.Shutdown();
            }
        }
        /// <summary>
        /// Opens the current user's SQL Server key for writing and deletes its UserInstances
        /// subtree if it exists; a missing key or subkey leaves everything unchanged.
        /// </summary>
        private void RemoveSQLLocalInstanceRegKey()
        {
            string sqlServerKeyPath = @"SOFTWARE\Microsoft\Microsoft SQL Server";

            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sqlServerKeyPath, true))
            {
                if (key != null && key.GetSubKeyNames().Contains("UserInstances"))
                    key.DeleteSubKeyTree("UserInstances");
            }
        }
        /// <summary>
        /// Stops only the sqlservr processes whose owner matches the current user name. Each
        /// failure is traced and the loop moves on to the next process.
        /// </summary>
        private void KillLocalSqlProcess()
        {
            // https://stackoverflow.com/questions/5186293/c-sharp-kill-process-by-name
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("sqlservr");
            if (processes != null)
            {
                System.Diagnostics.Trace.WriteLine($"Found {processes.Length} processes with name sqlservr");
                foreach (System.Diagnostics.Process process in processes)
                {
                    try
                    {
                        // GetProcessOwner returns null when the owner can't be read, and null
                        // never matches the user name, so that process is left running.
                        if (GetProcessOwner(process.Id) == Environment.UserName)
                        {
                            System.Diagnostics.Trace.WriteLine("Killing sqlservr process running for username " + Environment.UserName);
                            process.Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Could not kill process. Process may have already exited.");
                        System.Diagnostics.Trace.WriteLine(ex);
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the process through WMI's Win32_Process class and calls its GetOwner method.
        /// That method fills the array with the user name and the domain and returns 0 on success.
        /// </summary>
        public string GetProcessOwner(int processId)
        {
            string query = "SELECT * FROM Win32_Process WHERE ProcessID = " + processId;
            using System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query);
            using System.Management.ManagementObjectCollection processList = searcher.Get();

            foreach (System.Management.ManagementObject process in processList)
            {
                using (process)
                {
                    string[] owner = new string[] { string.Empty, string.Empty };

                    if (Convert.ToInt32(process.InvokeMethod("GetOwner", owner)) == 0)
                        return owner[0];
                }
            }
            // Reached when no process has this id or GetOwner reports a failure.
            return null;
        }
        private void LoadAssemblies()
        {
            // The formatted result is thrown away and the object is disposed at once; these calls
            // only use types from these libraries while the startup task is still running.
            Functions.FormatPhoneNumber("2025550143", GlobalLibrary.PhoneNumberFormats.National);
            (new SerialPortLibrary.DACom()).Dispose();
        }
        #endregion



    }

}
