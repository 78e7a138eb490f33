using System;
using System.IO;
using System.IO.Pipes;
using System.ServiceModel;
using System.Text;
using EioboardAppUtilityService;

namespace EioboardAppUtilityClientService
{
    /// <summary>
    /// Implemented by the window that uses AppUtilityServiceClientManager and passed to it in an
    /// InstanceContext. The host sends no callbacks, so it has no members.
    /// </summary>
    public interface IAppUtilityServiceClientManagerCallback
    {
    }

    /// <summary>
    /// Calls the utility service that another program on this machine hosts under HostName.
    /// Creating it contacts nothing.
    /// </summary>
    public class AppUtilityServiceClientManager
    {
        private AppUtilityServiceClient client;

        public string HostName { get; set; }

        public AppUtilityServiceClient AppUtilityServiceClient
        {
            get
            {
                if (client == null)
                {
                    client = new AppUtilityServiceClient(HostName);
                }
                return client;
            }
        }

        /// <summary>
        /// Starts over with a new client for the given caller. Like opening a proxy, this
        /// contacts nothing; the next call does.
        /// </summary>
        public void SetInstanceContext(InstanceContext instanceContext)
        {
            client = new AppUtilityServiceClient(HostName);
        }
    }

    public class AppUtilityServiceClient
    {
        /// <summary>
        /// How long a call waits for the host to accept it.
        /// </summary>
        private const int ConnectTimeoutMilliseconds = 500;

        private readonly string hostName;

        internal AppUtilityServiceClient(string hostName)
        {
            this.hostName = hostName;
        }

        /// <summary>
        /// Asks the host to bring the program appId to the front.
        /// </summary>
        public void ActivateApp(string appId)
        {
            Call(AppUtilityServiceChannel.ActivateApp, appId);
        }

        /// <summary>
        /// Hands the host a user ID or PIN.
        /// </summary>
        public void SendData(string data)
        {
            Call(AppUtilityServiceChannel.SendData, data);
        }

        public void Unsubscribe()
        {
            Call(AppUtilityServiceChannel.Unsubscribe, String.Empty);
        }

        /// <summary>
        /// Throws EndpointNotFoundException when nothing hosts HostName, and
        /// CommunicationException when the host does not answer Done.
        /// </summary>
        private void Call(string operation, string argument)
        {
            using (var pipe = new NamedPipeClientStream(".", AppUtilityServiceChannel.PipeName(hostName), PipeDirection.InOut))
            {
                try
                {
                    pipe.Connect(ConnectTimeoutMilliseconds);
                }
                catch (TimeoutException ex)
                {
                    throw new EndpointNotFoundException(String.Format("There was no endpoint listening for '{0}'.", hostName), ex);
                }

                string reply;
                try
                {
                    using (var writer = new BinaryWriter(pipe, Encoding.UTF8, true))
                    using (var reader = new BinaryReader(pipe, Encoding.UTF8, true))
                    {
                        writer.Write(operation);
                        writer.Write(argument ?? String.Empty);
                        writer.Flush();
                        reply = reader.ReadString();
                    }
                }
                catch (IOException ex)
                {
                    throw new CommunicationException(String.Format("The call {0} to '{1}' failed.", operation, hostName), ex);
                }
                if (reply != AppUtilityServiceChannel.Done)
                {
                    throw new CommunicationException(reply);
                }
            }
        }
    }
}
