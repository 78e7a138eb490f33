using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using Xunit;

namespace ZenreVio.Tests.Sync
{
    /// <summary>
    /// The sync jobs against the EIO Board server stand-in, started in-process on a free
    /// loopback port with a database of its own, and a fresh local database in a temporary data
    /// folder, made the way App.xaml.cs makes it at startup.
    /// </summary>
    [Collection("DASettings")]
    public class SyncTests : DataFolderTest
    {
        private static readonly Guid DefaultProfile = new Guid("7d2a4c1e-5b3f-4e8a-9c61-0f2b8d4e6a10");

        public SyncTests()
            : base("Sync")
        {
            StartServer();
            UseFreshLocalDatabase("kiosk1");
        }

        [Fact]
        public void FullLoad_FirstSync_FillsTablesSettingsAndVersions()
        {
            // The user's choices in the top bar (BreadCrumbControl) are left alone.
            DASettings.RollCallHideMustered = true;
            var progress = new List<int>();
            ProgressChangedEventHandler onProgress = (sender, e) => progress.Add(e.ProgressPercentage);
            Engine.ProgressChanged += onProgress;
            try
            {
                Assert.Null(Sync(SyncEngineRunMode.FullLoadRequired));
            }
            finally
            {
                Engine.ProgressChanged -= onProgress;
            }
            Assert.Equal(100, progress.Last());

            // Organisation settings the program only reads; MainWindow.HasValidConfigurations now holds.
            Assert.Equal(1, DASettings.OrganizationSys);
            Assert.Equal(100, DASettings.UserSys);
            Assert.False(DASettings.HealthCare);
            Assert.Equal(DefaultProfile, DASettings.DefaultRollCallProfile);
            Assert.Equal((true, false), (DASettings.RollCallHideMustered, DASettings.RollCallGroupByMustered));
            Assert.NotNull(DASettings.ServerTimeZoneOffSet);
            Assert.NotNull(DASettings.LastSynchDate);
            Assert.Equal((address, "admin", "admin"), (Engine.CurrentServer, Engine.CurrentUsername, Engine.CurrentPassword));

            // Local tables, read with the queries the screens use.
            List<BDUsersStatuses> users = Local.LoadSQL(Local.GetUsersStatusesQuery(userActive: new List<int> { 1 }));
            Assert.Equal(5, users.Count);
            Assert.Equal("Out", users.Single(x => x.ContactSys == 3).Status);
            Assert.Equal(3, Local.LoadSQL<BDGroup>(Local.GetGroupsQuery()).Count);
            Assert.Equal(3, Local.LoadSQL<BDStatus>(Local.GetStatusesQuery(null, 1)).Count);
            Assert.Equal(2, Local.LoadSQL<BDStatusTypes>(Local.GetStatusTypesQuery(null, 1)).Count);
            Assert.Equal(2, Local.LoadSQL<BDLocation>(Local.GetLocationsQuery()).Count);
            Assert.Equal("Fire Drill", Local.LoadSQL(Local.GetRollCallViewsQuery(DASettings.DefaultRollCallProfile)).Single().RollCallViewName);
            Assert.Equal(2, Local.LoadSQL<BDRollCallViewFilters>(Local.GetRollCallViewFiltersQuery(rollCallViewSys: DefaultProfile)).Count);

            // Auto update (MainWindow.VersionCheck): exactly one row for interface 8, downloadable from the server.
            BDVersions version = Engine.ServerVersions.Where(x => x.InterfaceSys == 8).Single();
            Assert.Equal(address + "/Downloads/EmergencyMusteringSetup.msi", version.HttpURL);
            Assert.Equal("EmergencyMusteringSetup.msi", version.FTPUpdateFileName);
            Assert.False(new HelperLibrary.PVersion("1.0.0.0") < version.RecommendedVersion);

            // Facial recognition integrations offered by the System settings page, with their concrete type.
            IntegrationSettingSafr safr = Assert.IsType<IntegrationSettingSafr>(new DAIntegration().GetFacialRecognitionIntegrations().Single());
            Assert.Equal(("SAFR", "kiosk", "main"), (safr.ToString(), safr.UserName, safr.Directory));
        }

        [Theory]
        [InlineData(false, 25)]
        [InlineData(true, 2)]
        public void RollCall_MadeAndMarkedLocally_ReachesServerAndSecondKiosk(bool enableBatchSync, int batchSize)
        {
            DASettings.EnableBatchSync = enableBatchSync;
            DASettings.BatchSize = batchSize;
            Assert.Null(Sync(SyncEngineRunMode.FullLoadRequired));

            // A new roll call of everyone; Anna is marked present and moved to the mustered group and status location.
            EBOfflineData.CustomRollCallProfileValues.Clear();
            BDRollCallHeaders header = Functions.CreateOrReconfigureRollCall();
            Guid headerSys = header.RollCallHeaderSys;
            DASettings.SetGroupTo = DASettings.SetLocationTo = true;
            DASettings.SetGroupToGroupSys = 3;
            DASettings.SetLocationToLocationSys = 2;
            Functions.OpenRollCallProfile(1, null, true, true);
            Assert.Null(Sync(SyncEngineRunMode.LocalToServerOnly));
            Assert.DoesNotContain(Local.LoadSQL(Local.GetRollCallDetailsQuery(rollCallHeaderSys: headerSys)), x => x.SyncRequired);

            // Reconfigured to the mustered group: the filters are deleted and rebuilt, and the header is flagged again.
            EBOfflineData.CustomRollCallProfileValues.Groups.Add(new BDItem<int> { Sys = 3, Name = "Mustered" });
            Functions.CreateOrReconfigureRollCall(headerSys);
            Assert.Null(Sync(SyncEngineRunMode.LocalToServerOnly));

            // A second kiosk with a fresh database receives it all.
            UseFreshLocalDatabase("kiosk2");
            Assert.Null(Sync(SyncEngineRunMode.FullLoadRequired));
            Assert.Equal(header.RollCallNumber, Local.LoadSQL(Local.GetRollCallHeadersQuery(headerSys)).Single().RollCallNumber);
            List<BDRollCallDetails> details = Local.LoadSQL(Local.GetRollCallDetailsQuery(rollCallHeaderSys: headerSys));
            Assert.Equal(5, details.Count);
            Assert.Equal(new[] { (1, (bool?)true, true) }, details.Where(x => x.CurrentValue).Select(x => (x.ContactSys, x.RollCallValue, x.UpdateTimestampAndAttendance)));
            BDRollCallFilters filter = Local.LoadSQL(Local.GetRollCallFiltersQuery(rollCallHeaderSys: headerSys)).Single();
            Assert.Equal((RollCallFilterTypes.Group, 3), (filter.RollCallFilterType, filter.EntitySys));
            BDUsersStatuses moved = Local.LoadSQL(Local.GetUsersStatusesQuery(contactSys: 1)).Single();
            Assert.Equal(("3", "Mustered", "In", 2, "Assembly Point A"), (moved.GroupSysList, moved.GroupList, moved.Status, moved.LocationSys, moved.LocationName));
            Assert.Equal(5, Local.LoadSQL(Local.GetUsersStatusesQuery(userActive: new List<int> { 1 })).Count);
        }

        [Fact]
        public async Task ServerChange_NextSync_ReachesLocalDatabase()
        {
            Assert.Null(Sync(SyncEngineRunMode.FullLoadRequired));

            // Chloe signs in on the server side.
            using (var client = new HttpClient())
            {
                string body = "{\"userName\":\"admin\",\"password\":\"admin\",\"tableName\":\"UsersStatuses\"," +
                    "\"rows\":[{\"ContactSys\":3,\"StatusSys\":1,\"StatusTypeSys\":1,\"Status\":\"In\",\"ColorCode\":\"00AA00\"}]}";
                HttpResponseMessage response = await client.PostAsync(address + "/WebService/Service.asmx/SaveRows", new StringContent(body, Encoding.UTF8, "application/json"));
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            }

            Assert.Null(Sync(SyncEngineRunMode.Default));
            BDUsersStatuses chloe = Local.LoadSQL(Local.GetUsersStatusesQuery(contactSys: 3)).Single();
            Assert.Equal(("In", 1, "Chloe"), (chloe.Status, chloe.StatusSys, chloe.FirstName));
        }

        [Fact]
        public void Sync_WrongPassword_IsRefusedNotTakenForLostConnection()
        {
            // The settings pages' "Test connection".
            Assert.True(DAServer.TestAuthentication(address, "admin", "admin", false));
            Assert.False(DAServer.TestAuthentication(address, "admin", "wrong", false));

            DASettings.AdminPassword = "wrong";
            Exception error = Sync(SyncEngineRunMode.Full);
            Assert.Equal("Invalid User Name or Password.", error?.Message);
            Assert.False(DAServer.IsConnectionLostException(error));
        }

        [Fact]
        public void Connection_ClosedPort_IsDetectedAsLost()
        {
            // MainWindow's connection check.
            Assert.True(DAServer.TestConnection(address));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string closed = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Exception ex = Record.Exception(() => DAServer.TestConnection(closed));
            Assert.NotNull(ex);
            Assert.True(DAServer.IsConnectionLostException(ex));

            // A sync that cannot reach the server ends with an error MainWindow takes as disconnected.
            DASettings.WebServiceAddress = closed;
            Assert.True(DAServer.IsConnectionLostException(Sync(SyncEngineRunMode.ScheduledAutoSync)));
        }

        [Fact]
        public void MovedOnPresent_StaysMovedAfterTheSync_UntilTheMarksAreCleared()
        {
            Assert.Null(Sync(SyncEngineRunMode.FullLoadRequired));
            BDRollCallHeaders header = Functions.CreateOrReconfigureRollCall(null, DefaultProfile);
            // Anna checks in present and is moved to the mustered group.
            DASettings.SetGroupTo = true;
            DASettings.SetGroupToGroupSys = 3;
            Functions.OpenRollCallProfile(1, null, true, true);
            Assert.Null(Sync(SyncEngineRunMode.Default));

            // RollCallMiniViewUC.CopyUserValues shows GroupChanged in yellow; the move is sent once.
            Func<IEnumerable<object>> moved = () => Local.LoadSQL(Local.GetUsersStatusesQuery(sortOrderMode: "LastName, FirstName")).Tables[0].Rows
                .Cast<System.Data.DataRow>().Where(r => Convert.ToBoolean(r["GroupChanged"])).Select(r => r["ContactSys"]);
            Assert.Equal(new object[] { 1 }, moved());
            Assert.False(Local.LoadSQL(Local.GetUsersStatusesQuery(contactSys: 1)).Single().SyncRequired);

            Functions.ClearRollCalls(header);
            Assert.Empty(moved());
        }

    }
}
