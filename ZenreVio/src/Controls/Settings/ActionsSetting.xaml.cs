/*
 * Sizes the actions settings page to the primary screen and keeps it matched while the page is
 * shown. The constructor that takes event arguments applies the width once and subscribes to the
 * static display event. OnShowingNewUserControl removes that subscription when another page
 * replaces this one.
 */
using DAEIOBoard;
using ZenreVio.ControlsEventArgs;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Threading;

namespace ZenreVio.Controls.Settings
{
    /// <summary>
    /// Interaction logic for ActionsSetting.xaml
    /// </summary>
    public partial class ActionsSetting : BaseControl
    {
        public ActionsSetting()
        {
            InitializeComponent();
        }

        public ActionsSetting(ControlEventArgs e) : this()
        {
            ControlEventArgs = e;

            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);
            // SystemEvents is static, so the handler would keep this page alive once replaced.
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                // Only a landscape screen resizes the panel; on a portrait screen the width stays
                // at its last value. For example, a 1920-wide screen gives 1152.
                if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
                {
                    InputSettings.Width = SystemParameters.PrimaryScreenWidth * 0.6;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }
    }
}
