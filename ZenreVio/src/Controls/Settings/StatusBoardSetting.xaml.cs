/*
 * Edits the status board text size, guest and status-color display, and the preset group and
 * location. Loaded fills the controls from stored settings while IsDataLoaded is false. The guest
 * and color toggles store their setting at once, and the keypad stores the font size when a value
 * is entered. The group and location choices are stored only by ValidateAndSave when the page
 * unloads; it clamps the font size to 1 through 72 and turns a preset off when no list item is
 * selected.
 */
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.ControlsEventArgs;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZenreVio.Controls.Settings
{
    /// <summary>
    /// Interaction logic for StatusBoardSetting.xaml
    /// </summary>
    public partial class StatusBoardSetting : BaseControl
    {
        /// <summary>
        /// False while Loaded fills the controls, so the group and location handlers skip the
        /// changes made by that filling.
        /// </summary>
        protected bool IsDataLoaded { get; set; }

        public StatusBoardSetting()
        {
            InitializeComponent();

            this.Loaded += StatusBoardSetting_Loaded;
            this.Unloaded += StatusBoardSetting_Unloaded;
        }

        public StatusBoardSetting(ControlEventArgs e) : this()
        {
            ControlEventArgs = e;

            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// The only place in this page where the group and location choices, or a font size left in
        /// the box, are stored.
        /// </summary>
        private void StatusBoardSetting_Unloaded(object sender, RoutedEventArgs e)
        {
            ValidateAndSave();
        }

        private void StatusBoardSetting_Loaded(object sender, RoutedEventArgs e)
        {
            IsDataLoaded = false;

            try
            {
                textBoxStatusBoardFontSize.Text = DASettings.StatusBoardFontSize.ToString();
                // Any ValueChanged that the guest or color assignment raises stores the value that
                // was just read back.
                btnIncludeGuests.Value = DASettings.ShowGuests;

                btnShowStatusColor.Value = DASettings.ShowStatusColor;

                // The list is loaded only when the toggle is on, matching what the group handler
                // does later.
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
                IsDataLoaded = true;
            }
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
                    InputSettings.Width = SystemParameters.PrimaryScreenWidth * 0.6;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void textBoxStatusBoardFontSize_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The keypad limits of 1 and 72 match the clamp in ValidateAndSave; the callback
                // stores the value as soon as it is entered.
                LoadForm.ShowKeypad(ControlEventArgs, "Status Board Text Size", (value) => { DASettings.StatusBoardFontSize = value; }, sender as TextBox, 1, 72);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnIncludeGuests_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Checks only IsLoaded; during Loaded this stores the value that was just read.
                if (!this.IsLoaded)
                {
                    return;
                }
                DASettings.ShowGuests = btnIncludeGuests.Value;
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

                // Turning the toggle off leaves the list loaded but disabled, and ValidateAndSave
                // then clears the stored flag.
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

        private void btnSetGroupTo_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (!this.IsLoaded || !IsDataLoaded)
                {
                    return;
                }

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

        private void LoadLocations()
        {
            // On a null result the combo keeps its earlier items; the stored id chooses the
            // selection when it matches an item.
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

        private void HandleControls()
        {
            // Each list stays enabled only while its toggle is on.
            cmbGroupList.IsEnabled = btnSetGroupTo.Value;
            cmbLocationList.IsEnabled = btnSetLocationTo.Value;
        }

        private void BtnShowStatusColor_ValueChanged(object sender, EventArgs e)
        {
            // Has no load guard, so during Loaded it stores the value that was just read.
            DASettings.ShowStatusColor = btnShowStatusColor.Value;
        }

        /// <summary>
        /// Clamps the font size box, then stores the size and both presets. For example, "abc"
        /// resets the box to the stored size, "0" becomes "1", "100" becomes "72", and "24" is
        /// kept.
        /// </summary>
        private void ValidateAndSave()
        {
            int statusBoardFontSize;
            if (!int.TryParse(textBoxStatusBoardFontSize.Text.Trim(), out statusBoardFontSize))
            {
                textBoxStatusBoardFontSize.Text = DASettings.StatusBoardFontSize.ToString();
            }
            else if (statusBoardFontSize < 1)
            {
                textBoxStatusBoardFontSize.Text = "1";
            }
            else if (statusBoardFontSize > 72)
            {
                textBoxStatusBoardFontSize.Text = "72";
            }
            // Parses again from the possibly corrected box and falls back to the stored size only
            // if that parse still fails.
            DASettings.StatusBoardFontSize = int.TryParse(textBoxStatusBoardFontSize.Text.Trim(), out statusBoardFontSize) ? statusBoardFontSize : DASettings.StatusBoardFontSize;

            // A preset stays on only when its toggle is on and an item is selected. Otherwise only
            // the flag is turned off, and the stored id is left as it was.
            if (btnSetGroupTo.Value && cmbGroupList.SelectedIndex >= 0)
            {
                DASettings.SetGroupTo = btnSetGroupTo.Value;
                // The cast needs the selected value to be a boxed int; any other type throws
                // InvalidCastException.
                DASettings.SetGroupToGroupSys = (int)cmbGroupList.SelectedValue;
            }
            else
            {
                DASettings.SetGroupTo = false;
            }

            if (btnSetLocationTo.Value && cmbLocationList.SelectedIndex >= 0)
            {
                DASettings.SetLocationTo = btnSetLocationTo.Value;
                DASettings.SetLocationToLocationSys = (int)cmbLocationList.SelectedValue;
            }
            else
            {
                DASettings.SetLocationTo = false;
            }
        }
    }
}
