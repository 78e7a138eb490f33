using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace EioboardAppUtilityService
{
    /// <summary>
    /// Hosts this program's utility service under HostName, so another program on this machine
    /// (the kiosk) can bring it to the front or hand it a user ID.
    /// </summary>
    public class AppUtilityServiceHostManager
    {
        public string HostName { get; set; }

        public event EventHandler<ActivateAppEventArgs> ActivateAppReceived;
        public event EventHandler<SendDataEventArgs> SendDataReceived;

        /// <summary>
        /// Starts listening. Throws when the endpoint cannot be created.
        /// </summary>
        public void Open()
        {
            NamedPipeServerStream server = AppUtilityServiceChannel.CreateServer(HostName);
            new Thread(() => Listen(server)) { IsBackground = true, Name = "AppUtilityService " + HostName }.Start();
        }

        private void Listen(NamedPipeServerStream server)
        {
            while (true)
            {
                try
                {
                    server.WaitForConnection();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[AppUtilityServiceHostManager]: " + ex.Message);
                    server.Dispose();
                    return;
                }

                NamedPipeServerStream connection = server;
                ThreadPool.QueueUserWorkItem(_ => Serve(connection));
                try
                {
                    // The next instance listens while this call is served.
                    server = AppUtilityServiceChannel.CreateServer(HostName);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[AppUtilityServiceHostManager]: " + ex.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// Answers one call. The reply goes back once the event handlers have run.
        /// </summary>
        private void Serve(NamedPipeServerStream connection)
        {
            try
            {
                using (connection)
                using (var reader = new BinaryReader(connection, Encoding.UTF8, true))
                using (var writer = new BinaryWriter(connection, Encoding.UTF8, true))
                {
                    string operation = reader.ReadString();
                    string argument = reader.ReadString();
                    switch (operation)
                    {
                        case AppUtilityServiceChannel.ActivateApp:
                            ActivateAppReceived?.Invoke(this, new ActivateAppEventArgs(argument));
                            break;
                        case AppUtilityServiceChannel.SendData:
                            SendDataReceived?.Invoke(this, new SendDataEventArgs(argument));
                            break;
                        case AppUtilityServiceChannel.Unsubscribe:
                            // No subscription is kept, so there is nothing to undo.
                            break;
                        default:
                            writer.Write("Unknown operation: " + operation);
                            writer.Flush();
                            return;
                    }
                    writer.Write(AppUtilityServiceChannel.Done);
                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[AppUtilityServiceHostManager]: " + ex.Message);
            }
        }
    }

    public class ActivateAppEventArgs : EventArgs
    {
        public ActivateAppEventArgs(string appId)
        {
            AppId = appId;
        }

        /// <summary>
        /// The program asked to come to the front, e.g. "mustering".
        /// </summary>
        public string AppId { get; private set; }
    }

    public class SendDataEventArgs : EventArgs
    {
        public SendDataEventArgs(string data)
        {
            Data = data;
        }

        /// <summary>
        /// A user ID or PIN.
        /// </summary>
        public string Data { get; private set; }
    }

    /// <summary>
    /// The transport shared by the host and the client: a named pipe per host name (a local
    /// socket outside Windows). A call is one connection that carries the operation name and its
    /// argument; the host answers Done.
    /// </summary>
    internal static class AppUtilityServiceChannel
    {
        internal const string ActivateApp = "ActivateApp";
        internal const string SendData = "SendData";
        internal const string Unsubscribe = "Unsubscribe";
        internal const string Done = "Done";

        internal static string PipeName(string hostName)
        {
            return "EioboardAppUtilityService." + hostName;
        }

        internal static NamedPipeServerStream CreateServer(string hostName)
        {
            return new NamedPipeServerStream(PipeName(hostName), PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte);
        }
    }
}
