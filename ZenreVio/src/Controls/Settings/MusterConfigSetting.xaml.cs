/*
 * Lets the user turn on a preset group and a preset location, each chosen from a list read from
 * the local database. On Loaded, the two toggles are set from stored settings, and a list is
 * loaded only when its toggle is on. HandleControls then enables each list to match its toggle.
 * The toggle handlers repeat the same load-and-enable step once loading has finished. The page
 * width follows display changes until another page replaces this one.
 */
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.ControlsEventArgs;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZenreVio.Controls.Settings
{
    /// <summary>
    /// Interaction logic for MusterConfigSetting.xaml
    /// </summary>
    public partial class MusterConfigSetting : BaseControl
    {
        /// <summary>
        /// False while Loaded copies stored values into the toggles, so any ValueChanged that those
        /// assignments raise returns early instead of loading the lists again.
        /// </summary>
        protected bool IsDataLoaded { get; set; }

        public MusterConfigSetting()
        {
            InitializeComponent();

            this.Loaded += MusterConfigSetting_Loaded;
        }

        private void MusterConfigSetting_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset on each load, because Loaded can fire again when the page comes back into the
            // tree.
            IsDataLoaded = false;

            try
            {
                btnSetGroupTo.Value = DASettings.SetGroupTo;
                if (btnSetGroupTo.Value)
                {
                    LoadGroups();
                }

                btnSetLocationTo.Value = DASettings.SetLocationTo;
                if (btnSetLocationTo.Value)
                {
                    LoadLocations();
                }
                HandleControls();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
            finally
            {
                // Set in finally, so the toggles still respond after a failed load.
                IsDataLoaded = true;
            }
        }

        public MusterConfigSetting(ControlEventArgs e) : this()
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
                if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
                {
                    // Landscape only; the panel gets 60% of the width, so 1280 gives 768.
                    InputSettings.Width = SystemParameters.PrimaryScreenWidth * 0.6;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnSetGroupTo_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // IsLoaded skips changes made before the page is in the tree; IsDataLoaded skips
                // the changes made while Loaded fills in the values.
                if (!this.IsLoaded || !IsDataLoaded)
                {
                    return;
                }

                // Turning a toggle off does not clear its list; HandleControls only disables it.
                if (btnSetGroupTo.Value)
                {
                    LoadGroups();
                }
                HandleControls();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnSetLocationTo_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!this.IsLoaded || !IsDataLoaded)
                {
                    return;
                }

                if (btnSetLocationTo.Value)
                {
                    LoadLocations();
                }
                HandleControls();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }

        }

        private void LoadLocations()
        {
            // On a null result the combo keeps its earlier items. Setting SelectedValue selects
            // the item whose value matches the stored id, and nothing is selected when no item
            // matches.
            var lLocations = DACommon.CurrentObject.DALocal.LoadSQL<BDLocation>(DACommon.CurrentObject.DALocal.GetLocationsQuery());
            if (lLocations != null)
            {
                cmbLocationList.ItemsSource = lLocations;
                cmbLocationList.SelectedValue = DASettings.SetLocationToLocationSys;
            }
        }

        private void LoadGroups()
        {
            var lGroups = DACommon.CurrentObject.DALocal.LoadSQL<BDGroup>(DACommon.CurrentObject.DALocal.GetGroupsQuery());
            if (lGroups != null)
            {
                cmbGroupList.ItemsSource = lGroups;
                cmbGroupList.SelectedValue = DASettings.SetGroupToGroupSys;
            }
        }

        /// <summary>
        /// Called after every load and toggle change, so each list can be edited only while its
        /// toggle is on.
        /// </summary>
        private void HandleControls()
        {
            cmbGroupList.IsEnabled = btnSetGroupTo.Value;
            cmbLocationList.IsEnabled = btnSetLocationTo.Value;
        }
    }
}
