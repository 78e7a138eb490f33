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
    /// Roll call jobs the data-layer tests leave out: the home page, custom filters, reconfigure and
    /// starting by a chosen user, through the calls that the roll call screens and Functions.cs make.
    /// </summary>
    [Collection("DASettings")]
    public class RollCallTests : DataFolderTest
    {
        public RollCallTests()
            : base("RollCall")
        {
            Db.StartWithData();
        }

        /// <summary>Functions.CreateOrReconfigureRollCall, both branches, with EBOfflineData.CustomRollCallProfileValues as custom.</summary>
        private static BDRollCallHeaders CreateOrReconfigure(Guid? rollCallHeaderSys, Guid? defaultRollCallProfile, CustomRollCallProfileValues custom)
        {
            List<BDUsersStatuses> users;
            var queries = new List<string>();
            BDRollCallViews rcView = null;
            List<BDRollCallViewFilters> rcViewFilters = new List<BDRollCallViewFilters>();
            if (defaultRollCallProfile.HasValue)
            {
                rcView = Local.LoadSQL<BDRollCallViews>(Local.GetRollCallViewsQuery(defaultRollCallProfile, null, null, true))?.FirstOrDefault();
                rcViewFilters = Local.LoadSQL<BDRollCallViewFilters>(Local.GetRollCallViewFiltersQuery(null, defaultRollCallProfile)).ToList();
                List<int> Of(RollCallFilterTypes t) => rcViewFilters.Where(x => x.RollCallFilterType == t).Select(x => x.EntitySys).ToList();
                users = Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(null, null, null, Of(RollCallFilterTypes.StatusLocation), Of(RollCallFilterTypes.Status),
                    Of(RollCallFilterTypes.StatusType), null, null, null, null, null, null, null, null, Global.FormatUserNameSortOrderColumns(rcView.SortOrderMode), null,
                    (int)rcView.UserTypeBitLegendMode, Of(RollCallFilterTypes.UserLocation)));
                if (rcView.FilterGroupSys > 0)
                    users = users.Where(x => x.GroupSysCollection.Contains(rcView.FilterGroupSys.Value)).ToList();
            }
            else
            {
                var userTypes = Local.LoadSQL<BDUserTypes>(Local.GetUserTypesQuery(healthCare: DASettings.HealthCare)).Select(x => x.UserTypeSys).ToList();
                if (custom.UserTypes.Count > 0)
                    userTypes = custom.UserTypes.Select(x => x.Sys).Intersect(userTypes).ToList();
                users = Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(null, null, null, custom.StatusLocations.Select(x => x.Sys).ToList(),
                    custom.Statuses.Select(x => x.Sys).ToList(), custom.StatusTypes.Select(x => x.Sys).ToList(), null, null, null, null, null, null, null, userTypes,
                    Global.FormatUserNameSortOrderColumns(custom.SortOrder), null, null, custom.OrganizationLocations.Select(x => x.Sys).ToList()));
                if (custom.Groups.Count > 0)
                    users = users.Where(u => u.GroupSysCollection.Any(g => custom.Groups.Any(x => x.Sys == g))).ToList();
            }

            BDRollCallHeaders header = null;
            if (rollCallHeaderSys.HasValue)
                header = Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(rollCallHeaderSys, null, null, null, null, null, true))?.FirstOrDefault();
            if (header is null)
            {
                rollCallHeaderSys = Guid.NewGuid();
                queries.Add(Local.InsertUpdateRollCallHeadersQuery(DASettings.OrganizationSys, new Random().Next(100_000, 999_999), true, DASettings.ShowGuests,
                    Global.FormatUserNameSortOrderColumns(rcView?.SortOrderMode ?? custom.SortOrder), false, true, DateTime.Now, DASettings.UserSys, DateTime.Now, DASettings.UserSys, true,
                    rollCallHeaderSys, null, null, true, null, false, Environment.MachineName, defaultRollCallProfile, rcView?.FilterGroupSys));
                for (int i = 0; i < users.Count; i++)
                    queries.Add(Local.InsertUpdateRollCallDetailsQuery(rollCallHeaderSys.Value, users[i].ContactSys, true, i + 1, DateTime.Now, DateTime.Now, Guid.NewGuid(), null, null, true, true, false));
            }
            else
            {
                header.SyncRequired = true;
                header.DateUpdated = DateTime.Now;
                header.SortOrderMode = rcView?.SortOrderMode ?? custom.SortOrder;
                header.DeviceName = Environment.MachineName;
                header.RollCallViewSys = defaultRollCallProfile;
                header.ChangeToGroupSys = rcView?.FilterGroupSys;
                header.FilterSettingsChanged = true;
                queries.Add(Local.InsertUpdateRollCallHeadersQuery(header));
                var details = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(rollCallHeaderSys: rollCallHeaderSys, sortClause: "DisplayOrder"));
                foreach (var d in details)
                {
                    d.DateUpdated = DateTime.Now;
                    d.CurrentValue = false;
                    d.SyncRequired = true;
                }
                for (int i = 0; i < users.Count; i++)
                {
                    var detail = details.FirstOrDefault(x => x.ContactSys == users[i].ContactSys);
                    if (detail != null)
                    {
                        detail.CurrentValue = true;
                        detail.DisplayOrder = i + 1;
                    }
                    else
                        queries.Add(Local.InsertUpdateRollCallDetailsQuery(rollCallHeaderSys.Value, users[i].ContactSys, true, i + 1, DateTime.Now, DateTime.Now, Guid.NewGuid(), null, null, true, true, false));
                }
                foreach (var d in details)
                    queries.Add(Local.InsertUpdateRollCallDetailsQuery(d));
            }

            queries.Add(Local.DeleteRollCallFiltersQuery(null, rollCallHeaderSys));
            var filters = new List<(RollCallFilterTypes, int)>();
            if (defaultRollCallProfile.HasValue)
            {
                if (rcView.FilterGroupSys.HasValue)
                    filters.Add((RollCallFilterTypes.Group, rcView.FilterGroupSys.Value));
                foreach (UserTypeBitLegendModes userType in Enum.GetValues(typeof(UserTypeBitLegendModes)))
                {
                    if (userType != UserTypeBitLegendModes.UNKNOWN && userType != UserTypeBitLegendModes.All && (userType & rcView.UserTypeBitLegendMode) == userType)
                        filters.Add((RollCallFilterTypes.UserType, (int)(UserTypes)Enum.Parse(typeof(UserTypes), userType.ToString())));
                }
                filters.AddRange(rcViewFilters.Select(f => (f.RollCallFilterType, f.EntitySys)));
            }
            else
            {
                filters.AddRange(custom.StatusTypes.Select(i => (RollCallFilterTypes.StatusType, i.Sys)));
                filters.AddRange(custom.Statuses.Select(i => (RollCallFilterTypes.Status, i.Sys)));
                filters.AddRange(custom.Groups.Select(i => (RollCallFilterTypes.Group, i.Sys)));
                filters.AddRange(custom.StatusLocations.Select(i => (RollCallFilterTypes.StatusLocation, i.Sys)));
                filters.AddRange(custom.OrganizationLocations.Select(i => (RollCallFilterTypes.UserLocation, i.Sys)));
                filters.AddRange(custom.UserTypes.Select(i => (RollCallFilterTypes.UserType, i.Sys)));
            }
            foreach (var (type, sys) in filters)
                queries.Add(Local.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)type, sys, Guid.NewGuid()));
            Local.ExecuteNonQuery(queries, true);
            DASettings.LastUsedRollCallProfile = defaultRollCallProfile;

            return Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(rollCallHeaderSys, null, null, null, null, null, true))?.FirstOrDefault();
        }

        /// <summary>RollCallUC.bwLoading_DoWork: profile count, newest active header and its "marked/total".</summary>
        private static (int profiles, BDRollCallHeaders header, string marked) Home()
        {
            int profiles = Local.LoadSQL<BDRollCallViews>(Local.GetRollCallViewsQuery(active: true)).Count;
            BDRollCallHeaders header = Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(top: 1, orderBy: "DateCreated DESC")).FirstOrDefault();
            if (header == null)
                return (profiles, null, null);
            var details = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(rollCallHeaderSys: header.RollCallHeaderSys, currentValue: true, sortClause: "DisplayOrder"));
            return (profiles, header, details.Count(x => x.RollCallValue.HasValue) + "/" + details.Count);
        }

        /// <summary>OpenRollCallUC.bwLoading_DoWork: the people still in the roll call, each with its status, sorted by the header's name order.</summary>
        private static List<BDRollCallDetails> Summary(Guid rollCallHeaderSys)
        {
            BDRollCallHeaders header = Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(rollCallHeaderSys, currentValue: true)).Single();
            List<BDRollCallDetails> details = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(null, rollCallHeaderSys, null, true));
            foreach (var u in Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, rollCallHeaderSys, null, null, null)))
            {
                var d = details.FirstOrDefault(x => x.ContactSys == u.ContactSys);
                if (d != null)
                    d.UserStatus = u;
            }
            return header.SortOrderMode == UserNameSortOrderModes.FirstNameLastName
                ? details.OrderBy(x => x.UserStatus?.FirstName ?? "").ThenBy(x => x.UserStatus?.LastName ?? "").ToList()
                : details.OrderBy(x => x.UserStatus?.LastName ?? "").ThenBy(x => x.UserStatus?.FirstName ?? "").ToList();
        }

        [Fact]
        public void CustomFilters_MakeTheRollCallShownOnHome_AndReopenAsTheSameChoices()
        {
            var home = Home();
            Assert.Equal((0, (BDRollCallHeaders)null), (home.profiles, home.header));   // NEW, and no profile: the custom page

            // NewRollCallUC: group Alpha, status location Lobby, staff and patients, sort toggled to first name first.
            var custom = new CustomRollCallProfileValues();
            custom.Groups.Add(new BDItem<int> { Sys = 1, Name = "Alpha" });
            custom.StatusLocations.Add(new BDItem<int> { Sys = 10, Name = "Lobby" });
            custom.UserTypes.Add(new BDItem<int> { Sys = 1, Name = "Employees" });
            custom.UserTypes.Add(new BDItem<int> { Sys = 3, Name = "Patients" });
            custom.SortOrder = UserNameSortOrderModes.FirstNameLastName;
            BDRollCallHeaders header = CreateOrReconfigure(null, null, custom);

            Assert.Equal((UserNameSortOrderModes.FirstNameLastName, (Guid?)null, (int?)null, (Guid?)null),
                (header.SortOrderMode, header.RollCallViewSys, header.ChangeToGroupSys, DASettings.LastUsedRollCallProfile));
            Assert.Equal(new[] { 1, 5 }, Summary(header.RollCallHeaderSys).Select(d => d.ContactSys));
            home = Home();
            Assert.Equal((header.RollCallHeaderSys, "0/2"), (home.header.RollCallHeaderSys, home.marked));

            // NewRollCallUC.Init on reconfigure: the stored filters read back through the lookups; patients drop out without health care.
            var filters = Local.LoadSQL<BDRollCallFilters>(Local.GetRollCallFiltersQuery(null, header.RollCallHeaderSys));
            Assert.Equal(new[] { (RollCallFilterTypes.Group, 1), (RollCallFilterTypes.UserType, 1), (RollCallFilterTypes.UserType, 3), (RollCallFilterTypes.StatusLocation, 10) },
                filters.Select(f => (f.RollCallFilterType, f.EntitySys)));
            var userTypes = Local.LoadSQL<BDUserTypes>(Local.GetUserTypesQuery(null, DASettings.HealthCare, null));
            Assert.Equal(new[] { "Employees" }, filters.Where(f => f.RollCallFilterType == RollCallFilterTypes.UserType)
                .Select(f => userTypes.FirstOrDefault(u => u.UserTypeSys == f.EntitySys)?.UserTypeName).Where(n => n != null));
            Assert.Equal("Alpha", Local.LoadSQL<BDGroup>(Local.GetGroupsQuery()).First(g => g.GroupSys == 1).Name);
            Assert.Equal("Lobby", Local.LoadSQL<BDLocation>(Local.GetLocationsQuery()).First(l => l.LocationSys == 10).LocationName);
        }

        [Fact]
        public void Reconfigure_KeepsTheRollCallAndMarks_AndDropsThoseNoLongerMatching()
        {
            Guid profile = Guid.NewGuid();
            Db.SaveProfile(profile, "Everyone", null, UserTypeBitLegendModes.All, UserNameSortOrderModes.LastNameFirstName);
            BDRollCallHeaders header = CreateOrReconfigure(null, profile, null);
            Assert.Equal(new[] { 3, 4, 2, 1, 5 }, Summary(header.RollCallHeaderSys).Select(d => d.ContactSys));
            Assert.Equal(3, Local.LoadSQL<BDRollCallFilters>(Local.GetRollCallFiltersQuery(null, header.RollCallHeaderSys)).Count(f => f.RollCallFilterType == RollCallFilterTypes.UserType));

            // RollCallProfileUC: Ann present.
            BDRollCallDetails ann = Summary(header.RollCallHeaderSys).Single(d => d.ContactSys == 1);
            ann.RollCallValue = true;
            ann.Timestamp = ann.DateUpdated = DateTime.Now;
            ann.SyncRequired = true;
            Local.ExecuteNonQuery(Local.InsertUpdateRollCallDetailsQuery(ann), false);

            // Functions.SaveDefaultRollCallProfile: staff in status type In; the active roll call was built from it, so it is reconfigured.
            Db.SaveProfile(profile, "Everyone", null, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.LastNameFirstName, (RollCallFilterTypes.StatusType, 100));
            Assert.Equal(profile, DASettings.LastUsedRollCallProfile);
            var active = Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(null, null, null, null, null, new bool?(false), checkDateStarted: true, top: 1, orderBy: "DateCreated DESC"));
            BDRollCallHeaders again = CreateOrReconfigure(active.Single().RollCallHeaderSys, profile, null);

            Assert.Equal((header.RollCallHeaderSys, header.RollCallNumber, true, true), (again.RollCallHeaderSys, again.RollCallNumber, again.FilterSettingsChanged, again.SyncRequired));
            var all = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(rollCallHeaderSys: header.RollCallHeaderSys));
            Assert.Equal(5, all.Count);
            Assert.All(all, d => Assert.True(d.SyncRequired));
            Assert.Equal(new[] { 1, 5 }, all.Where(d => d.CurrentValue).OrderBy(d => d.DisplayOrder).Select(d => d.ContactSys));
            Assert.Equal(new[] { 1, 2 }, all.Where(d => d.CurrentValue).OrderBy(d => d.DisplayOrder).Select(d => d.DisplayOrder));
            Assert.Equal(new[] { (RollCallFilterTypes.UserType, 1), (RollCallFilterTypes.StatusType, 100) },
                Local.LoadSQL<BDRollCallFilters>(Local.GetRollCallFiltersQuery(null, header.RollCallHeaderSys)).Select(f => (f.RollCallFilterType, f.EntitySys)));

            // The summary (OpenRollCallUC) and the people list (RollCallListUC) count only those still in it; Ann keeps her mark.
            List<BDRollCallDetails> summary = Summary(header.RollCallHeaderSys);
            Assert.Equal((2, 1, 1), (summary.Count, summary.Count(x => x.UserStatus.RollCallValue == true), summary.Count(x => x.UserStatus.RollCallValue == null)));
            Assert.Equal(new[] { 1, 5 }, Db.LoadRollCallList(header.RollCallHeaderSys).Select(d => d.ContactSys).OrderBy(c => c));
        }

        [Fact]
        public void StartingWithAChosenUser_MakesThemCreator_AndResumesAtTheFirstUnmarked()
        {
            Guid profile = Guid.NewGuid();
            Db.SaveProfile(profile, "Staff", 1, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.LastNameFirstName);
            BDRollCallHeaders header = CreateOrReconfigure(null, profile, null);
            Assert.Equal(77, header.CreatedByUserSys);

            // UserListUC: active users, first name first; Bob (UserSys 502) picked to run it.
            List<BDRollCallDetails> details = Summary(header.RollCallHeaderSys);
            BDUsersStatuses bob = Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(userActive: new List<int> { 1 },
                sortOrderMode: Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.FirstNameLastName))).Single(u => u.UserSys == 502);
            header.StartDate = header.DateUpdated = DateTime.Now;
            header.SyncRequired = true;
            header.CreatedByUserSys = header.UpdatedByUserSys = bob.UserSys;
            Local.ExecuteNonQuery(Local.InsertUpdateRollCallHeadersQuery(header));
            BDRollCallHeaders stored = Local.LoadSQL<BDRollCallHeaders>(Local.GetRollCallHeadersQuery(header.RollCallHeaderSys, currentValue: true)).Single();
            Assert.Equal((502, 502, true), (stored.CreatedByUserSys, stored.UpdatedByUserSys, stored.StartDate.HasValue));

            // OpenRollCallUC.btnRollCall_Click on resume: the first detail without a mark.
            details[0].RollCallValue = false;
            details[0].Timestamp = DateTime.Now;
            Local.ExecuteNonQuery(Local.InsertUpdateRollCallDetailsQuery(details[0]), false);
            details = Summary(header.RollCallHeaderSys);
            Assert.Equal(new[] { 2, 1, 5 }, details.Select(d => d.ContactSys));
            Assert.Equal(1, details.FindIndex(d => !d.RollCallValue.HasValue));
        }
    }
}
