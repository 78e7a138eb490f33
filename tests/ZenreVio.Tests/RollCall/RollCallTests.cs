/*
 * Builds roll calls with Functions.CreateOrReconfigureRollCall from either the shared custom
 * filter values or a saved profile. It then reads the headers, details and filters back from the
 * local database. The tests check which contacts a roll call holds and in what order. They also
 * check that saving a profile changes the roll call already built from it in place, and that the
 * stored creator can be replaced when the roll call starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using GlobalLibrary;
using Xunit;
using ZenreVio.Classes;
using Db = ZenreVio.Tests.DataLayer.LocalDatabaseTests;

namespace ZenreVio.Tests.RollCall
{
    /// <summary>
    /// Roll call jobs the data-layer tests leave out: custom filters, reconfigure and starting by a
    /// chosen user, through Functions.cs and the calls the roll call screens make.
    /// </summary>
    [Collection("DASettings")]
    public class RollCallTests : DataFolderTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own "RollCall" data
        /// folder and freshly loaded rows.
        /// </summary>
        public RollCallTests()
            : base("RollCall")
        {
            Db.StartWithData();
        }

        [Fact]
        public void CustomFilters_NewRollCall_IsTheActiveOneWithItsFilters()
        {
            // NEW, and no profile: the custom page.
            Assert.Empty(Local.LoadSQL<BDRollCallViews>(Local.GetRollCallViewsQuery(active: true)));

            // NewRollCallUC: group Alpha, status location Lobby, staff and patients, sort toggled to first name first.
            CustomRollCallProfileValues custom = EBOfflineData.CustomRollCallProfileValues;
            // The custom values are shared, so clearing them stops choices left by earlier use
            // from being added to these filters.
            custom.Clear();
            custom.Groups.Add(new BDItem<int> { Sys = 1, Name = "Alpha" });
            custom.StatusLocations.Add(new BDItem<int> { Sys = 10, Name = "Lobby" });
            custom.UserTypes.Add(new BDItem<int> { Sys = 1, Name = "Employees" });
            custom.UserTypes.Add(new BDItem<int> { Sys = 3, Name = "Patients" });
            custom.SortOrder = UserNameSortOrderModes.FirstNameLastName;
            BDRollCallHeaders header = Functions.CreateOrReconfigureRollCall();

            // With no profile used, the header has no view, no change-to group, and
            // LastUsedRollCallProfile stays null.
            Assert.Equal((UserNameSortOrderModes.FirstNameLastName, (Guid?)null, (int?)null, (Guid?)null),
                (header.SortOrderMode, header.RollCallViewSys, header.ChangeToGroupSys, DASettings.LastUsedRollCallProfile));
            // Reading the newest active header by DateCreated proves the new roll call is the one
            // treated as active.
            Assert.Equal(header.RollCallHeaderSys, Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(top: 1, orderBy: "DateCreated DESC")).Single().RollCallHeaderSys);
            // Only contacts 1 and 5 pass the group, status location and user type filters
            // together; the array also fixes their order.
            Assert.Equal(new[] { 1, 5 }, Db.Details(header.RollCallHeaderSys).Select(d => d.ContactSys));

            // Reconfiguring reads the same choices back from the stored filters.
            var filters = Local.LoadSQL<BDRollCallFilters>(Local.GetRollCallFiltersQuery(null, header.RollCallHeaderSys));
            // User type filters come back before the status location filter, which is not the
            // order they were added to the custom values.
            Assert.Equal(new[] { (RollCallFilterTypes.Group, 1), (RollCallFilterTypes.UserType, 1), (RollCallFilterTypes.UserType, 3), (RollCallFilterTypes.StatusLocation, 10) },
                filters.Select(f => (f.RollCallFilterType, f.EntitySys)));
        }

        [Fact]
        public void Reconfigure_ProfileSavedFromSummary_KeepsRollCallAndMarks()
        {
            Guid profile = Guid.NewGuid();
            Db.SaveProfile(profile, "Everyone", null, UserTypeBitLegendModes.All, UserNameSortOrderModes.LastNameFirstName);
            BDRollCallHeaders header = Functions.CreateOrReconfigureRollCall(null, profile);
            // All user types in last-name order give all five contacts in this order.
            Assert.Equal(new[] { 3, 4, 2, 1, 5 }, Db.Details(header.RollCallHeaderSys).Select(d => d.ContactSys));
            Assert.Equal(3, Local.LoadSQL<BDRollCallFilters>(Local.GetRollCallFiltersQuery(null, header.RollCallHeaderSys)).Count(f => f.RollCallFilterType == RollCallFilterTypes.UserType));
            // Contact A1 is marked present before the profile changes, so the test can check that
            // the mark survives the reconfigure.
            Functions.OpenRollCallProfile(null, "A1", true, true);

            // Staff in status type In: the active roll call was built from the profile, so saving reconfigures it.
            Db.SaveProfile(profile, "Everyone", null, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.LastNameFirstName, (RollCallFilterTypes.StatusType, 100));
            // The reconfigure happened inside SaveProfile, so the header is reloaded instead of
            // trusting the object held here.
            BDRollCallHeaders again = Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(header.RollCallHeaderSys)).Single();
            // An unchanged RollCallNumber shows the same roll call was edited, not replaced; both
            // flags mark it for the next sync.
            Assert.Equal((header.RollCallNumber, true, true), (again.RollCallNumber, again.FilterSettingsChanged, again.SyncRequired));
            var all = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(rollCallHeaderSys: header.RollCallHeaderSys));
            // All five detail rows are kept and flagged for sync, although only two still match
            // the new filters.
            Assert.Equal(5, all.Count);
            Assert.All(all, d => Assert.True(d.SyncRequired));
            // Contact 1 keeps its present mark and moves to display order 1; contact 5 follows,
            // unmarked.
            Assert.Equal(new[] { (1, 1, (bool?)true), (5, 2, null) }, Db.Details(header.RollCallHeaderSys).Select(d => (d.ContactSys, d.DisplayOrder, d.RollCallValue)));
            // The three user type filters are replaced by staff type 1 and status type 100.
            Assert.Equal(new[] { (RollCallFilterTypes.UserType, 1), (RollCallFilterTypes.StatusType, 100) },
                Local.LoadSQL<BDRollCallFilters>(Local.GetRollCallFiltersQuery(null, header.RollCallHeaderSys)).Select(f => (f.RollCallFilterType, f.EntitySys)));
        }

        [Fact]
        public void RunBy_ChosenActiveUser_IsStoredAsCreatorAndUpdater()
        {
            Guid profile = Guid.NewGuid();
            Db.SaveProfile(profile, "Staff", 1, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.LastNameFirstName);
            BDRollCallHeaders header = Functions.CreateOrReconfigureRollCall(null, profile);
            // Before the roll call starts, the header carries creator 77, which the picked user
            // then replaces.
            Assert.Equal(77, header.CreatedByUserSys);

            // UserListUC offers the active users; OpenRollCallUC stores the one picked (Bob) when the roll call starts.
            BDUsersStatuses bob = Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(userActive: new List<int> { 1 })).Single(u => u.UserSys == 502);
            // Setting StartDate starts the roll call; DateUpdated and both user fields are set
            // with it, the same way the start screen does.
            header.StartDate = header.DateUpdated = DateTime.Now;
            header.CreatedByUserSys = header.UpdatedByUserSys = bob.UserSys;
            Local.ExecuteNonQuery(Local.InsertUpdateRollCallHeadersQuery(header));
            // The header is re-read with currentValue set, so the assertions see what was stored,
            // not the object edited above.
            BDRollCallHeaders stored = Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(header.RollCallHeaderSys, currentValue: true)).Single();
            Assert.Equal((502, 502, true), (stored.CreatedByUserSys, stored.UpdatedByUserSys, stored.StartDate.HasValue));
        }
    }
}
