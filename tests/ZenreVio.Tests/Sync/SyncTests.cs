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
using GlobalLibrary;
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
        public void First_full_load_fills_the_local_tables_the_organisation_settings_and_the_server_versions()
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
        public void Roll_call_made_and_marked_locally_reaches_the_server_and_a_second_fresh_database(bool enableBatchSync, int batchSize)
        {
            DASettings.EnableBatchSync = enableBatchSync;
            DASettings.BatchSize = batchSize;
            Assert.Null(Sync(SyncEngineRunMode.FullLoadRequired));

            // A new roll call of everyone with one filter, as Functions.CreateOrReconfigureRollCall writes it.
            Guid headerSys = Guid.NewGuid();
            List<BDUsersStatuses> users = Local.LoadSQL(Local.GetUsersStatusesQuery(userActive: new List<int> { 1 }));
            var queries = new List<string>
            {
                Local.InsertUpdateRollCallHeadersQuery(DASettings.OrganizationSys, 123456, true, DASettings.ShowGuests,
                    Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.FirstNameLastName), false, true, DateTime.Now, DASettings.UserSys,
                    DateTime.Now, DASettings.UserSys, true, headerSys, null, null, true, null, false, Environment.MachineName, DefaultProfile, 3)
            };
            for (int i = 0; i < users.Count; i++)
                queries.Add(Local.InsertUpdateRollCallDetailsQuery(headerSys, users[i].ContactSys, true, i + 1, DateTime.Now, DateTime.Now, Guid.NewGuid(), null, null, true, true, false));
            queries.Add(Local.DeleteRollCallFiltersQuery(null, headerSys));
            queries.Add(Local.InsertUpdateRollCallFiltersQuery(headerSys, (int)RollCallFilterTypes.StatusType, 1, Guid.NewGuid()));
            Local.ExecuteNonQuery(queries, true);

            // Anna is marked present (RollCallProfileUC) and moved to the mustered group and status location (Functions.UpdateUserGroupAccordingToDefaultRollCallView).
            BDRollCallDetails anna = Local.LoadSQL(Local.GetRollCallDetailsQuery(rollCallHeaderSys: headerSys, contactSys: 1)).Single();
            anna.RollCallValue = true;
            anna.Timestamp = DateTime.Now;
            anna.SyncRequired = true;
            anna.DateUpdated = DateTime.Now;
            Local.ExecuteNonQuery(Local.InsertUpdateRollCallDetailsQuery(anna), false);
            Local.ExecuteNonQuery(Local.UpdateUserGroupQuery(1, 3, true, true), false);
            Local.ExecuteNonQuery(Local.UpdateUserLocationQuery(1, 2, true, true), false);
            Assert.Null(Sync(SyncEngineRunMode.LocalToServerOnly));
            Assert.DoesNotContain(Local.LoadSQL(Local.GetRollCallDetailsQuery(rollCallHeaderSys: headerSys)), x => x.SyncRequired);

            // Reconfigured: the filters are deleted and rebuilt, and the header is flagged again.
            BDRollCallHeaders header = Local.LoadSQL(Local.GetRollCallHeadersQuery(headerSys)).Single();
            header.SyncRequired = true;
            header.FilterSettingsChanged = true;
            Guid newFilter = Guid.NewGuid();
            Local.ExecuteNonQuery(new List<string>
            {
                Local.InsertUpdateRollCallHeadersQuery(header),
                Local.DeleteRollCallFiltersQuery(null, headerSys),
                Local.InsertUpdateRollCallFiltersQuery(headerSys, (int)RollCallFilterTypes.Group, 3, newFilter)
            }, true);
            Assert.Null(Sync(SyncEngineRunMode.LocalToServerOnly));

            // A second kiosk with a fresh database receives it all.
            UseFreshLocalDatabase("kiosk2");
            Assert.Null(Sync(SyncEngineRunMode.FullLoadRequired));
            Assert.Equal(123456, Local.LoadSQL(Local.GetRollCallHeadersQuery(headerSys)).Single().RollCallNumber);
            List<BDRollCallDetails> details = Local.LoadSQL(Local.GetRollCallDetailsQuery(rollCallHeaderSys: headerSys));
            Assert.Equal(5, details.Count);
            Assert.Equal(new bool?[] { true, null, null, null, null }, details.Select(x => x.RollCallValue));
            BDRollCallFilters filter = Local.LoadSQL(Local.GetRollCallFiltersQuery(rollCallHeaderSys: headerSys)).Single();
            Assert.Equal((newFilter, RollCallFilterTypes.Group, 3), (filter.RollCallFilterSys, filter.RollCallFilterType, filter.EntitySys));
            BDUsersStatuses moved = Local.LoadSQL(Local.GetUsersStatusesQuery(contactSys: 1)).Single();
            Assert.Equal(("3", "Mustered", "In", 2, "Assembly Point A"), (moved.GroupSysList, moved.GroupList, moved.Status, moved.LocationSys, moved.LocationName));
            Assert.Equal(5, Local.LoadSQL(Local.GetUsersStatusesQuery(userActive: new List<int> { 1 })).Count);
        }

        [Fact]
        public async Task Change_made_on_the_server_reaches_the_local_database_on_the_next_sync()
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
        public void Wrong_password_is_refused_and_is_not_taken_for_a_lost_connection()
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
        public void Closed_port_is_detected_as_a_lost_connection()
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
            BDRollCallHeaders header = DataLayer.LocalDatabaseTests.CreateRollCall(null, DefaultProfile);
            // Anna, outside the profile's group, checks in present and is moved to it (Functions.OpenRollCallProfile).
            Local.ExecuteNonQuery(new List<string> { Local.InsertUpdateRollCallDetailsQuery(header.RollCallHeaderSys, 1, true, 1, DateTime.Now, DateTime.Now,
                Guid.NewGuid(), true, DateTime.Now, true, true, false), Local.UpdateUserGroupQuery(1, 3, true, true) }, false);
            Assert.Null(Sync(SyncEngineRunMode.Default));

            // RollCallMiniViewUC.CopyUserValues shows GroupChanged in yellow; the move is sent once.
            Func<IEnumerable<object>> moved = () => Local.LoadSQL(Local.GetUsersStatusesQuery(sortOrderMode: "LastName, FirstName")).Tables[0].Rows
                .Cast<System.Data.DataRow>().Where(r => Convert.ToBoolean(r["GroupChanged"])).Select(r => r["ContactSys"]);
            Assert.Equal(new object[] { 1 }, moved());
            Assert.False(Local.LoadSQL(Local.GetUsersStatusesQuery(contactSys: 1)).Single().SyncRequired);

            // Functions.ClearRollCalls
            Local.ExecuteNonQuery(Local.ClearUsersRollCallStatusQuery(header.RollCallHeaderSys), false);
            Assert.Empty(moved());
        }

    }
}
