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

        [Fact]
        public void ModuleChange_Reconnects_AndStoppedListener_StartsAgain()
        {
            var moduleA = new TcpListener(IPAddress.Loopback, 0);
            var moduleB = new TcpListener(IPAddress.Loopback, 0);
            moduleA.Start();
            moduleB.Start();
            var statuses = new BlockingCollection<bool>();
            System.Action<int> reConfigure = port =>
            {
                // As Configurator.ReConfigure after InputSettingsUC/InputConfigurationsUC save the module.
                SocketServer.CloseAllSockets();
                SocketServer.SetupServer("127.0.0.1", port, (state) => { }, (showStatus) => statuses.Add(showStatus));
            };
            System.Func<TcpListener, TcpClient> accept = module =>
            {
                var connection = module.AcceptTcpClientAsync();
                Assert.True(connection.Wait(10000), "The listener did not connect to the module.");
                return connection.Result;
            };
            try
            {
                reConfigure(((IPEndPoint)moduleA.LocalEndpoint).Port);
                using (TcpClient first = accept(moduleA))
                {
                    Assert.True(statuses.TryTake(out bool status, 5000));
                    Assert.False(status);

                    // Another module is chosen: the old connection is closed on purpose, not reported lost.
                    reConfigure(((IPEndPoint)moduleB.LocalEndpoint).Port);
                    using (TcpClient second = accept(moduleB))
                    {
                        Assert.True(statuses.TryTake(out status, 5000));
                        Assert.False(status);
                        first.ReceiveTimeout = 5000;
                        Assert.Equal(0, first.GetStream().Read(new byte[1], 0, 1));

                        // "None" is chosen (Configurator.StopChecking), then a module again.
                        SocketServer.CloseAllSockets();
                        SocketServer.StopTimmer();
                        reConfigure(((IPEndPoint)moduleA.LocalEndpoint).Port);
                        using (TcpClient third = accept(moduleA))
                        {
                            Assert.True(statuses.TryTake(out status, 5000));
                            Assert.False(status);
                            Assert.Empty(statuses.ToArray());
                        }
                    }
                }
            }
            finally
            {
                SocketServer.CloseAllSockets();
                SocketServer.StopTimmer();
                moduleA.Stop();
                moduleB.Stop();
            }
        }
    }
}
