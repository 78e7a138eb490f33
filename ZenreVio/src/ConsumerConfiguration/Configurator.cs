/*
 * Starts, restarts and stops a socket server for the selected input module, and turns the relay
 * states and connection status it reports into UI changes. WebInputModuleExecutor locks or unlocks
 * the screen and shows or clears a disconnected message. Configure and ReConfigure pass the same
 * two callbacks to SocketServer.SetupServer: one takes the state dictionary and one takes the
 * status flag. Both callbacks move onto the WPF dispatcher and read DASettings and MainWindow
 * state there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DAEIOBoard;

using HelperLibrary;

using static System.Net.IPAddress;
using static System.Environment;

using System.Diagnostics;
using System.Windows;
using SocketConnectors;
using Dns = System.Net.Dns;
using DnsEndPoint = System.Net.DnsEndPoint;

namespace ZenreVio.ConsumerConfiguration
{
    public static class Configurator
    {
        public static void Configure()
        {
            try
            {
                // Nothing starts until both a module and a port are selected; zero or negative
                // values count as unset.
                if (DASettings.InputSelectedModule <= 0 || DASettings.InputSelectedPort <= 0) return;

                var host = Dns.GetHostEntry(Dns.GetHostName());

                SocketServer.SetupServer(DASettings.InputSelectedDeviceIpAddress, DASettings.InputSelectedPort,
                    (state) =>
                    {
                        WebInputModuleExecutor.LockScreen(state);

                    }, (showStatus) =>
                    {
                        WebInputModuleExecutor.ShowHideStatus(showStatus);
                    });
            }
            catch (Exception e)
            {
                // Setup failures are only traced, so the caller carries on without a server.
                Trace.WriteLine(e.PrintExceptionRec());
            }
        }
        public static void ReConfigure()
        {
            try
            {
                // Unlike Configure, this checks only the port.
                if (DASettings.InputSelectedPort <= 0) return;

                var host = Dns.GetHostEntry(Dns.GetHostName());

                var selectedIp = DASettings.InputSelectedDeviceIpAddress;

                // Existing sockets are closed before the server is set up again with the current
                // settings.
                SocketServer.CloseAllSockets();

                SocketServer.SetupServer(selectedIp, DASettings.InputSelectedPort, (state) =>
                {
                    WebInputModuleExecutor.LockScreen(state);

                }, (showStatus) =>
                {
                    WebInputModuleExecutor.ShowHideStatus(showStatus);
                });
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.PrintExceptionRec());
            }
        }
        public static void StopChecking()
        {
            SocketServer.CloseAllSockets();
            SocketServer.StopListening();
            // Clears the status-bar device message once checking stops.
            WebInputModuleExecutor.ShowHideStatus(false);
        }
    }
    public static class WebInputModuleExecutor
    {
        #region Private Variables
        private static readonly object _lock = new object();
        /// <summary>
        /// Settings and setup views; LockScreen ignores an incoming lock while one of these is
        /// current.
        /// </summary>
        private static readonly HashSet<Views> ExcludeViews = new HashSet<Views>
        {
            Views.Settings,
            Views.InputSettings,
            Views.Activation,
            Views.InputConfigurations,
            Views.RollCallProfiles,
            Views.CommSettings,
            Views.CommSettingsOption,
            Views.CommSettingsBaud,
            Views.CommSettingsPort,
            Views.ActionSetting,
            Views.ConnectionSettings,
            Views.StatusBoardSettings,
            Views.SystemSettings,
            Views.MusterConfigSetting,
            Views.HardwareSettings,
        };
        #endregion

        #region Public Methods. 

        public static bool IsAdminViewActive(Views currentView)
        {
            // Activation is in the set, but it is not counted as an admin view here, though
            // LockScreen still skips locking on it.
            return currentView != Views.Activation && ExcludeViews.Contains(currentView);
        }
        public static void LockScreen(Dictionary<string,int> inputStates)
        {
            // Invoke blocks the socket thread until the UI thread has applied the change.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                lock (_lock)
                {
                    bool isLocked;
                    // With input 2 selected, the key is "relay2State"; the screen counts as locked
                    // only when that key is present with value 1.
                    var key = $"relay{DASettings.InputModuleSelectedInput}State";

                    isLocked = inputStates.ContainsKey(key) && inputStates[key] == 1;

                    if (isLocked && MainWindow.CurrentControlEventArgs != null &&
                        ExcludeViews.Contains(MainWindow.CurrentControlEventArgs.View)) return;
                    // These returns make the method do nothing when the requested state matches
                    // MainWindow's current one, so repeated reports don't reload the view.
                    if (isLocked && MainWindow.GetInstance.IsLocked) return;
                    if (!isLocked && !MainWindow.GetInstance.IsLocked) return;

                    if(!isLocked)
                    {
                        DASettings.InputLocked = false;
                    }
                    // Locking shows the LockMustering view; unlocking reloads the view saved in
                    // CurrentControlEventArgs.
                    LoadForm.LoadContainAreaUC(isLocked
                        ? new ControlsEventArgs.ControlEventArgs(Views.LockMustering)
                        : MainWindow.CurrentControlEventArgs);
                }
            });

            
        }
        public static void ShowHideStatus(bool showStatus)
        {
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                // With no input selected, the disconnected message is never shown.
                if (showStatus && DASettings.InputModuleSelectedInput <= 0)
                {
                    showStatus = false;
                }

                var deviceMessage = showStatus ? $"| {DASettings.InputSelectedDeviceName} disconnected" : string.Empty;

                MainWindow.GetInstance.SetInputDeviceStatus(deviceMessage);
            });
        }
        #endregion

        #region Private Methods


        #endregion
    }
}
