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
        public void ControlEventArgs_SideMenuChain_GivesLevelsParentViewsAndCaption()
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
            // before any screen sets one.
            Assert.Equal("SYSTEM SETTINGS", system.ItemName.ToUpper());
        }
    }
}
