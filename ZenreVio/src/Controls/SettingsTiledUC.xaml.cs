/*
 * Tiled settings menu. It stretches the tile view to the screen width and keeps it sized by
 * following display-setting changes until another control replaces this page. Each tile is a
 * MainOptionButton that names its target view. Every view except connection settings opens only
 * when the application already has a valid configuration; otherwise an error message is shown.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using DAEIOBoard;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio.Controls
{
    public partial class SettingsTiledUC : BaseControl
    {
 
        public SettingsTiledUC()
        {
            InitializeComponent();
        }

        public SettingsTiledUC(ControlEventArgs e) : this()
        {
            this.ControlEventArgs = e;
            this.SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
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
                // Only in landscape does the tile view take the full screen width; in portrait the
                // width is left as it is.
                if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
                {
                    SettingsTilesView.Width = SystemParameters.PrimaryScreenWidth;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is MainOptionButton btn)
                {
                    var view = btn.View;
                    // Connection settings must always stay reachable, because that is where a
                    // missing configuration gets set up.
                    if (view == Views.ConnectionSettings || MainWindow.HasValidConfigurations)
                    {
                        // The current arguments go along as the parent of the new view.
                        LoadForm.LoadContainAreaUC(new ControlEventArgs(view, this.ControlEventArgs));
                    }
                    else
                    {
                        AdvMessageBox.Show("Application settings are not configured yet.", "ZenreVio", AdvMessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }
    }
}
