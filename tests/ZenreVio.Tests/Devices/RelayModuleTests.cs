using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SocketConnectors;
using Xunit;

namespace ZenreVio.Tests.Devices
{
    /// <summary>
    /// The relay module is played by a loopback client that connects in.
    /// </summary>
    public class RelayModuleTests
    {
        private readonly BlockingCollection<bool> statuses = new BlockingCollection<bool>();

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void NextStatus(bool expected)
        {
            Assert.True(statuses.TryTake(out bool status, 5000), "No status came.");
            Assert.Equal(expected, status);
        }

        [Fact]
        public void ConnectedModule_StatesReachCallback_DropShowsStatus()
        {
            int port = FreePort();
            var states = new BlockingCollection<Dictionary<string, int>>();
            try
            {
                SocketServer.SetupServer("127.0.0.1", port, states.Add, statuses.Add);
                NextStatus(true);
                using (var module = new TcpClient("127.0.0.1", port))
                {
                    NextStatus(false);
                    var writer = new StreamWriter(module.GetStream()) { AutoFlush = true };
                    // A line that is not a state message is passed over, as are other keys.
                    writer.Write("hello\n{\"relay1State\":0,\"relay2State\":1,\"temperature\":21}\n");
                    Assert.True(states.TryTake(out Dictionary<string, int> state, 5000));
                    Assert.Equal(new Dictionary<string, int> { ["relay1State"] = 0, ["relay2State"] = 1 }, state);
                }
                NextStatus(true);
            }
            finally
            {
                SocketServer.CloseAllSockets();
            }
        }

        [Fact]
        public void CloseAllSockets_ClosesModuleAndListener_SetupServerListensAgainOnSamePort()
        {
            int port = FreePort();
            try
            {
                // As Configurator.Configure, then ReConfigure.
                SocketServer.SetupServer("127.0.0.1", port, state => { }, statuses.Add);
                NextStatus(true);
                using (var module = new TcpClient("127.0.0.1", port))
                {
                    NextStatus(false);
                    SocketServer.CloseAllSockets();
                    module.ReceiveTimeout = 5000;
                    Assert.Equal(0, module.GetStream().Read(new byte[1], 0, 1));
                }
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));

                SocketServer.SetupServer("127.0.0.1", port, state => { }, statuses.Add);
                // Only the new listener's status: the connection closed on purpose was not reported as lost.
                NextStatus(true);
                using (var module = new TcpClient("127.0.0.1", port))
                {
                    NextStatus(false);
                }
            }
            finally
            {
                SocketServer.CloseAllSockets();
            }
        }
    }
}
