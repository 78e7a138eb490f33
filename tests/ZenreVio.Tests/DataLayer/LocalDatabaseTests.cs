/*
 * Exercises the local database layer against a fresh temporary data folder. StartWithData seeds
 * lookups and five people, SaveProfile stores a roll call profile, and each test then drives
 * Functions methods and reads the results back through the Local query builders. State is shared
 * through static members: DASettings and the single EBOfflineData.DefaultRollCallProfileValues
 * instance carry values from one step to the next, and the "DASettings" collection runs these
 * tests one at a time. Order matters throughout: the database files are created and upgraded
 * before any insert, a profile is saved before a roll call is made from it, and a roll call exists
 * before badge or PIN marks land on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using GlobalLibrary;
using Xunit;
using ZenreVio.Classes;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio.Tests.DataLayer
{
    /// <summary>
    /// The local database against a fresh temporary data folder, through Functions.cs and the
    /// builders and arguments the screens use.
    /// </summary>
    [Collection("DASettings")]
    public class LocalDatabaseTests : DataFolderTest
    {
        public LocalDatabaseTests()
            : base("DataLayer")
        {
        }

        /// <summary>A new local database with what the sync engine would have pulled from the server: lookups and five people.</summary>
        internal static void StartWithData()
        {
            // The files are created, then upgraded, before any statement touches a table.
            Local.CreateDBFiles();
            Local.ExecuteDBUpgradeScript(true);
            // These are static settings that outlive a test, so every seeding sets them again
            // rather than relying on what an earlier test left behind.
            DASettings.OrganizationSys = 5;
            DASettings.UserSys = 77;
            DASettings.HealthCare = false;
            // The seeded people are used by the tests below. Ann (1), Bob (2) and Eve (5) are
            // Employees, type 1. Cara (3) is a Visitor, type 2. Dan (4) is an inactive Patient,
            // type 3, and the only one at organization location 13. GroupSysList is
            // pipe-separated, so Bob is in groups 1 and 2. Extensions '201' and '201x' both match
            // an extension filter of "201". All rows start with SyncRequired, GroupChanged and
            // LocationChanged at 0, so any later change shows as 1.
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

        /// <summary>
        /// Functions.SaveDefaultRollCallProfile with the values the profile page fills in (Staff: the Employees
        /// type only), saved from under the roll call summary, so an active roll call built from it is reconfigured.
        /// </summary>
        internal static void SaveProfile(Guid viewSys, string name, int? groupSys, UserTypeBitLegendModes legend, UserNameSortOrderModes sortOrder, params (RollCallFilterTypes type, int sys)[] filters)
        {
            // This is the one shared profile object the profile page edits. Clear(true) empties it
            // first, so user types and filters from an earlier save do not carry into this one.
            DefaultRollCallProfileValues profile = EBOfflineData.DefaultRollCallProfileValues;
            profile.Clear(true);
            profile.RollCallViewSys = viewSys;
            profile.ViewName = name;
            profile.GroupSys = groupSys;
            profile.SortOrder = sortOrder;
            // The colour is stored as the hex string "1E90FF", which the saved view reports back
            // as its FontColor.
            profile.FontColor = Functions.ConvertToColor("1E90FF");
            // Staff adds only user type 1 (Employees). Any other legend leaves UserTypes empty.
            if (legend == UserTypeBitLegendModes.Staff)
                profile.UserTypes.Add(new BDItem<int> { Sys = 1 });
            // A Status tuple goes into Statuses; every other filter type lands in StatusTypes.
            foreach (var f in filters)
                (f.type == RollCallFilterTypes.Status ? profile.Statuses : profile.StatusTypes).Add(new BDItem<int> { Sys = f.sys });
            // The config-details page is opened from under OpenRollCall, which marks the save as
            // made from the roll call summary. The call returns true on success.
            Assert.True(Functions.SaveDefaultRollCallProfile(new ControlEventArgs(Views.RollCallConfigDetails, new ControlEventArgs(Views.OpenRollCall))));
        }

        /// <summary>The people still in the roll call, in display order.</summary>
        internal static List<BDRollCallDetails> Details(Guid rollCallHeaderSys)
        {
            // currentValue: true keeps only current rows, so people taken out of the roll call are
            // left out.
            return Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(rollCallHeaderSys: rollCallHeaderSys, currentValue: true, sortClause: "DisplayOrder"));
        }

        private static List<string> Names(DataSet ds)
        {
            // This reads the "Name" column of the first table. Its format follows the sort order,
            // for example "Smith, Ann" for last-name-first and "Ann Smith" for first-name-first.
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Name"]).ToList();
        }

        [Fact]
        public void SavedProfile_WithFilters_LoadsBackAndMakesRollCallInOneBatch()
        {
            StartWithData();
            EBOfflineData.DefaultRollCallProfileValues.Clear(true);
            // An empty profile has no view name, so the save returns false, shows the message
            // below and writes no view row.
            Assert.False(Functions.SaveDefaultRollCallProfile(new ControlEventArgs(Views.RollCallConfigDetails)));
            Assert.Equal("View name cannot be blank.", AdvMessageBox.LastMessage);
            Assert.Empty(Local.LoadSQL<BDRollCallViews>(Local.GetRollCallViewsQuery()));
            Guid profile = Guid.NewGuid();
            // Both saves use the same Guid, so the second one replaces the first. The status 201
            // filter is dropped and status types 100 and 101 take its place.
            SaveProfile(profile, "Day shift", null, UserTypeBitLegendModes.All, UserNameSortOrderModes.LastNameFirstName, (RollCallFilterTypes.Status, 201));
            SaveProfile(profile, "Night shift", 1, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.FirstNameLastName,
                (RollCallFilterTypes.StatusType, 100), (RollCallFilterTypes.StatusType, 101));
            BDRollCallViews view = Local.LoadSQL<BDRollCallViews>(Local.GetRollCallViewsQuery(profile)).Single();
            // The saved view keeps the colour as text and records the Staff legend.
            // AllowChangeGroupSys and SyncRequired are both expected to be true.
            Assert.Equal(("1E90FF", UserTypeBitLegendModes.Staff, true, true), (view.FontColor, view.UserTypeBitLegendMode, view.AllowChangeGroupSys, view.SyncRequired));

            // The profile page loads it back with the names of its filters; the earlier status filter is gone.
            Functions.FillDefaultRollCallProfileValues(profile);
            DefaultRollCallProfileValues values = EBOfflineData.DefaultRollCallProfileValues;
            // A profile just loaded has HasChange false; only edits made afterwards set it.
            Assert.Equal(("Night shift", 1, UserNameSortOrderModes.FirstNameLastName, Functions.ConvertToColor("1E90FF"), false),
                (values.ViewName, values.GroupSys, values.SortOrder, values.FontColor, values.HasChange));
            Assert.Equal(new[] { "Employees" }, values.UserTypes.Select(u => u.Name));
            Assert.Equal(new[] { "In", "Out" }, values.StatusTypes.Select(t => t.Name));
            Assert.Empty(values.Statuses);

            // The header Guid resolves to nothing, so a new roll call is made: staff of group 1, first name first.
            Guid unknown = Guid.NewGuid();
            // The unknown Guid matches no header, so a header with a new Guid is made from the
            // profile.
            BDRollCallHeaders header = Functions.CreateOrReconfigureRollCall(unknown, profile);
            Assert.NotEqual(unknown, header.RollCallHeaderSys);
            // ChangeToGroupSys comes from the profile's group 1. StartDate stays null until the
            // first mark (see the next test).
            Assert.Equal((UserNameSortOrderModes.FirstNameLastName, (Guid?)profile, (int?)1, true, true, (DateTime?)null),
                (header.SortOrderMode, header.RollCallViewSys, header.ChangeToGroupSys, header.SyncRequired, header.CurrentValue, header.StartDate));
            List<BDRollCallDetails> details = Local.LoadSQL(Local.GetRollCallDetailsQuery(rollCallHeaderSys: header.RollCallHeaderSys));
            // Only active Employees in group 1 qualify: Ann ('1'), Bob ('1|2') and Eve ('1'). Cara
            // is type 2 and Dan is type 3. First-name-first order gives Ann, Bob, Eve, so their
            // DisplayOrder values are 1, 2 and 3.
            Assert.Equal(new[] { 1, 2, 5 }, details.Select(d => d.ContactSys));
            Assert.Equal(new[] { 1, 2, 3 }, details.Select(d => d.DisplayOrder));
            Assert.All(details, d => Assert.True(d.CurrentValue && d.SyncRequired && d.RollCallValue == null));
            var filters = Local.LoadSQL<BDRollCallFilters>(Local.GetRollCallFiltersQuery(null, header.RollCallHeaderSys));
            // The profile's group and user type are copied into the header's filter rows, ahead of
            // its two status types.
            Assert.Equal(new[] { (RollCallFilterTypes.Group, 1), (RollCallFilterTypes.UserType, 1), (RollCallFilterTypes.StatusType, 100), (RollCallFilterTypes.StatusType, 101) },
                filters.Select(f => (f.RollCallFilterType, f.EntitySys)));

            // A batch that fails part-way stores nothing.
            Guid other = Guid.NewGuid();
            // The first statement of this batch is valid and the second names a table that does
            // not exist, so the whole batch throws.
            Assert.ThrowsAny<Exception>(() => Local.ExecuteNonQuery(new List<string>()
            {
                Local.InsertUpdateRollCallFiltersQuery(other, (int)RollCallFilterTypes.Group, 2, Guid.NewGuid()),
                "INSERT INTO NoSuchTable VALUES (1)"
            }, true));
            // The filter row from the first statement was not kept either, so a failing batch is
            // all-or-nothing.
            Assert.Empty(Local.LoadSQL<BDRollCallFilters>(Local.GetRollCallFiltersQuery(null, other)));
        }

        [Fact]
        public void MarkPresent_ByBadgeAndPin_CountsAndMovesGroupAndLocation()
        {
            StartWithData();
            // With both switches on, marking someone present moves them to group 2 and location
            // 11.
            DASettings.SetGroupTo = DASettings.SetLocationTo = true;
            DASettings.SetGroupToGroupSys = 2;
            DASettings.SetLocationToLocationSys = 11;
            Guid profile = Guid.NewGuid();
            SaveProfile(profile, "Staff", 1, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.LastNameFirstName);
            BDRollCallHeaders header = Functions.CreateOrReconfigureRollCall(null, profile);

            // The arguments are positional: no PIN, user ID "A1", change the roll call value,
            // value true.
            Functions.OpenRollCallProfile(null, "A1", true, true);                                    // badge: Ann present, which starts the roll call
            // Cara is not in this Employees-only roll call, so marking her adds her at the end of
            // the list.
            Functions.OpenRollCallProfile(userPin: "3333", changeRollCallValue: true, rollCallValue: true);  // PIN: Cara is not in the roll call and is appended
            Functions.OpenRollCallProfile(null, "B2", true, false);                                   // Bob not present

            Assert.NotNull(Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(header.RollCallHeaderSys)).Single().StartDate);
            List<BDRollCallDetails> list = Details(header.RollCallHeaderSys);
            // The order is last-name-first: Jones (2), Smith (1), Stone (5), then the appended
            // Cara (3) with DisplayOrder 4.
            Assert.Equal(new[] { 2, 1, 5, 3 }, list.Select(d => d.ContactSys));
            // The counts work out as 4 people, Ann and Cara present, Bob not present and Eve
            // remaining.
            Assert.EndsWith("4 People, 2 Present, 1 Not Present, 1 Remaining", Functions.GenerateRollCallSummary(header, list));
            Assert.Equal(new[] { "NOT PRESENT", "PRESENT", "", "PRESENT" }, list.Select(d => d.RollCallStatusText));

            // MusterPip reads the person's status through a query held as a string.
            string sqlStatus = Local.GetUsersStatusesQuery(contactSys: 1);
            BDUsersStatuses ann = Local.LoadSQL<BDUsersStatuses>(sqlStatus).Single();
            // Ann was marked present, so her groups become just 2 and her location 11, and both
            // change flags and SyncRequired are set.
            Assert.Equal(new[] { 2 }, ann.GroupSysCollection);
            Assert.Equal(("Bravo", 11, "Yard", true, true, true),
                (ann.GroupList, ann.LocationSys, ann.LocationName, ann.GroupChanged, ann.LocationChanged, ann.SyncRequired));
            BDUsersStatuses bobStatus = Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(contactSys: 2)).Single();
            // Bob was marked not present, so he keeps his groups 1 and 2 and is not flagged for
            // sync.
            Assert.Equal(new[] { 1, 2 }, bobStatus.GroupSysCollection);
            Assert.False(bobStatus.SyncRequired);

            // The status board sees the marks of the active roll call in RollCallStatus, which the
            // mini view reads as "1" and "0".
            DataSet ds = Local.LoadSQL(Local.GetUsersStatusesQuery(sortOrderMode: "LastName, FirstName"));
            // The rows are sorted by last name: Adams (Cara "1"), Brown (Dan, not in the roll
            // call, ""), Jones (Bob "0"), Smith (Ann "1"), Stone (Eve, unmarked, "").
            Assert.Equal(new[] { "1", "", "0", "1", "" },
                ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["RollCallStatus"].ToString()));
        }

        [Fact]
        public void ClearDeleteComplete_ActiveRollCall_ChangeWhatIsActive()
        {
            StartWithData();
            Guid profile = Guid.NewGuid();
            SaveProfile(profile, "Staff", null, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.LastNameFirstName);
            BDRollCallHeaders rc1 = Functions.CreateOrReconfigureRollCall(null, profile);
            Functions.OpenRollCallProfile(null, "A1", true, true);
            Functions.OpenRollCallProfile(null, "B2", true, false);

            // Clearing keeps every person in the roll call but wipes their values and timestamps
            // and flags each row for sync.
            Functions.ClearRollCalls(rc1);
            var details = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(null, rc1.RollCallHeaderSys, currentValue: true));
            Assert.All(details, d => Assert.True(d.RollCallValue == null && d.Timestamp == null && d.SyncRequired));

            // The header is read back from the database instead of reusing rc1.
            Functions.MarkRollCallsAsComplete(Local.LoadSQL(Local.GetRollCallHeadersQuery(rc1.RollCallHeaderSys)).Single());
            // After completion there is no active roll call, and Ann has no detail in one.
            Assert.Empty(Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(top: 1, orderBy: "DateCreated DESC")));
            Assert.Null(Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(contactSys: 1, activeRollCallOnly: true)).FirstOrDefault());
            Assert.True(Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(rc1.RollCallHeaderSys, null, null, null, null, null, true)).Single().Completed);

            // A soft delete.
            BDRollCallHeaders rc2 = Functions.CreateOrReconfigureRollCall(null, profile);
            // A second roll call made from the same profile becomes the latest active one.
            Assert.Equal(rc2.RollCallHeaderSys, Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(null, null, null, null, null, false, true, null, null, null, null, 1, "DateCreated DESC")).Single().RollCallHeaderSys);
            Functions.DeleteRollCalls(rc2);
            // Deleting it leaves no active roll call.
            Assert.Empty(Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(top: 1, orderBy: "DateCreated DESC")));
            Assert.Empty(Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(rc2.RollCallHeaderSys, null, null, null, null, null, true)));
            // The header row is still there with CurrentValue false, so the delete only marks the
            // row.
            Assert.False(Local.LoadSQL(Local.GetRollCallHeadersQuery(rc2.RollCallHeaderSys)).Single().CurrentValue);
        }

        [Fact]
        public void StatusBoardQuery_Filters_NarrowAndSortRows()
        {
            StartWithData();

            // StatusBoardUC's call, with the board's filter values.
            DataSet Board(string name = null, string ext = null, List<int> locations = null, List<int> statuses = null, List<int> statusTypes = null,
                List<int> userTypes = null, List<int> orgLocations = null, string sort = "LastName, FirstName")
            {
                // Each null list argument is passed as an empty list. With every list empty, all
                // five people come back, so an empty list leaves that column unfiltered.
                return Local.LoadSQL(Local.GetUsersStatusesQuery(
                    userLocationSys: null, userFirstLastName: name, userExtension: ext, userLocationSyss: locations ?? new List<int>(),
                    statusSyss: statuses ?? new List<int>(), statusTypeSyss: statusTypes ?? new List<int>(), userTypeSyss: userTypes ?? new List<int>(),
                    mode: null, status: null, noTypeModes: null, rollCallHeadActive: null, statusSortOrderModes: null, outStatusSortOrderModes: null,
                    rollCallProfileSys: null, callForwardEnabled: null, sortOrderMode: sort, organizationLocationSyss: orgLocations ?? new List<int>()));
            }

            // Dan is included even though he is inactive, because no active filter is given.
            Assert.Equal(new[] { "Adams, Cara", "Brown, Dan", "Jones, Bob", "Smith, Ann", "Stone, Eve" }, Names(Board()));
            // The sort-order columns set both the row order and the Name format, here "Ann Smith".
            Assert.Equal(new[] { "Ann Smith", "Bob Jones", "Cara Adams", "Dan Brown", "Eve Stone" }, Names(Board(sort: Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.FirstNameLastName))));
            // Status 201 ("Away") matches Dan and Bob.
            Assert.Equal(new[] { "Brown, Dan", "Jones, Bob" }, Names(Board(statuses: new List<int> { 201 })));
            // The two filters must both hold: location 10 and status type 100 match Cara, Ann and
            // Eve.
            Assert.Equal(new[] { "Adams, Cara", "Smith, Ann", "Stone, Eve" }, Names(Board(locations: new List<int> { 10 }, statusTypes: new List<int> { 100 })));
            Assert.Equal(new[] { "Jones, Bob", "Smith, Ann", "Stone, Eve" }, Names(Board(userTypes: new List<int> { 1 })));
            Assert.Equal(new[] { "Brown, Dan" }, Names(Board(orgLocations: new List<int> { 13 })));
            // "SMI" matches the last name and "an" the first, without regard to case. Dan's name
            // contains "an", but Brown fails the "SMI" part.
            Assert.Equal(new[] { "Smith, Ann" }, Names(Board(name: "SMI, an")));
            // Both '201' and '201x' match, so the extension filter is not an exact match.
            Assert.Equal(new[] { "Adams, Cara", "Smith, Ann" }, Names(Board(ext: "201")));

            // Group filtering is done on the rows by Functions.FilterUsersStatusesByGroups.
            DataSet byGroup = Board();
            // Rows whose GroupSysList lacks group 2 are removed from the table itself: Cara has
            // '2' and Bob has '1|2'.
            Functions.FilterUsersStatusesByGroups(byGroup.Tables[0], 2);
            Assert.Equal(new[] { "Adams, Cara", "Jones, Bob" }, Names(byGroup));

            // The mini view narrows by the profile's legend bits; the user list takes active users only.
            DataSet mini = Local.LoadSQL(Local.GetUsersStatusesQuery(null, null, null, new List<int>(), new List<int>(), new List<int>(), null, null, null, null, null, null, null, null,
                "LastName, FirstName", null, (int)(UserTypeBitLegendModes.Staff | UserTypeBitLegendModes.Visitor), new List<int>(), null));
            // Dan's type, Patients, carries legend bit 4 in the seed and is left out of the Staff
            // and Visitor bits, so four rows remain.
            Assert.DoesNotContain("Brown, Dan", Names(mini));
            Assert.Equal(4, mini.Tables[0].Rows.Count);
            // Filtering on userActive 1 leaves out Dan, the only row with UserActive 0.
            Assert.DoesNotContain(Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(userActive: new List<int> { 1 },
                sortOrderMode: Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.FirstNameLastName))), u => u.ContactSys == 4);

            // User types offered with and without health care and guests.
            Assert.Equal(new[] { 1 }, Local.LoadSQL<BDUserTypes>(Local.GetUserTypesQuery(healthCare: false, allowGuests: false)).Select(u => u.UserTypeSys));
            Assert.Equal(new[] { 1, 2, 3 }, Local.LoadSQL<BDUserTypes>(Local.GetUserTypesQuery(null, true, null)).Select(u => u.UserTypeSys));
        }

        [Fact]
        public void Settings_Reload_KeepTheirValues()
        {
            // This test does not seed the database. It checks the defaults of an untouched
            // settings file first.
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

            // The values asserted below are therefore the ones read back from the file, not the
            // ones just held in memory.
            DACommon.DataFolder = folder;   // read the file again

            Assert.Equal(("http://127.0.0.1:5080", true, 100, ComOptions.PCProx, (Guid?)profile, (DateTime?)lastSync, (int?)120),
                (DASettings.WebServiceAddress, DASettings.EnableAutoSynch, DASettings.BatchSize, DASettings.Com1Option, DASettings.DefaultRollCallProfile,
                DASettings.LastSynchDate, DASettings.ServerTimeZoneOffSet));
            // RecognizePdf417 was never set, so it stays false after the round trip.
            Assert.Equal((true, false), (DASettings.BarcodeSetting.RecognizeQR, DASettings.BarcodeSetting.RecognizePdf417));
            // The derived IntegrationSettingSafr type and all its fields survive the reload.
            var safr = Assert.IsType<IntegrationSettingSafr>(DASettings.FacialRecognitionIntegration);
            Assert.Equal((3, "Faces", "u", "p", "d"), (safr.Sys, safr.Name, safr.UserName, safr.Password, safr.Directory));

            // Assigning null reads back as null, not as a default BarcodeSetting.
            DASettings.BarcodeSetting = null;
            Assert.Null(DASettings.BarcodeSetting);
        }

        [Fact]
        public void CompleteAndDelete_ActiveRollCall_KeepTheMarks()
        {
            StartWithData();
            Guid profile = Guid.NewGuid();
            SaveProfile(profile, "Staff", null, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.LastNameFirstName);
            // The loop makes one roll call per pass: the first pass completes it and the second
            // deletes it. Either way Ann's present mark must stay on her detail.
            foreach (bool complete in new[] { true, false })
            {
                BDRollCallHeaders rc = Functions.CreateOrReconfigureRollCall(null, profile);
                Functions.OpenRollCallProfile(null, "A1", true, true);
                // The header is read again after the mark, before it is completed or deleted.
                rc = Local.LoadSQL(Local.GetRollCallHeadersQuery(rc.RollCallHeaderSys)).Single();
                if (complete)
                    Functions.MarkRollCallsAsComplete(rc);
                else
                    Functions.DeleteRollCalls(rc);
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
                // The file must not mention InputLocked at all, so a restart comes up unlocked.
                Assert.DoesNotContain("InputLocked", System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "Settings.json")));
            }
            finally
            {
                // This reset runs even if the assert fails, so later tests in the collection do
                // not start out locked.
                DASettings.InputLocked = false;
            }
        }
    }
}
