using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace SocketConnectors
{
    /// <summary>
    /// Keeps a TCP connection to the network input-relay module. The module sends its state as
    /// one JSON object per line, e.g. {"relay1State":1,"relay2State":0}; every relay{N}State value
    /// goes to the state callback. The status callback gets true when the module cannot be reached
    /// or the connection is lost, and false once it is connected again. A timer reconnects.
    /// </summary>
    public static class SocketServer
    {
        /// <summary>
        /// How often the timer checks the connection and reconnects.
        /// </summary>
        private const int ReconnectPeriodMilliseconds = 5000;
        private const int ConnectTimeoutMilliseconds = 3000;

        private static readonly object _lock = new object();
        private static readonly Regex RelayStateKey = new Regex(@"^relay\d+State$");
        private static Timer timer;
        private static string deviceIpAddress;
        private static int devicePort;
        private static Action<Dictionary<string, int>> inputStatesCallback;
        private static Action<bool> showStatusCallback;
        private static TcpClient client;
        private static bool connecting;
        private static bool? lastShowStatus;

        /// <summary>
        /// Connects to the module at ipAddress:port now and on every timer tick while not
        /// connected.
        /// </summary>
        public static void SetupServer(string ipAddress, int port, Action<Dictionary<string, int>> onInputStates, Action<bool> onShowStatus)
        {
            lock (_lock)
            {
                deviceIpAddress = ipAddress;
                devicePort = port;
                inputStatesCallback = onInputStates;
                showStatusCallback = onShowStatus;
                lastShowStatus = null;
                if (timer == null)
                {
                    timer = new Timer(Timer_Tick);
                }
                timer.Change(0, ReconnectPeriodMilliseconds);
            }
        }

        /// <summary>
        /// Closes the connection without reporting it as lost.
        /// </summary>
        public static void CloseAllSockets()
        {
            lock (_lock)
            {
                if (client != null)
                {
                    client.Close();
                    client = null;
                }
            }
        }

        /// <summary>
        /// Stops reconnecting.
        /// </summary>
        public static void StopTimmer()
        {
            lock (_lock)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        private static void Timer_Tick(object state)
        {
            string ipAddress;
            int port;
            lock (_lock)
            {
                if (client != null || connecting || timer == null)
                {
                    return;
                }
                connecting = true;
                ipAddress = deviceIpAddress;
                port = devicePort;
            }

            var newClient = new TcpClient();
            bool connected = false;
            try
            {
                connected = newClient.ConnectAsync(ipAddress, port).Wait(ConnectTimeoutMilliseconds);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("[SocketServer]: cannot connect to {0}:{1}: {2}", ipAddress, port, ex.GetBaseException().Message));
            }

            Action report;
            bool current = false;
            lock (_lock)
            {
                connecting = false;
                // A Setup or Stop while connecting makes this attempt stale.
                bool stale = timer == null || ipAddress != deviceIpAddress || port != devicePort;
                if (!connected || stale)
                {
                    newClient.Close();
                    report = stale ? null : StatusReport(true);
                }
                else
                {
                    client = newClient;
                    current = true;
                    report = StatusReport(false);
                }
            }
            report?.Invoke();
            if (!current)
            {
                return;
            }

            var reader = new Thread(() => ReadStates(newClient)) { IsBackground = true, Name = "SocketServer" };
            reader.Start();
        }

        private static void ReadStates(TcpClient connection)
        {
            try
            {
                using (var streamReader = new StreamReader(connection.GetStream(), Encoding.UTF8))
                {
                    string line;
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0)
                        {
                            continue;
                        }
                        Dictionary<string, int> states;
                        try
                        {
                            states = ParseStates(line);
                        }
                        catch (JsonException ex)
                        {
                            Trace.WriteLine("[SocketServer]: not a state message: " + ex.Message);
                            continue;
                        }
                        Action<Dictionary<string, int>> callback;
                        lock (_lock)
                        {
                            if (client != connection)
                            {
                                return;
                            }
                            callback = inputStatesCallback;
                        }
                        callback?.Invoke(states);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[SocketServer]: " + ex.GetBaseException().Message);
            }

            Action report = null;
            lock (_lock)
            {
                // Only a connection that is still current was lost; a closed one was closed on
                // purpose.
                if (client == connection)
                {
                    client.Close();
                    client = null;
                    report = StatusReport(true);
                }
            }
            report?.Invoke();
        }

        /// <summary>
        /// Takes every relay{N}State number from one JSON object.
        /// </summary>
        private static Dictionary<string, int> ParseStates(string line)
        {
            var states = new Dictionary<string, int>();
            using (JsonDocument document = JsonDocument.Parse(line))
            {
                foreach (JsonProperty property in document.RootElement.EnumerateObject())
                {
                    if (RelayStateKey.IsMatch(property.Name)
                        && property.Value.ValueKind == JsonValueKind.Number
                        && property.Value.TryGetInt32(out int value))
                    {
                        states[property.Name] = value;
                    }
                }
            }
            return states;
        }

        /// <summary>
        /// Called under the lock. Returns the call that tells the status callback about a change
        /// (null when nothing changed), to be made once the lock is released.
        /// </summary>
        private static Action StatusReport(bool showStatus)
        {
            if (lastShowStatus == showStatus)
            {
                return null;
            }
            lastShowStatus = showStatus;
            Action<bool> callback = showStatusCallback;
            return () => callback?.Invoke(showStatus);
        }
    }
}
