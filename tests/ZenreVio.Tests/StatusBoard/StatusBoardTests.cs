/*
 * Each test gets a fresh local database: files created, connection tested, the upgrade script run
 * as for new files, then seeded with groups, locations, statuses and five people. The tests read
 * rows through the status board queries. They check the column names the grid sorts by, the colour
 * converted from a status code, group order by name, and that hidden statuses are left out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Media;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using GlobalLibrary;
using Xunit;

namespace ZenreVio.Tests.StatusBoard
{
    /// <summary>
    /// The status board's rows, its group list and its filter lists against a fresh local database.
    /// Row filtering and both name orders are in DataLayer/LocalDatabaseTests.
    /// </summary>
    [Collection("DASettings")]
    public class StatusBoardTests : DataFolderTest
    {
        /// <summary>
        /// Runs before every test, so each one starts from the same seeded rows.
        /// </summary>
        public StatusBoardTests()
            : base("StatusBoard")
        {
            Local.CreateDBFiles();
            Local.TestConnection();
            Local.ExecuteDBUpgradeScript(true);
            // 'bravo' has the lower GroupSys, so name order differs from key order. Status 202 is
            // stored with Visible 0 to test hiding. GroupSysList joins group keys with '|', as in
            // '1|2' for Bob, and is empty for Pat, who is in no group.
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

        [Fact]
        public void BoardRows_CarryGridColumnsAndStatusColour()
        {
            // The full view sorts by its columns' SortMemberPath; a tile shows the person's status in its colour.
            DataTable dt = Local.LoadSQL(Local.GetUsersStatusesQuery(sortOrderMode: Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.None))).Tables[0];
            // The grid sorts by these column names, so each must exist in the returned table.
            Assert.True(new[] { "Name", "Comment", "Status" }.All(dt.Columns.Contains));
            BDUsersStatuses bob = dt.ToList<BDUsersStatuses>().Single(x => x.ContactSys == 2);
            // Bob's code 'FF0000' has no '#' and still converts to Colors.Red.
            Assert.Equal(("Away", Colors.Red), (bob.Status, Functions.ConvertToColor(bob.ColorCode)));
        }

        [Fact]
        public void GroupListAndStatusPicker_SortByName_OfferVisibleOnly()
        {
            // StatusBoardGroupListUC: "All" then the groups by name.
            Assert.Equal(new[] { "Alpha", "bravo" }, Local.LoadSQL<BDGroup>(Local.GetGroupsQuery()).Select(g => g.Name));

            // FilterListUC: only the visible statuses are offered.
            Assert.Equal(new[] { "Away", "In Office" }, Local.LoadSQL<BDStatus>(Local.GetStatusesQuery(null, 1)).Select(s => s.Status));
        }
    }
}
