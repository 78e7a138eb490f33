using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using GlobalLibrary;
using Xunit;
using Db = ZenreVio.Tests.DataLayer.LocalDatabaseTests;

namespace ZenreVio.Tests.Mustering
{
    /// <summary>
    /// The muster board and the check-ins that reach it (badge, wedge, kiosk, face, barcode), through
    /// the data-layer calls of Functions.OpenRollCallProfile, MusterPip and RollCallMiniViewUC.
    /// </summary>
    [Collection("DASettings")]
    public class MusteringTests : DataFolderTest
    {
        public MusteringTests()
            : base("Mustering")
        {
            Db.StartWithData();
        }

        /// <summary>Functions.OpenRollCallProfile without its status text, sync and refresh.</summary>
        private static BDRollCallHeaders OpenRollCallProfile(int? contactSys = null, string userID = null, bool changeRollCallValue = false, bool? rollCallValue = null, string userPin = null)
        {
            var statuses = Local.LoadSQL<BDUsersStatuses>(Local.GetUsersStatusesQuery(contactSys: contactSys, userID: userID, userPin: userPin));
            if (statuses.Count == 0)
                return null;

            var headers = Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(null, null, null, null, null, false, checkDateStarted: true, orderBy: "DateCreated DESC"));
            BDRollCallHeaders header = headers.FirstOrDefault();
            if (headers.Count > 1)
                throw new Exception("Multiple active roll calls found.");
            if (header is null)
            {
                if (DASettings.DefaultRollCallProfile is null)
                    return null;
                header = Db.CreateRollCall(null, DASettings.DefaultRollCallProfile.Value);
            }
            if (header.StartDate is null)
            {
                header.StartDate = header.DateUpdated = DateTime.Now;
                header.SyncRequired = true;
                if (header.UpdatedByUserSys <= 0)
                    header.UpdatedByUserSys = DASettings.UserSys;
                Local.ExecuteNonQuery(Local.InsertUpdateRollCallHeadersQuery(header), false);
            }

            var details = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(null, header.RollCallHeaderSys, currentValue: true));
            var processedUsers = new List<string>();
            foreach (var user in statuses)
            {
                if (processedUsers.Contains(user.UserID))
                    continue;
                processedUsers.Add(user.UserID);
                var rollCallDetail = details.FirstOrDefault(x => x.ContactSys == user.ContactSys);
                if (rollCallDetail is null)
                {
                    Local.ExecuteNonQuery(Local.InsertUpdateRollCallDetailsQuery(
                        rollCallHeaderSys: header.RollCallHeaderSys, contactSys: user.ContactSys, currentValue: true, displayOrder: details.Count + 1, DateTime.Now, DateTime.Now, Guid.NewGuid(),
                        rollCallValue: changeRollCallValue ? rollCallValue : null,
                        timestamp: changeRollCallValue ? DateTime.Now : null, syncRequired: true, updateTimestampAndAttendance: changeRollCallValue, updateUserLastArrivalDate: false), false);
                }
                else if (changeRollCallValue)
                {
                    rollCallDetail.Timestamp = rollCallDetail.DateUpdated = DateTime.Now;
                    rollCallDetail.RollCallValue = rollCallValue;
                    rollCallDetail.SyncRequired = true;
                    Local.ExecuteNonQuery(Local.InsertUpdateRollCallDetailsQuery(rollCallDetail, true), false);
                }
            }
            return header;
        }

        /// <summary>RollCallMiniViewUC.bwLoading_DoWork's query, then ShowMiniView's hide rule and CopyUserValues' counts.</summary>
        private static (string names, int unknown, int notPresent, int present) MiniView(bool hideMustered)
        {
            var rh = Local.LoadSQL<BDRollCallHeaders>(Local.GetLastActiveRollCallHeadersQuery(null, null, null, null, null, false, true, null, null, null, null, 1, "DateCreated DESC")).First();
            var rcView = Local.LoadSQL<BDRollCallViews>(Local.GetRollCallViewsQuery(DASettings.DefaultRollCallProfile, null, null, true, null, null, null, null)).First();
            var rcViewFilters = Local.LoadSQL<BDRollCallViewFilters>(Local.GetRollCallViewFiltersQuery(null, DASettings.DefaultRollCallProfile, null, null)).ToList();
            List<int> Of(RollCallFilterTypes t) => rcViewFilters.Where(x => x.RollCallFilterType == t).Select(x => x.EntitySys).ToList();
            DataTable dt = Local.LoadSQL(Local.GetUsersStatusesQuery(null, null, null, Of(RollCallFilterTypes.StatusLocation), Of(RollCallFilterTypes.Status), Of(RollCallFilterTypes.StatusType),
                null, null, null, null, null, null, null, null, Global.FormatUserNameSortOrderColumns(rh.SortOrderMode), null, (int)rcView.UserTypeBitLegendMode,
                Of(RollCallFilterTypes.UserLocation), null)).Tables[0];

            int unknown = 0, notPresent = 0, present = 0;
            if (hideMustered)
            {
                foreach (DataRow row in dt.Rows)
                {
                    if (row["RollCallStatus"].ToString() == "1")
                    {
                        present++;
                        row.Delete();
                    }
                    else if (row["RollCallStatus"].ToString() == "0")
                    {
                        notPresent++;
                        row.Delete();
                    }
                }
                dt.AcceptChanges();
            }
            foreach (DataRow row in dt.Rows)
            {
                if (row["RollCallStatus"] == DBNull.Value)
                    unknown++;
                else if (row["RollCallStatus"].ToString() == "1")
                    present++;
                else if (row["RollCallStatus"].ToString() == "0")
                    notPresent++;
            }
            return (string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r["FirstName"])), unknown, notPresent, present);
        }

        [Fact]
        public void CheckIns_StartTheDefaultRollCall_MarkPeople_AndTheMiniViewCountsThem()
        {
            Guid profile = Guid.NewGuid();
            Db.SaveProfile(profile, "Staff", null, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.FirstNameLastName);

            // Nobody known, or no active roll call and no default profile: nothing happens.
            Assert.Null(OpenRollCallProfile(null, "ZZ9", true, true));
            Assert.Null(OpenRollCallProfile(contactSys: 1));
            DASettings.DefaultRollCallProfile = profile;

            // MusterPip.MusterPeopleByFace: Ann's face adds her to a new roll call of the default
            // profile and starts it, unmarked; MusterPip then marks her present.
            BDRollCallHeaders header = OpenRollCallProfile(contactSys: 1);
            Assert.NotNull(header.StartDate);
            var details = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(contactSys: 1, factive: true)).FirstOrDefault();
            string sqlStatus = Local.GetUsersStatusesQuery(contactSys: 1);
            details.UserStatus = Local.LoadSQL<BDUsersStatuses>(sqlStatus).FirstOrDefault();
            Assert.Equal(("", header.RollCallHeaderSys, "Ann Smith"), (details.RollCallStatusText, details.RollCallHeaderSys, details.UserStatus.FormatFullName()));
            details.RollCallValue = true;
            details.Timestamp = details.DateUpdated = DateTime.Now;
            details.SyncRequired = true;
            Local.ExecuteNonQuery(Local.InsertUpdateRollCallDetailsQuery(details));

            // Badge / wedge / kiosk / barcode by user ID, and by PIN: Bob not present, Cara (not in
            // the profile) appended present; an unknown PIN finds nobody.
            Assert.Equal(header.RollCallHeaderSys, OpenRollCallProfile(null, "B2", true, false).RollCallHeaderSys);
            Assert.NotNull(OpenRollCallProfile(userPin: "3333", changeRollCallValue: true, rollCallValue: true));
            Assert.Null(OpenRollCallProfile(userPin: "9999", changeRollCallValue: true, rollCallValue: true));
            var marks = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(null, header.RollCallHeaderSys, currentValue: true));
            Assert.Equal(new[] { (1, (bool?)true), (2, false), (5, null), (3, true) }, marks.Select(d => (d.ContactSys, d.RollCallValue)));
            Assert.True(marks.Single(d => d.ContactSys == 3).UpdateTimestampAndAttendance);

            // The board shows the profile's people with their marks; hiding the mustered leaves Eve.
            Assert.Equal(("Ann,Bob,Eve", 1, 1, 1), MiniView(false));
            Assert.Equal(("Eve", 1, 1, 1), MiniView(true));

            // Two started roll calls at once refuse the check-in.
            Db.CreateRollCall(null, profile);
            Assert.Equal("Multiple active roll calls found.", Assert.Throws<Exception>(() => OpenRollCallProfile(null, "E5", true, true)).Message);
        }
    }
}
