using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DAEIOBoard;
using ZenreVio.ConsumerConfiguration;
using ZenreVio.ControlsEventArgs;
using Xunit;

namespace ZenreVio.Tests.Devices
{
    /// <summary>
    /// The input-relay module, played by a client that connects in to the address and port the
    /// Inputs screen saves, through Configurator and WebInputModuleExecutor.
    /// </summary>
    [Collection("DASettings")]
    public class RelayModuleTests : DataFolderTest
    {
        private readonly string ipAddress;

        public RelayModuleTests()
            : base("Relay")
        {
            // A new device on the Inputs screen gets this PC's first IPv4 address; the port is a free one.
            ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
            var probe = new TcpListener(IPAddress.Parse(ipAddress), 0);
            probe.Start();
            DASettings.InputSelectedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            DASettings.InputSelectedModule = 1;
            DASettings.InputSelectedDeviceName = "Door";
            DASettings.InputSelectedDeviceIpAddress = ipAddress;
            DASettings.InputModuleSelectedInput = 2;
            MainWindow.CurrentControlEventArgs = new ControlEventArgs(Views.StatusBoard);
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
            Assert.True(SpinWait.SpinUntil(condition, 5000), what);
        }

        private static void WaitForStatus(string status)
        {
            WaitFor(() => MainWindow.GetInstance.InputDeviceStatus == status, "The status bar shows \"" + status + "\".");
        }

        [Fact]
        public void Module_ConnectsToSavedAddress_LocksAndUnlocksForSelectedInput()
        {
            try
            {
                Configurator.Configure();
                WaitForStatus("| Door disconnected");
                using (var module = new TcpClient(ipAddress, DASettings.InputSelectedPort))
                {
                    WaitForStatus("");
                    var writer = new StreamWriter(module.GetStream()) { AutoFlush = true };

                    // Only the selected input (relay2State) locks and unlocks; a line that is not a state message is passed over.
                    writer.Write("hello\n{\"relay1State\":0,\"relay2State\":1}\n");
                    WaitFor(() => LoadForm.Loaded?.View == Views.LockMustering, "The lock screen is loaded.");
                    // What the lock screen does when it shows.
                    MainWindow.GetInstance.IsLocked = DASettings.InputLocked = true;

                    writer.Write("{\"relay1State\":1,\"relay2State\":0}\n");
                    WaitFor(() => LoadForm.Loaded == MainWindow.CurrentControlEventArgs, "The view before the lock is loaded again.");
                    Assert.False(DASettings.InputLocked);
                }
                WaitForStatus("| Door disconnected");
            }
            finally
            {
                Configurator.StopChecking();
                MainWindow.GetInstance.IsLocked = DASettings.InputLocked = false;
            }
        }

        [Fact]
        public void ReConfigure_ClosesModule_ListensAgainOnSamePort_UntilStopChecking()
        {
            try
            {
                Configurator.Configure();
                using (var module = new TcpClient(ipAddress, DASettings.InputSelectedPort))
                {
                    WaitForStatus("");
                    // Saved on the Inputs screen: the module's connection is closed and the server set up again.
                    Configurator.ReConfigure();
                    module.ReceiveTimeout = 5000;
                    Assert.Equal(0, module.GetStream().Read(new byte[1], 0, 1));
                    WaitForStatus("| Door disconnected");
                }
                using (var module = new TcpClient(ipAddress, DASettings.InputSelectedPort))
                {
                    WaitForStatus("");
                }
                WaitForStatus("| Door disconnected");

                Configurator.StopChecking();
                WaitForStatus("");
                Assert.Throws<SocketException>(() => new TcpClient(ipAddress, DASettings.InputSelectedPort));
            }
            finally
            {
                Configurator.StopChecking();
            }
        }
    }
}
