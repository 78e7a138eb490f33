using System.Linq;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using Xunit;

namespace ZenreVio.Tests.Settings
{
    /// <summary>
    /// Hardware -> Inputs (InputConfigurationsUC) and the Actions page (InputSettingsUC) against a
    /// fresh local database, through the same queries, arguments and order as the screens.
    /// </summary>
    [Collection("DASettings")]
    public class InputDevicesTests : DataFolderTest
    {
        public InputDevicesTests()
            : base("Settings")
        {
            Local.CreateDBFiles();
            Local.ExecuteDBUpgradeScript(true);
        }

        [Fact]
        public void Devices_AddEditDelete_ChangeOnlyTheirRow()
        {
            // Actions page: the inputs to listen to are there from the first start (input N is relay{N}State).
            Assert.Equal(new[] { 1, 2, 3, 4 }, Local.LoadSQL<BDInput>(Local.GetInputsQuery()).Select(i => i.Sys));
            Assert.Empty(Local.LoadSQL<BDDevices>(Local.GetDevicesQuery(false)));

            // New + Save: insert, reload, find the new row by name and port (the last one wins).
            Local.ExecuteNonQuery(Local.GetDeviceInsertQuery("Joe's Door", "127.0.0.1", 80), false);
            Local.ExecuteNonQuery(Local.GetDeviceInsertQuery("Yard", "127.0.0.2", 80), false);
            var devices = Local.LoadSQL<BDDevices>(Local.GetDevicesQuery(false));
            BDDevices door = devices.LastOrDefault(d => d.DeviceName == "Joe's Door" && d.Port == 80);
            BDDevices yard = devices.LastOrDefault(d => d.DeviceName == "Yard" && d.Port == 80);
            Assert.True(door.DeviceSys > 0 && yard.DeviceSys > door.DeviceSys);
            Assert.Equal("127.0.0.1", door.IPAddress);

            // Edit + Save changes only the selected device.
            Local.ExecuteNonQuery(Local.GetDeviceUpdateQuery(door.DeviceSys, "Front Door", "127.0.0.3", 8080), false);
            devices = Local.LoadSQL<BDDevices>(Local.GetDevicesQuery(false));
            Assert.Equal(("Front Door", "127.0.0.3", 8080), devices.Where(d => d.DeviceSys == door.DeviceSys).Select(d => (d.DeviceName, d.IPAddress, d.Port)).Single());
            Assert.Equal(("Yard", "127.0.0.2", 80), devices.Where(d => d.DeviceSys == yard.DeviceSys).Select(d => (d.DeviceName, d.IPAddress, d.Port)).Single());

            // Delete removes only that device.
            Local.ExecuteNonQuery(Local.GetDeviceDeleteQuery(door.DeviceSys), false);
            Assert.Equal(new[] { yard.DeviceSys }, Local.LoadSQL<BDDevices>(Local.GetDevicesQuery(false)).Select(d => d.DeviceSys));
        }
    }
}
