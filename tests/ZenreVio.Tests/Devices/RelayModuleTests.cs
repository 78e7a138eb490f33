using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SocketConnectors;
using Xunit;

namespace ZenreVio.Tests.Devices
{
    public class RelayModuleTests
    {
        [Fact]
        public void RelayStates_ReachStateCallback_AndLostConnection_ReachesStatusCallback()
        {
            // The relay module, on loopback.
            var module = new TcpListener(IPAddress.Loopback, 0);
            module.Start();
            int port = ((IPEndPoint)module.LocalEndpoint).Port;
            var states = new BlockingCollection<Dictionary<string, int>>();
            var statuses = new BlockingCollection<bool>();
            try
            {
                // As Configurator.ReConfigure.
                SocketServer.CloseAllSockets();
                SocketServer.SetupServer("127.0.0.1", port, (state) => states.Add(state), (showStatus) => statuses.Add(showStatus));

                using (TcpClient connection = module.AcceptTcpClient())
                {
                    Assert.True(statuses.TryTake(out bool connectedStatus, 5000));
                    Assert.False(connectedStatus);

                    var writer = new StreamWriter(connection.GetStream()) { AutoFlush = true };
                    writer.Write("{\"relay1State\":0,\"relay2State\":1,\"temperature\":21}\n");
                    Assert.True(states.TryTake(out Dictionary<string, int> state, 5000));
                    Assert.Equal(new Dictionary<string, int> { ["relay1State"] = 0, ["relay2State"] = 1 }, state);

                    // A line that is not a state message is passed over.
                    writer.Write("hello\n{\"relay2State\":0}\n");
                    Assert.True(states.TryTake(out state, 5000));
                    Assert.Equal(0, state["relay2State"]);
                }

                // The module drops the connection.
                Assert.True(statuses.TryTake(out bool lostStatus, 5000));
                Assert.True(lostStatus);
            }
            finally
            {
                // As Configurator.StopChecking.
                SocketServer.CloseAllSockets();
                SocketServer.StopTimmer();
                module.Stop();
            }
        }
    }
}
