using Xunit;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio.Tests.App
{
    /// <summary>
    /// The breadcrumb and the "which screen am I under" checks rest on ControlEventArgs chains,
    /// built here as the screens build them.
    /// </summary>
    public class NavigationTests
    {
        [Fact]
        public void SideMenuChainGivesBreadcrumbLevelsAndParentViews()
        {
            // SideMainMenuUC: MainOptions gets no parent, every other view sits under Settings
            // under MainOptions.
            var main = new ControlEventArgs(Views.MainOptions, null);
            var system = new ControlEventArgs(Views.SystemSettings, new ControlEventArgs(Views.Settings, new ControlEventArgs(Views.MainOptions, null)));

            Assert.Equal(0, main.ItemIndex);
            Assert.Equal(2, system.ItemIndex);
            Assert.Equal(1, system.ParentControlEventArgs.ItemIndex);
            Assert.True(system.HasParentView(Views.Settings));
            Assert.True(system.HasParentView(Views.MainOptions));
            Assert.False(system.HasParentView(Views.SystemSettings));
            Assert.True(system.HasParentViewOrMe(Views.SystemSettings));
            Assert.False(main.HasParentView(Views.MainOptions));

            // MainWindow.AddBreadCrumbItems upper-cases ItemName, so it must have a caption
            // before any screen sets one; a set name wins.
            Assert.Equal("SYSTEM SETTINGS", system.ItemName.ToUpper());
            system.ItemName = "SYSTEM";
            Assert.Equal("SYSTEM", system.ItemName);
        }

        [Fact]
        public void ProfileDetailsPromptsOnlyWhenLeavingItsChain()
        {
            // RollCallConfigDetailsUC / FilterListUC: the save prompt shows only when the new
            // screen is outside the details page's chain.
            var details = new ControlEventArgs(Views.RollCallConfigDetails, new ControlEventArgs(Views.RollCallProfiles, new ControlEventArgs(Views.MainOptions)));
            var filterList = new ControlEventArgs(Views.FilterList, details);
            var keypad = new ControlEventArgs(Views.Keypad, details);
            var home = new ControlEventArgs(Views.MainOptions);

            Assert.True(details.HasParentViewOrMe(Views.RollCallConfigDetails));
            Assert.True(filterList.HasParentViewOrMe(Views.RollCallConfigDetails));
            Assert.True(keypad.HasParentViewOrMe(Views.RollCallConfigDetails));
            Assert.False(home.HasParentViewOrMe(Views.RollCallConfigDetails));
            Assert.Equal(3, filterList.ItemIndex);
        }

        [Fact]
        public void HardwareSectionRequestTravelsOnTheParent()
        {
            // InputSettingsUC sets the section on its own args and opens HardwareSettings under
            // them; HardwareSettingsUC reads it from its parent and resets it.
            var inputSettings = new ControlEventArgs(Views.InputSettings, new ControlEventArgs(Views.Settings));
            inputSettings.CurrentHardwareSeetingView = HardwareSeetingExpandedView.InputConfiguration;
            var hardware = new ControlEventArgs(Views.HardwareSettings, inputSettings);

            Assert.Equal(HardwareSeetingExpandedView.InputConfiguration, hardware.ParentControlEventArgs?.CurrentHardwareSeetingView);
            Assert.Equal(HardwareSeetingExpandedView.None, hardware.CurrentHardwareSeetingView);
            Assert.True(hardware.BreadCrumbSettings.BreadCrumbVisible);
            Assert.Null(hardware.NavigatedFrom);
        }
    }
}
