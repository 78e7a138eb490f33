using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using GlobalLibrary;
using Xunit;

namespace ZenreVio.Tests.DataLayer
{
    /// <summary>
    /// The local database against a fresh temporary data folder, through the same builders,
    /// arguments and order that App.xaml.cs, Functions.cs and the screens use.
    /// </summary>
    [Collection("DASettings")]
    public class LocalDatabaseTests : DataFolderTest
    {
        public LocalDatabaseTests()
            : base("DataLayer")
        {
        }

        /// <summary>App.xaml.cs startup: remove, create, test, upgrade, then store the version. Returns CreateDBFiles' answer.</summary>
        private static bool StartLikeApp(List<ProgressChangedEventArgs> progress = null)
        {
            ProgressChangedEventHandler handler = (s, e) => progress?.Add(e);
            Local.UpgradeDBProgressChanged += handler;
            try
            {
                if (DASettings.LocalDBVersion == "")
                    Local.RemoveDBFiles();
                bool isNewDBFiles = Local.CreateDBFiles();
                Local.TestConnection();
                if (DASettings.LocalDBVersion != "1.0.0.0" | isNewDBFiles)
                {
                    Local.ExecuteDBUpgradeScript(isNewDBFiles);
                    DASettings.LocalDBVersion = "1.0.0.0";
                }
                return isNewDBFiles;
            }
            finally
            {
                Local.UpgradeDBProgressChanged -= handler;
            }
        }

        /// <summary>What the sync engine would have pulled from the server: lookups and five people.</summary>
        internal static void StartWithData()
        {
            StartLikeApp();
            DASettings.OrganizationSys = 5;
            DASettings.UserSys = 77;
            DASettings.HealthCare = false;
            Local.ExecuteNonQuery(new List<string>()
            {
                "INSERT INTO Groups (GroupSys, Name) VALUES (1, 'Alpha'), (2, 'Bravo')",
                "INSERT INTO Locations (LocationSys, LocationName) VALUES (10, 'Lobby'), (11, 'Yard'), (12, 'Office')",
                "INSERT INTO StatusTypes (StatusTypeSys, StatusTypeName, Visible) VALUES (100, 'In', 1), (101, 'Out', 1), (102, 'Hidden', 0)",
                "INSERT INTO Statuses (StatusSys, Status, StatusTypeSys, ColorCode, Visible) VALUES (200, 'In Office', 100, '00FF00', 1), (201, 'Away', 101, 'FF0000', 1)",
                "INSERT INTO UserTypes (UserTypeSys, UserTypeName, UserTypeBitLegendMode, HealthCare, Guest) VALUES (1, 'Employees', 1, 0, 0), (2, 'Visitors', 2, 0, 1), (3, 'Patients', 4, 1, 0)",
                "INSERT INTO UsersStatuses (ContactSys, UserSys, UserID, UserPin, UserActive, FirstName, LastName, Ext, StatusSys, StatusTypeSys, Status, " +
                "LocationSys, LocationName, OrganizationLocationSys, GroupSysList, UserTypeSys, SyncRequired, GroupChanged, LocationChanged) VALUES " +
                "(1, 501, 'A1', '1111', 1, 'Ann', 'Smith', '201', 200, 100, 'In Office', 10, 'Lobby', 12, '1', 1, 0, 0, 0), " +
                "(2, 502, 'B2', '2222', 1, 'Bob', 'Jones', '305', 201, 101, 'Away', 11, 'Yard', 12, '1|2', 1, 0, 0, 0), " +
                "(3, 503, 'C3', '3333', 1, 'Cara', 'Adams', '201x', 200, 100, 'In Office', 10, 'Lobby', 12, '2', 2, 0, 0, 0), " +
                "(4, 504, 'D4', '4444', 0, 'Dan', 'Brown', '', 201, 101, 'Away', 11, 'Yard', 13, '', 3, 0, 0, 0), " +
                "(5, 505, 'E5', '5555', 1, 'Eve', 'Stone', '410', 200, 100, 'In Office', 10, 'Lobby', 12, '1', 1, 0, 0, 0)"
            }, true);
        }

        /// <summary>Functions.SaveDefaultRollCallProfile: the profile row, then its filters replaced as a whole, in one batch.</summary>
        internal static void SaveProfile(Guid viewSys, string name, int? groupSys, UserTypeBitLegendModes legend, UserNameSortOrderModes sortOrder, params (RollCallFilterTypes type, int sys)[] filters)
        {
            var queries = new List<string>();
            queries.Add(Local.InsertUpdateRollCallViewsQuery(DASettings.OrganizationSys, name, DateTime.Now, DASettings.UserSys, DateTime.Now, DASettings.UserSys,
                viewSys, 14, "1E90FF", groupSys, 4, groupSys > 0, true, true, null, (int)legend, false, sortOrder == UserNameSortOrderModes.FirstNameLastName));
            queries.Add(Local.DeleteRollCallViewFiltersQuery(null, viewSys));
            foreach (var f in filters)
                queries.Add(Local.InsertUpdateRollCallViewFiltersQuery(viewSys, (int)f.type, f.sys, Guid.NewGuid()));
            Local.ExecuteNonQuery(queries, true);
        }

        /// <summary>Functions.CreateOrReconfigureRollCall for a saved profile and a header Guid that does not resolve: a new roll call.</summary>
        internal static BDRollCallHeaders CreateRollCall(Guid? rollCallHeaderSys, Guid profile)
        {
            var queries = new List<string>();
            BDRollCallViews rcView = Local.LoadSQL<BDRollCallViews>(Local.GetRollCallViewsQuery(profile, null, null, true))?.FirstOrDefault();
            List<BDRollCallViewFilters> rcViewFilters = Local.LoadSQL<BDRollCallViewFilters>(Local.GetRollCallViewFiltersQuery(null, profile)).ToList();
            var locations = rcViewFilters.Where(x => x.RollCallFilterType == RollCallFilterTypes.StatusLocation).Select(x => x.EntitySys).ToList();
            var statuses = rcViewFilters.Where(x => x.RollCallFilterType == RollCallFilterTypes.Status).Select(x => x.EntitySys).ToList();
            var statusTypes = rcViewFilters.Where(x => x.RollCallFilterType == RollCallFilterTypes.StatusType).Select(x => x.EntitySys).ToList();
            var orgLocations = rcViewFilters.Where(x => x.RollCallFilterType == RollCallFilterTypes.UserLocation).Select(x => x.EntitySys).ToList();
            string orderBy = Global.FormatUserNameSortOrderColumns(rcView.SortOrderMode);
            List<BDUsersStatuses> users = Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(
                null, null, null, locations, statuses, statusTypes, null, null, null, null, null, null, null, null, orderBy, null, (int)rcView.UserTypeBitLegendMode,
                orgLocations));
            if (rcView.FilterGroupSys > 0)
                users = users.Where(x => x.GroupSysCollection.Contains(rcView.FilterGroupSys.Value)).ToList();

            BDRollCallHeaders header = null;
            if (rollCallHeaderSys.HasValue)
                header = Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(rollCallHeaderSys, null, null, null, null, null, true))?.FirstOrDefault();
            Assert.Null(header);

            rollCallHeaderSys = Guid.NewGuid();
            queries.Add(Local.InsertUpdateRollCallHeadersQuery(DASettings.OrganizationSys, 123456, true, DASettings.ShowGuests,
                Global.FormatUserNameSortOrderColumns(rcView.SortOrderMode), false, true, DateTime.Now, DASettings.UserSys, DateTime.Now, DASettings.UserSys, true,
                rollCallHeaderSys, null, null, true, null, false, Environment.MachineName, profile, rcView.FilterGroupSys));
            for (int i = 0; i < users.Count; i++)
                queries.Add(Local.InsertUpdateRollCallDetailsQuery(rollCallHeaderSys.Value, users[i].ContactSys, true, i + 1, DateTime.Now, DateTime.Now, Guid.NewGuid(), null, null, true, true, false));

            queries.Add(Local.DeleteRollCallFiltersQuery(null, rollCallHeaderSys));
            if (rcView.FilterGroupSys.HasValue)
                queries.Add(Local.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)RollCallFilterTypes.Group, rcView.FilterGroupSys.Value, Guid.NewGuid()));
            foreach (BDRollCallViewFilters rcViewFilter in rcViewFilters)
                queries.Add(Local.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)rcViewFilter.RollCallFilterType, rcViewFilter.EntitySys, Guid.NewGuid()));
            Local.ExecuteNonQuery(queries, true);

            return Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(rollCallHeaderSys, null, null, null, null, null, true))?.FirstOrDefault();
        }

        /// <summary>RollCallListUC: the details still in the roll call, each with the first status row of the same person.</summary>
        internal static List<BDRollCallDetails> LoadRollCallList(Guid rollCallHeaderSys)
        {
            List<BDRollCallDetails> rcDetails = Local.LoadSQL(Local.GetRollCallDetailsQuery(rollCallHeaderSys: rollCallHeaderSys, currentValue: true));
            foreach (BDUsersStatuses u in Local.LoadSQL(Local.GetUsersStatusesQuery(rollCallHeaderSys: rollCallHeaderSys)))
            {
                var d = rcDetails.FirstOrDefault(x => x.ContactSys == u.ContactSys);
                if (d != null)
                    d.UserStatus = u;
            }
            return rcDetails;
        }

        /// <summary>Functions.OpenRollCallProfile for a badge or PIN that marks the person.</summary>
        private static void CheckIn(string userID, string userPin, bool? rollCallValue)
        {
            var statuses = Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(contactSys: null, userID: userID, userPin: userPin));
            var headers = Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(null, null, null, null, null, false, checkDateStarted: true, orderBy: "DateCreated DESC"));
            Assert.Single(headers);
            BDRollCallHeaders header = headers.First();
            if (header.StartDate is null)
            {
                header.StartDate = header.DateUpdated = DateTime.Now;
                header.SyncRequired = true;
                Local.ExecuteNonQuery(Local.InsertUpdateRollCallHeadersQuery(header), false);
            }

            var details = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(null, header.RollCallHeaderSys, currentValue: true));
            foreach (var user in statuses)
            {
                var rollCallDetail = details.FirstOrDefault(x => x.ContactSys == user.ContactSys);
                if (rollCallDetail is null)
                {
                    Local.ExecuteNonQuery(Local.InsertUpdateRollCallDetailsQuery(
                        rollCallHeaderSys: header.RollCallHeaderSys, contactSys: user.ContactSys, currentValue: true, displayOrder: details.Count + 1, DateTime.Now, DateTime.Now, Guid.NewGuid(),
                        rollCallValue: rollCallValue, timestamp: DateTime.Now, syncRequired: true, updateTimestampAndAttendance: true, updateUserLastArrivalDate: false), false);
                }
                else
                {
                    rollCallDetail.Timestamp = rollCallDetail.DateUpdated = DateTime.Now;
                    rollCallDetail.RollCallValue = rollCallValue;
                    rollCallDetail.SyncRequired = true;
                    Local.ExecuteNonQuery(Local.InsertUpdateRollCallDetailsQuery(rollCallDetail, true), false);
                }

                // Functions.UpdateUserGroupAccordingToDefaultRollCallView with SetGroupTo and SetLocationTo on.
                if (rollCallValue == true)
                {
                    Local.ExecuteNonQuery(Local.UpdateUserGroupQuery(user.ContactSys, DASettings.SetGroupToGroupSys, true, true), false);
                    Local.ExecuteNonQuery(Local.UpdateUserLocationQuery(user.ContactSys, DASettings.SetLocationToLocationSys, true, true), false);
                }
            }
        }

        private static List<string> Names(DataSet ds)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Name"]).ToList();
        }

        [Fact]
        public void FirstStart_CreatesAndUpgradesTheDatabase_ThenReusesIt()
        {
            var progress = new List<ProgressChangedEventArgs>();
            Assert.True(StartLikeApp(progress));
            Assert.Equal(100, progress.Last().ProgressPercentage);
            Assert.True(progress.Select(p => p.ProgressPercentage).SequenceEqual(progress.Select(p => p.ProgressPercentage).OrderBy(p => p)));
            Assert.Equal(3, Local.LoadSQL<BDRollCallStatuses>(Local.GetRollCallStatusesQuery()).Count);

            // The next start finds the files; an older file gains the columns its tables lack and keeps its rows.
            Local.ExecuteNonQuery(new List<string>() { "DROP TABLE Groups", "CREATE TABLE Groups (GroupSys INTEGER PRIMARY KEY)", "INSERT INTO Groups (GroupSys) VALUES (9)" }, true);
            DASettings.LocalDBVersion = "0.9.0.0";
            Assert.False(StartLikeApp());
            BDGroup group = Local.LoadSQL<BDGroup>(Local.GetGroupsQuery(9)).Single();
            Assert.Null(group.Name);
            Assert.Equal(3, Local.LoadSQL<BDRollCallStatuses>(Local.GetRollCallStatusesQuery()).Count);

            // An empty LocalDBVersion makes the files new again; without files the connection test fails.
            DASettings.LocalDBVersion = "";
            Assert.True(StartLikeApp());
            Assert.Empty(Local.LoadSQL<BDGroup>(Local.GetGroupsQuery()));
            Local.RemoveDBFiles();
            Assert.ThrowsAny<Exception>(() => Local.TestConnection());
        }

        [Fact]
        public void ProfileSavedWithFilters_MakesARollCallInOneBatch()
        {
            StartWithData();
            Guid profile = Guid.NewGuid();
            SaveProfile(profile, "Day shift", null, UserTypeBitLegendModes.All, UserNameSortOrderModes.LastNameFirstName, (RollCallFilterTypes.Status, 201));
            SaveProfile(profile, "Night shift", 1, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.FirstNameLastName,
                (RollCallFilterTypes.StatusType, 100), (RollCallFilterTypes.StatusType, 101));

            // Functions.FillDefaultRollCallProfileValues: six queries, one table each, in order.
            var queries = new List<string>();
            queries.Add(Local.GetRollCallViewsQuery(profile, null, null, true));
            queries.Add(Local.GetRollCallViewFiltersQuery(null, profile));
            queries.Add(Local.GetUserTypesQuery(healthCare: DASettings.HealthCare));
            queries.Add(Local.GetLocationsQuery());
            queries.Add(Local.GetStatusTypesQuery(EntityVisibilityMode: 1));
            queries.Add(Local.GetStatusesQuery(EntityVisibilityMode: 1));
            using (DataSet ds = Local.LoadSQL(queries, true))
            {
                Assert.Equal(6, ds.Tables.Count);
                BDRollCallViews view = ds.Tables[0].ToList<BDRollCallViews>().Single();
                Assert.Equal(("Night shift", "1E90FF", 1, UserNameSortOrderModes.FirstNameLastName, UserTypeBitLegendModes.Staff, true),
                    (view.RollCallViewName, view.FontColor, view.FilterGroupSys, view.SortOrderMode, view.UserTypeBitLegendMode, view.SyncRequired));
                Assert.Equal(new[] { 100, 101 }, ds.Tables[1].ToList<BDRollCallViewFilters>().Where(f => f.RollCallFilterType == RollCallFilterTypes.StatusType).Select(f => f.EntitySys));
                Assert.Equal(2, ds.Tables[1].Rows.Count);
                Assert.Equal(new[] { 1, 2 }, ds.Tables[2].ToList<BDUserTypes>().Select(u => u.UserTypeSys));
                Assert.Equal(new[] { "Lobby", "Office", "Yard" }, ds.Tables[3].ToList<BDLocation>().Select(l => l.LocationName));
                Assert.Equal(new[] { "In", "Out" }, ds.Tables[4].ToList<BDStatusTypes>().Select(t => t.StatusTypeName));
                Assert.Equal(new[] { "Away", "In Office" }, ds.Tables[5].ToList<BDStatus>().Select(s => s.Status));
            }

            // The header Guid resolves to nothing, so a new roll call is made: staff of group 1, first name first.
            Guid unknown = Guid.NewGuid();
            BDRollCallHeaders header = CreateRollCall(unknown, profile);
            Assert.NotEqual(unknown, header.RollCallHeaderSys);
            Assert.Equal((123456, UserNameSortOrderModes.FirstNameLastName, (Guid?)profile, (int?)1, true, true, (DateTime?)null),
                (header.RollCallNumber, header.SortOrderMode, header.RollCallViewSys, header.ChangeToGroupSys, header.SyncRequired, header.CurrentValue, header.StartDate));
            List<BDRollCallDetails> details = Local.LoadSQL(Local.GetRollCallDetailsQuery(rollCallHeaderSys: header.RollCallHeaderSys));
            Assert.Equal(new[] { 1, 2, 5 }, details.Select(d => d.ContactSys));
            Assert.Equal(new[] { 1, 2, 3 }, details.Select(d => d.DisplayOrder));
            Assert.All(details, d => Assert.True(d.CurrentValue && d.SyncRequired && d.RollCallValue == null));
            var filters = Local.LoadSQL<BDRollCallFilters>(Local.GetRollCallFiltersQuery(null, header.RollCallHeaderSys));
            Assert.Equal(new[] { (RollCallFilterTypes.Group, 1), (RollCallFilterTypes.StatusType, 100), (RollCallFilterTypes.StatusType, 101) },
                filters.Select(f => (f.RollCallFilterType, f.EntitySys)));

            // A batch that fails part-way stores nothing.
            Guid other = Guid.NewGuid();
            Assert.ThrowsAny<Exception>(() => Local.ExecuteNonQuery(new List<string>()
            {
                Local.InsertUpdateRollCallFiltersQuery(other, (int)RollCallFilterTypes.Group, 2, Guid.NewGuid()),
                "INSERT INTO NoSuchTable VALUES (1)"
            }, true));
            Assert.Empty(Local.LoadSQL<BDRollCallFilters>(Local.GetRollCallFiltersQuery(null, other)));
        }

        [Fact]
        public void MarkingPresentAndNotPresent_GivesTheCounts_AndMovesGroupAndLocation()
        {
            StartWithData();
            DASettings.SetGroupTo = DASettings.SetLocationTo = true;
            DASettings.SetGroupToGroupSys = 2;
            DASettings.SetLocationToLocationSys = 11;
            Guid profile = Guid.NewGuid();
            SaveProfile(profile, "Staff", 1, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.LastNameFirstName);
            BDRollCallHeaders header = CreateRollCall(null, profile);

            CheckIn("A1", null, true);       // badge: Ann present, which starts the roll call
            CheckIn(null, "3333", true);     // PIN: Cara is not in the roll call and is appended
            // RollCallProfileUC: Bob marked not present by hand.
            BDRollCallDetails bob = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(contactSys: 2, factive: true)).FirstOrDefault();
            bob.RollCallValue = false;
            bob.Timestamp = bob.DateUpdated = DateTime.Now;
            bob.SyncRequired = true;
            Local.ExecuteNonQuery(Local.InsertUpdateRollCallDetailsQuery(bob), false);

            Assert.NotNull(Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(header.RollCallHeaderSys)).Single().StartDate);
            List<BDRollCallDetails> list = LoadRollCallList(header.RollCallHeaderSys);
            Assert.Equal(new[] { 2, 1, 5, 3 }, list.Select(d => d.ContactSys));
            Assert.All(list, d => Assert.NotNull(d.UserStatus));
            // Functions.GenerateRollCallSummary's counts.
            Assert.Equal((4, 2, 1, 1), (list.Count, list.Count(x => x.UserStatus.RollCallValue ?? false),
                list.Count(x => x.UserStatus.RollCallValue == false), list.Count(x => x.UserStatus.RollCallValue == null)));
            Assert.Equal(new[] { "NOT PRESENT", "PRESENT", "", "PRESENT" }, list.Select(d => d.RollCallStatusText));

            // MusterPip reads the person's status through a query held as a string.
            string sqlStatus = Local.GetUsersStatusesQuery(contactSys: 1);
            BDUsersStatuses ann = Local.LoadSQL<BDUsersStatuses>(sqlStatus).Single();
            Assert.Equal(new[] { 2 }, ann.GroupSysCollection);
            Assert.Equal(("Bravo", 11, "Yard", true, true, true),
                (ann.GroupList, ann.LocationSys, ann.LocationName, ann.GroupChanged, ann.LocationChanged, ann.SyncRequired));
            BDUsersStatuses bobStatus = Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(contactSys: 2)).Single();
            Assert.Equal(new[] { 1, 2 }, bobStatus.GroupSysCollection);
            Assert.False(bobStatus.SyncRequired);

            // The status board sees the marks of the active roll call in RollCallStatus, which the
            // mini view reads as "1" and "0".
            DataSet ds = Local.LoadSQL(Local.GetUsersStatusesQuery(sortOrderMode: "LastName, FirstName"));
            Assert.Equal(new[] { "1", "", "0", "1", "" },
                ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["RollCallStatus"].ToString()));
        }

        [Fact]
        public void ClearDeleteAndComplete_ChangeWhatIsActive()
        {
            StartWithData();
            Guid profile = Guid.NewGuid();
            SaveProfile(profile, "Staff", null, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.LastNameFirstName);
            BDRollCallHeaders rc1 = CreateRollCall(null, profile);
            CheckIn("A1", null, true);
            CheckIn("B2", null, false);

            // Functions.ClearRollCalls
            Local.ExecuteNonQuery(Local.ClearUsersRollCallStatusQuery(rc1.RollCallHeaderSys), false);
            var details = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(null, rc1.RollCallHeaderSys, currentValue: true));
            Assert.All(details, d => Assert.True(d.RollCallValue == null && d.Timestamp == null && d.SyncRequired));

            // Functions.MarkRollCallsAsComplete
            rc1 = Local.LoadSQL(Local.GetRollCallHeadersQuery(rc1.RollCallHeaderSys)).Single();
            rc1.SyncRequired = rc1.Completed = true;
            rc1.EndDate = rc1.DateUpdated = DateTime.Now;
            Local.ExecuteNonQuery(new List<string>() { Local.InsertUpdateRollCallHeadersQuery(rc1), Local.ClearUsersRollCallStatusQuery(rc1.RollCallHeaderSys) }, false);
            Assert.Empty(Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(top: 1, orderBy: "DateCreated DESC")));
            Assert.Null(Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(contactSys: 1, factive: true)).FirstOrDefault());
            Assert.True(Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(rc1.RollCallHeaderSys, null, null, null, null, null, true)).Single().Completed);

            // Functions.DeleteRollCalls: a soft delete.
            BDRollCallHeaders rc2 = CreateRollCall(null, profile);
            Assert.Equal(rc2.RollCallHeaderSys, Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(null, null, null, null, null, false, true, null, null, null, null, 1, "DateCreated DESC")).Single().RollCallHeaderSys);
            rc2.CurrentValue = false;
            rc2.SyncRequired = true;
            rc2.DateUpdated = DateTime.Now;
            Local.ExecuteNonQuery(new List<string>() { Local.InsertUpdateRollCallHeadersQuery(rc2), Local.ClearUsersRollCallStatusQuery(rc2.RollCallHeaderSys) }, false);
            Assert.Empty(Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(top: 1, orderBy: "DateCreated DESC")));
            Assert.Empty(Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(rc2.RollCallHeaderSys, null, null, null, null, null, true)));
            Assert.False(Local.LoadSQL(Local.GetRollCallHeadersQuery(rc2.RollCallHeaderSys)).Single().CurrentValue);
        }

        [Fact]
        public void StatusBoard_FiltersByStatusLocationAndType_AndSortsBothNameOrders()
        {
            StartWithData();

            // StatusBoardUC's call, with the board's filter values.
            DataSet Board(string name = null, string ext = null, List<int> locations = null, List<int> statuses = null, List<int> statusTypes = null,
                List<int> userTypes = null, string sort = "LastName, FirstName")
            {
                return Local.LoadSQL(Local.GetUsersStatusesQuery(
                    userLocationSys: null, userFirstLastName: name, userExtension: ext, userLocationSyss: locations ?? new List<int>(),
                    statusSyss: statuses ?? new List<int>(), remoteLocationSyss: statusTypes ?? new List<int>(), userTypeSyss: userTypes ?? new List<int>(),
                    mode: null, status: null, noTypeModes: null, rollCallHeadActive: null, statusSortOrderModes: null, outStatusSortOrderModes: null,
                    rollCallProfileSys: null, callForwardEnabled: null, sortOrderMode: sort, organizationLocationSyss: new List<int>()));
            }

            Assert.Equal(new[] { "Adams, Cara", "Brown, Dan", "Jones, Bob", "Smith, Ann", "Stone, Eve" }, Names(Board()));
            Assert.Equal(new[] { "Ann Smith", "Bob Jones", "Cara Adams", "Dan Brown", "Eve Stone" }, Names(Board(sort: Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.FirstNameLastName))));
            Assert.Equal(new[] { "Brown, Dan", "Jones, Bob" }, Names(Board(statuses: new List<int> { 201 })));
            Assert.Equal(new[] { "Adams, Cara", "Smith, Ann", "Stone, Eve" }, Names(Board(locations: new List<int> { 10 }, statusTypes: new List<int> { 100 })));
            Assert.Equal(new[] { "Jones, Bob", "Smith, Ann", "Stone, Eve" }, Names(Board(userTypes: new List<int> { 1 })));
            Assert.Equal(new[] { "Smith, Ann" }, Names(Board(name: "SMI, an")));
            Assert.Equal(new[] { "Adams, Cara", "Smith, Ann" }, Names(Board(ext: "201")));

            // Group filtering is done by the callers on GroupSysList.
            DataTable dt = Board().Tables[0];
            Assert.Equal(new[] { 3, 2 }, dt.ToList<BDUsersStatuses>().Where(u => u.GroupSysCollection.Contains(2)).Select(u => u.ContactSys));

            // The mini view narrows by the profile's legend bits; the user list takes active users only.
            DataSet mini = Local.LoadSQL(Local.GetUsersStatusesQuery(null, null, null, new List<int>(), new List<int>(), new List<int>(), null, null, null, null, null, null, null, null,
                "LastName, FirstName", null, (int)(UserTypeBitLegendModes.Staff | UserTypeBitLegendModes.Visitor), new List<int>(), null));
            Assert.DoesNotContain("Brown, Dan", Names(mini));
            Assert.Equal(4, mini.Tables[0].Rows.Count);
            Assert.DoesNotContain(Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(userActive: new List<int> { 1 },
                sortOrderMode: Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.FirstNameLastName))), u => u.ContactSys == 4);

            // User types offered with and without health care and guests.
            Assert.Equal(new[] { 1 }, Local.LoadSQL<BDUserTypes>(Local.GetUserTypesQuery(healthCare: false, allowGuests: false)).Select(u => u.UserTypeSys));
            Assert.Equal(new[] { 1, 2, 3 }, Local.LoadSQL<BDUserTypes>(Local.GetUserTypesQuery(null, true, null)).Select(u => u.UserTypeSys));
        }

        [Fact]
        public void Settings_SurviveAReload()
        {
            Assert.Equal(("", (Guid?)null, -1, (IntegrationSetting)null), (DASettings.LocalDBVersion, DASettings.DefaultRollCallProfile, DASettings.InputSelectedModule, DASettings.FacialRecognitionIntegration));

            Guid profile = Guid.NewGuid();
            DateTime lastSync = new DateTime(2024, 5, 6, 7, 8, 9);
            DASettings.WebServiceAddress = "http://127.0.0.1:5080";
            DASettings.EnableAutoSynch = true;
            DASettings.BatchSize = 100;
            DASettings.Com1Option = ComOptions.PCProx;
            DASettings.DefaultRollCallProfile = profile;
            DASettings.LastSynchDate = lastSync;
            DASettings.ServerTimeZoneOffSet = 120;
            DASettings.BarcodeSetting = new BarcodeSetting() { RecognizeQR = true };
            DASettings.FacialRecognitionIntegration = new IntegrationSettingSafr() { Sys = 3, Name = "Faces", UserName = "u", Password = "p", Directory = "d" };

            DACommon.DataFolder = folder;   // read the file again

            Assert.Equal(("http://127.0.0.1:5080", true, 100, ComOptions.PCProx, (Guid?)profile, (DateTime?)lastSync, (int?)120),
                (DASettings.WebServiceAddress, DASettings.EnableAutoSynch, DASettings.BatchSize, DASettings.Com1Option, DASettings.DefaultRollCallProfile,
                DASettings.LastSynchDate, DASettings.ServerTimeZoneOffSet));
            Assert.Equal((true, false), (DASettings.BarcodeSetting.RecognizeQR, DASettings.BarcodeSetting.RecognizePdf417));
            var safr = Assert.IsType<IntegrationSettingSafr>(DASettings.FacialRecognitionIntegration);
            Assert.Equal((3, "Faces", "u", "p", "d"), (safr.Sys, safr.Name, safr.UserName, safr.Password, safr.Directory));

            DASettings.BarcodeSetting = null;
            Assert.Null(DASettings.BarcodeSetting);
        }

        [Fact]
        public void CompleteAndDelete_KeepTheMarks()
        {
            StartWithData();
            Guid profile = Guid.NewGuid();
            SaveProfile(profile, "Staff", null, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.LastNameFirstName);
            foreach (bool complete in new[] { true, false })
            {
                BDRollCallHeaders rc = CreateRollCall(null, profile);
                CheckIn("A1", null, true);
                // Functions.MarkRollCallsAsComplete, then Functions.DeleteRollCalls.
                rc = Local.LoadSQL(Local.GetRollCallHeadersQuery(rc.RollCallHeaderSys)).Single();
                if (complete)
                    rc.Completed = true;
                else
                    rc.CurrentValue = false;
                Local.ExecuteNonQuery(new List<string>() { Local.InsertUpdateRollCallHeadersQuery(rc), Local.ClearUsersRollCallStatusQuery(rc.RollCallHeaderSys) }, false);
                Assert.True(Local.LoadSQL(Local.GetRollCallDetailsQuery(rollCallHeaderSys: rc.RollCallHeaderSys, contactSys: 1)).Single().RollCallValue);
            }
        }

        [Fact]
        public void InputLocked_IsNotStoredForTheNextRun()
        {
            DASettings.InputLocked = true;
            try
            {
                // The settings file outlives the run: a restart must come up unlocked.
                DASettings.InputEnableLockMessage = true;
                Assert.DoesNotContain("InputLocked", System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "Settings.json")));
            }
            finally
            {
                DASettings.InputLocked = false;
            }
        }
    }
}
