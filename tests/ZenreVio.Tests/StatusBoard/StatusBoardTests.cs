using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using GlobalLibrary;
using Xunit;
using ZenreVio.Classes;

namespace ZenreVio.Tests.StatusBoard
{
    /// <summary>
    /// The status board's load (StatusBoardUC.bwLoading_DoWork), its group list and its filter
    /// lists against a fresh local database, with the calls, arguments and order the screens use.
    /// Row filtering by status, status location, status type, name and both name orders is in
    /// DataLayer/LocalDatabaseTests.
    /// </summary>
    [Collection("DASettings")]
    public class StatusBoardTests : DataFolderTest
    {
        public StatusBoardTests()
            : base("StatusBoard")
        {
            Local.CreateDBFiles();
            Local.TestConnection();
            Local.ExecuteDBUpgradeScript(true);
            Local.ExecuteNonQuery(new List<string>()
            {
                "INSERT INTO Groups (GroupSys, Name) VALUES (1, 'bravo'), (2, 'Alpha')",
                "INSERT INTO Locations (LocationSys, LocationName) VALUES (10, 'Lobby'), (11, 'Yard'), (12, 'HQ'), (13, 'Annex')",
                "INSERT INTO StatusTypes (StatusTypeSys, StatusTypeName, Visible) VALUES (100, 'In', 1), (101, 'Out', 1)",
                "INSERT INTO Statuses (StatusSys, Status, StatusTypeSys, ColorCode, Visible) VALUES (200, 'In Office', 100, '00FF00', 1), (201, 'Away', 101, 'FF0000', 1), (202, 'Secret', 101, '000000', 0)",
                "INSERT INTO UserTypes (UserTypeSys, UserTypeName, UserTypeBitLegendMode, HealthCare, Guest) VALUES (1, 'Staff', 1, 0, 0), (2, 'Visitors', 2, 0, 1), (3, 'Patients', 4, 1, 0)",
                "INSERT INTO UsersStatuses (ContactSys, UserSys, UserID, UserActive, FirstName, LastName, Ext, StatusSys, StatusTypeSys, Status, ColorCode, " +
                "LocationSys, OrganizationLocationSys, GroupSysList, UserTypeSys, SyncRequired, GroupChanged, LocationChanged) VALUES " +
                "(1, 501, 'A1', 1, 'Ann', 'Smith', '', 200, 100, 'In Office', '00FF00', 10, 12, '1', 1, 0, 0, 0), " +
                "(2, 502, 'B2', 1, 'Bob', 'Jones', '', 201, 101, 'Away', 'FF0000', 11, 13, '1|2', 1, 0, 0, 0), " +
                "(3, 503, 'G3', 1, 'Gus', 'Guest', '', 200, 100, 'In Office', '00FF00', 10, 12, '2', 2, 0, 0, 0), " +
                "(4, 504, 'P4', 1, 'Pat', 'Patient', '', 201, 101, 'Away', 'FF0000', 11, 12, '', 3, 0, 0, 0), " +
                "(5, 505, 'E5', 1, 'Eve', 'Stone', '', 200, 100, 'In Office', '00FF00', 10, 13, '2', 1, 0, 0, 0)"
            }, true);
        }

        /// <summary>StatusBoardUC.bwLoading_DoWork for the users list and search views.</summary>
        private static DataTable Board(StatusBoardFilterValues filter)
        {
            List<BDUserTypes> userTypes = Local.LoadSQL<BDUserTypes>(Local.GetUserTypesQuery(healthCare: DASettings.HealthCare, allowGuests: DASettings.DefaultRollCallProfile == null ? (bool?)DASettings.ShowGuests : null));
            List<int> uts = userTypes.Select(x => x.UserTypeSys).ToList();

            DataSet ds = Local.LoadSQL(Local.GetUsersStatusesQuery(
                userLocationSys: null,
                userFirstLastName: filter.Name,
                userExtension: filter.Ext,
                userLocationSyss: filter.StatusLocations.Select(x => x.Sys).ToList(),
                statusSyss: filter.Statuses.Select(x => x.Sys).ToList(),
                remoteLocationSyss: filter.StatusTypes.Select(x => x.Sys).ToList(),
                userTypeSyss: uts,
                mode: null,
                status: null,
                noTypeModes: null,
                rollCallHeadActive: null,
                statusSortOrderModes: null,
                outStatusSortOrderModes: null,
                rollCallProfileSys: null,
                callForwardEnabled: null,
                sortOrderMode: Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.None),
                organizationLocationSyss: filter.OrganizationLocations.Select(x => x.Sys).ToList()));
            return ds.Tables[0];
        }

        private static List<string> Names(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).ToList();
        }

        [Fact]
        public void Board_HidesGuestsAndHealthCareTypesAsSet_AndFiltersByOrganizationLocation()
        {
            var filter = new StatusBoardFilterValues();
            DASettings.HealthCare = false;
            DASettings.ShowGuests = false;
            Assert.Null(DASettings.DefaultRollCallProfile);
            Assert.Equal(new[] { "Jones, Bob", "Smith, Ann", "Stone, Eve" }, Names(Board(filter)));

            // Guests are shown when the setting allows them, or whenever a default roll call
            // profile exists; health-care types only in health-care mode.
            DASettings.ShowGuests = true;
            Assert.Equal(new[] { "Guest, Gus", "Jones, Bob", "Smith, Ann", "Stone, Eve" }, Names(Board(filter)));
            DASettings.ShowGuests = false;
            DASettings.DefaultRollCallProfile = Guid.NewGuid();
            DASettings.HealthCare = true;
            Assert.Equal(new[] { "Guest, Gus", "Jones, Bob", "Patient, Pat", "Smith, Ann", "Stone, Eve" }, Names(Board(filter)));

            // Organisation location, together with a status type.
            filter.OrganizationLocations.Add(new BDItem<int> { Sys = 13, Name = "Annex" });
            Assert.Equal(new[] { "Jones, Bob", "Stone, Eve" }, Names(Board(filter)));
            filter.StatusTypes.Add(new BDItem<int> { Sys = 100, Name = "In" });
            Assert.Equal(new[] { "Stone, Eve" }, Names(Board(filter)));
        }

        [Fact]
        public void TilesSortByTheFullViewColumn_AndKeepWhatTheyShow()
        {
            // With a sort chosen in the full view, the tile view sorts the table by that column's
            // SortMemberPath before spreading the people over the tiles.
            DataTable dt = Board(new StatusBoardFilterValues());
            dt.DefaultView.Sort = "Status" + " " + "desc";
            dt = dt.DefaultView.ToTable();
            Assert.Equal(new[] { "Guest, Gus", "Smith, Ann", "Stone, Eve", "Jones, Bob" }, Names(dt));
            foreach (string sortMemberPath in new[] { "Name", "Comment" })
                Assert.True(dt.Columns.Contains(sortMemberPath));

            // A tile tap finds the person by the ContactSys kept in the tile; the colour comes along.
            BDUsersStatuses bob = dt.ToList<BDUsersStatuses>().FirstOrDefault(x => x.ContactSys == 2);
            Assert.Equal(("FF0000", "Away"), (bob.ColorCode, bob.Status));
        }

        [Fact]
        public void GroupListSortsByName_AndStatusPickerOffersVisibleOnly()
        {
            // StatusBoardGroupListUC: "All" then the groups by name.
            Assert.Equal(new[] { "Alpha", "bravo" }, Local.LoadSQL<BDGroup>(Local.GetGroupsQuery()).Select(g => g.Name));

            // FilterListUC: only the visible statuses are offered.
            Assert.Equal(new[] { "Away", "In Office" }, Local.LoadSQL<BDStatus>(Local.GetStatusesQuery(null, 1)).Select(s => s.Status));
        }
    }
}
