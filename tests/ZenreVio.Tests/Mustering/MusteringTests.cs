using System;
using System.Linq;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using GlobalLibrary;
using Xunit;
using Db = ZenreVio.Tests.DataLayer.LocalDatabaseTests;

namespace ZenreVio.Tests.Mustering
{
    /// <summary>
    /// The check-ins that reach the muster board (badge, wedge, kiosk, face, barcode), through
    /// Functions.OpenRollCallProfile.
    /// </summary>
    [Collection("DASettings")]
    public class MusteringTests : DataFolderTest
    {
        public MusteringTests()
            : base("Mustering")
        {
            Db.StartWithData();
        }

        [Fact]
        public void CheckIns_DefaultProfile_StartRollCallAndMarkPeople()
        {
            Guid profile = Guid.NewGuid();
            Db.SaveProfile(profile, "Staff", null, UserTypeBitLegendModes.Staff, UserNameSortOrderModes.FirstNameLastName);
            MainWindow window = MainWindow.GetInstance;

            // Nobody known, or no active roll call and no default profile: nothing happens.
            Assert.Null(Functions.OpenRollCallProfile(null, "ZZ9", true, true));
            Assert.Equal("Card Scanner - User ID ZZ9 is not found", window.Messages.Last());
            Assert.Null(Functions.OpenRollCallProfile(contactSys: 1));
            DASettings.DefaultRollCallProfile = profile;

            // MusterPip.MusterPeopleByFace: Ann's face adds her to a new roll call of the default
            // profile and starts it, unmarked.
            BDRollCallHeaders header = Functions.OpenRollCallProfile(contactSys: 1);
            Assert.NotNull(header.StartDate);
            Assert.Equal((header.RollCallHeaderSys, (bool?)null), Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(contactSys: 1, activeRollCallOnly: true))
                .Select(d => (d.RollCallHeaderSys, d.RollCallValue)).Single());

            // Face, badge / wedge / kiosk / barcode by user ID, and PIN: Ann present, Bob not present,
            // Cara (not in the profile) appended present; an unknown PIN finds nobody. Each mark refreshes the mini view.
            int refreshes = window.MiniViewRefreshes;
            Functions.OpenRollCallProfile(1, null, true, true);
            Assert.Equal(header.RollCallHeaderSys, Functions.OpenRollCallProfile(null, "B2", true, false).RollCallHeaderSys);
            Assert.NotNull(Functions.OpenRollCallProfile(userPin: "3333", changeRollCallValue: true, rollCallValue: true));
            Assert.Null(Functions.OpenRollCallProfile(userPin: "9999", changeRollCallValue: true, rollCallValue: true));
            Assert.Equal("Card Scanner - User PIN not found", window.Messages.Last());
            Assert.Equal(refreshes + 3, window.MiniViewRefreshes);
            var marks = Local.LoadSQL<BDRollCallDetails>(Local.GetRollCallDetailsQuery(null, header.RollCallHeaderSys, currentValue: true));
            Assert.Equal(new[] { (1, (bool?)true), (2, false), (5, null), (3, true) }, marks.Select(d => (d.ContactSys, d.RollCallValue)));
            Assert.True(marks.Single(d => d.ContactSys == 3).UpdateTimestampAndAttendance);

            // Two started roll calls at once refuse the check-in.
            Functions.CreateOrReconfigureRollCall(null, profile);
            Assert.Equal("Multiple active roll calls found.", Assert.Throws<Exception>(() => Functions.OpenRollCallProfile(null, "E5", true, true)).Message);
        }
    }
}
