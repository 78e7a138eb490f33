/*
 * Accepts TCP connections from the relay module, reads newline-delimited JSON on one background
 * thread per connection, and passes each line's relay states to the state callback. SetupServer
 * stores the callbacks, starts the listener and an accept thread. AcceptConnections adds each
 * connection to the shared list and starts a ReadStates thread, which removes the connection when
 * its stream ends. The listener, the connection list and the callbacks are shared under _lock,
 * while callbacks are copied out and run after it is released. Status true is reported at setup
 * and when the last connection drops, and false when the first one arrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SocketConnectors
{
    /// <summary>
    /// Listens for the network input-relay module, which connects in and sends its state as one
    /// JSON object per line, e.g. {"relay1State":1,"relay2State":0}; every relay{N}State value
    /// goes to the state callback. The status callback gets true while no module is connected
    /// (or when the listener cannot start) and false once one is.
    /// </summary>
    public static class SocketServer
    {
        /// <summary>
        /// Callbacks are only read under this lock and invoked after it is released, so a slow
        /// callback does not block the accept and reader threads.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Matches keys such as "relay1State" or "relay12State"; "relayState" and "relay1state" do
        /// not match.
        /// </summary>
        private static readonly Regex RelayStateKey = new Regex(@"^relay\d+State$");
        /// <summary>
        /// Connections still being read. A reader thread checks membership to decide whether to
        /// keep delivering states and whether its end counts as a lost connection.
        /// </summary>
        private static readonly List<TcpClient> clients = new List<TcpClient>();
        private static TcpListener listener;
        private static Action<Dictionary<string, int>> inputStatesCallback;
        private static Action<bool> showStatusCallback;

        /// <summary>
        /// Listens on ipAddress:port and accepts the module's connections.
        /// </summary>
        public static void SetupServer(string ipAddress, int port, Action<Dictionary<string, int>> onInputStates, Action<bool> onShowStatus)
        {
            TcpListener newListener;
            lock (_lock)
            {
                inputStatesCallback = onInputStates;
                showStatusCallback = onShowStatus;
                try
                {
                    // IPAddress.Parse throws on text that is not an address, which is caught and
                    // logged just like a failure to bind.
                    newListener = new TcpListener(IPAddress.Parse(ipAddress), port);
                    newListener.Start();
                    // The field is set only after Start succeeds; on failure it keeps its previous
                    // value.
                    listener = newListener;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(String.Format("[SocketServer]: cannot listen on {0}:{1}: {2}", ipAddress, port, ex.GetBaseException().Message));
                    newListener = null;
                }
            }
            // Runs outside the lock. It reports true both after a successful start, since nothing
            // is connected yet, and after a failure.
            onShowStatus?.Invoke(true);
            if (newListener != null)
            {
                // The thread keeps its own listener reference so it can later tell whether that
                // listener was stopped or replaced.
                new Thread(() => AcceptConnections(newListener)) { IsBackground = true, Name = "SocketServer" }.Start();
            }
        }

        /// <summary>
        /// Stops the listener and closes the accepted connections without reporting them as lost.
        /// </summary>
        public static void CloseAllSockets()
        {
            lock (_lock)
            {
                StopListening();
                clients.ForEach(client => client.Close());
                clients.Clear();
            }
        }

        /// <summary>
        /// Stops accepting the module's connections.
        /// </summary>
        public static void StopListening()
        {
            lock (_lock)
            {
                listener?.Stop();
                listener = null;
            }
        }

        private static void AcceptConnections(TcpListener current)
        {
            while (true)
            {
                TcpClient connection;
                try
                {
                    connection = current.AcceptTcpClient();
                }
                catch (Exception ex)
                {
                    // Stopping the listener ends the wait with an exception too.
                    Trace.WriteLine("[SocketServer]: " + ex.GetBaseException().Message);
                    return;
                }
                Action<bool> report = null;
                lock (_lock)
                {
                    // A connection accepted after StopListening or a newer SetupServer is closed,
                    // and this accept loop ends.
                    if (listener != current)
                    {
                        connection.Close();
                        return;
                    }
                    clients.Add(connection);
                    // Only the first connection switches the status to false; a second module
                    // connecting while one is already connected reports nothing.
                    if (clients.Count == 1)
                    {
                        report = showStatusCallback;
                    }
                }
                report?.Invoke(false);
                new Thread(() => ReadStates(connection)) { IsBackground = true, Name = "SocketServer" }.Start();
            }
        }

        private static void ReadStates(TcpClient connection)
        {
            try
            {
                using (var streamReader = new StreamReader(connection.GetStream(), Encoding.UTF8))
                {
                    string line;
                    // ReadLine returns null when the module closes its side; a reset connection
                    // throws instead and is handled by the outer catch.
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0)
                        {
                            continue;
                        }
                        Dictionary<string, int> states;
                        try
                        {
                            // A line that is not a JSON object throws a JsonException and is
                            // skipped; the connection stays open.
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
                            // Once CloseAllSockets has removed this connection, no further states
                            // are delivered and nothing is reported.
                            if (!clients.Contains(connection))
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

            Action<bool> report = null;
            lock (_lock)
            {
                // Only a connection still in the list was lost; CloseAllSockets empties the list.
                if (clients.Remove(connection))
                {
                    connection.Close();
                    // Example with two connections: the first drop leaves a count of 1 and reports
                    // nothing, and the second drop leaves 0 and reports true.
                    if (clients.Count == 0)
                    {
                        report = showStatusCallback;
                    }
                }
            }
            report?.Invoke(true);
        }

        /// <summary>
        /// Takes every relay{N}State number from one JSON object.
        /// </summary>
        private static Dictionary<string, int> ParseStates(string line)
        {
            var states = new Dictionary<string, int>();
            foreach (JProperty property in JObject.Parse(line).Properties())
            {
                // {"relay1State":1,"relay2State":"0","mode":2} gives only relay1State=1, because
                // string values and non-matching keys are dropped.
                if (RelayStateKey.IsMatch(property.Name) && property.Value.Type == JTokenType.Integer)
                {
                    states[property.Name] = property.Value.Value<int>();
                }
            }
            return states;
        }
    }
}
