/*
 * Runs the app utility service host and a client in one process, joined by a host name made unique
 * per test. Calls made through the client's AppUtilityServiceClient arrive as events on the host,
 * and with no host open the first call fails with EndpointNotFoundException. The test class itself
 * serves as the callback instance when the client reconnects.
 */
using System;
using System.ServiceModel;
using EioboardAppUtilityClientService;
using EioboardAppUtilityService;
using Xunit;

namespace ZenreVio.Tests.Devices
{
    public class AppUtilityServiceTests : IAppUtilityServiceClientManagerCallback
    {
        [Fact]
        public void ClientCalls_RaiseHostEvents()
        {
            string hostName = "Mustering-" + Guid.NewGuid().ToString("N");
            string data = null;
            string appId = null;

            // As MainWindow opens its host.
            var host = new AppUtilityServiceHostManager();
            host.HostName = hostName;
            host.ActivateAppReceived += (sender, e) => appId = e.AppId;
            host.SendDataReceived += (sender, e) => data = e.Data;
            host.Open();

            var client = new AppUtilityServiceClientManager() { HostName = hostName };
            client.AppUtilityServiceClient.SendData("004512");
            // The handler has already run when SendData returns, since the value is checked
            // straight after.
            Assert.Equal("004512", data);
            client.AppUtilityServiceClient.ActivateApp("mustering");
            Assert.Equal("mustering", appId);

            // MainWindow's periodic reconnect succeeds while the host is there.
            client.AppUtilityServiceClient.Unsubscribe();
            // Unsubscribing and then setting a new InstanceContext is the reconnect, which must
            // still reach the open host.
            client.SetInstanceContext(new InstanceContext(this));
            client.AppUtilityServiceClient.ActivateApp("mustering");
        }

        [Fact]
        public void ClientWithNoHost_ThrowsEndpointNotFound()
        {
            var client = new AppUtilityServiceClientManager() { HostName = "Kiosk-" + Guid.NewGuid().ToString("N") };
            Assert.Throws<EndpointNotFoundException>(() => client.AppUtilityServiceClient.Unsubscribe());
        }
    }
}
