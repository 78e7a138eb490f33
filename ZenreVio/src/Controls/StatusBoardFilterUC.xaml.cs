/*
 * Edits the status board filter held in the shared EBOfflineData.StatusBoardFilterValues, which
 * outlives this control. The constructor fills the summary text boxes from that object, sizes the
 * layout from MainWindow and subscribes to display changes, which OnShowingNewUserControl removes
 * again. Each field button first stores the typed name, then opens Views.FilterList with the field
 * to edit. Apply, Clear and the Return key also store the name and then call
 * MainWindow.BackBreadCrumb(1).
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GlobalLibrary;
using HelperLibrary;

namespace ZenreVio.Controls
{
    public partial class StatusBoardFilterUC : BaseControl
    {
        public StatusBoardFilterUC()
        {
            InitializeComponent();
            LoadFilters();

            // Called once directly so the layout fits the current display before any change event
            // fires; the handler ignores both arguments, so a null sender is fine. SystemEvents is
            // static and keeps a reference to this control until the handler is removed in
            // OnShowingNewUserControl.
            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);

            // Adjust Layout when the display is opened/closed
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged +=
                new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        /// <summary>
        /// ControlEventArgs is assigned only after this() has run LoadFilters and the layout code,
        /// so neither of those may depend on it.
        /// </summary>
        public StatusBoardFilterUC(ControlsEventArgs.ControlEventArgs e)
            : this()
        {
            ControlEventArgs = e;
        }

        #region Form events

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Margin, row height and column width are all recomputed from MainWindow on each
            // display change, so the layout always follows the current screen.
            ContentGrid.Margin = MainWindow.GetGridScreenMargin();
            ButtonsRow.Height = MainWindow.GetSubmitButtonsRowHeight();
            ButtonsCol.Width = MainWindow.GetSubmitButtonsColWidth();
        }

        public override void OnShowingNewUserControl(ControlsEventArgs.ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);

            try
            {
                // A new delegate still unsubscribes, because delegates compare equal when target
                // and method match; removing a handler that is not subscribed leaves the event
                // unchanged.
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -=
                    new EventHandler(SystemEvents_DisplaySettingsChanged);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }
        #endregion Form events

        private void LoadFilters()
        {
            try
            {
                // FormatLabelFilter is given 3 and "All"; when it returns exactly "All", a
                // field-specific text replaces it, so a status type filter reported as "All" shows
                // "All Status Types", and any other string is shown as returned. The six lines
                // below follow the same pattern.
                string statusTypeLabel = Functions.FormatLabelFilter(EBOfflineData.StatusBoardFilterValues.StatusTypes, 3, "All");
                txtStatusType.Text = statusTypeLabel != "All" ? statusTypeLabel : "All Status Types";

                string statusLabel = Functions.FormatLabelFilter(EBOfflineData.StatusBoardFilterValues.Statuses, 3, "All");
                txtStatus.Text = statusLabel != "All" ? statusLabel : "All Statuses";

                string groupLabel = Functions.FormatLabelFilter(EBOfflineData.StatusBoardFilterValues.Groups, 3, "All");
                txtGroup.Text = groupLabel != "All" ? groupLabel : "All Groups";

                string locationLabel = Functions.FormatLabelFilter(EBOfflineData.StatusBoardFilterValues.StatusLocations, 3, "All");
                txtLocation.Text = locationLabel != "All" ? locationLabel : "All Status Locations";

                string organizationLocationLabel = Functions.FormatLabelFilter(EBOfflineData.StatusBoardFilterValues.OrganizationLocations, 3, "All");
                txtOrganizationLocation.Text = organizationLocationLabel != "All" ? organizationLocationLabel : "All Organization Locations";

                string userTypeLabel = Functions.FormatLabelFilter(EBOfflineData.StatusBoardFilterValues.UserTypes, 3, "All");
                txtUserType.Text = userTypeLabel != "All" ? userTypeLabel : "All User Types";

                // Name is shown as stored; SetName trims it before storing, so leading or trailing
                // spaces typed earlier do not come back.
                txtName.Text = EBOfflineData.StatusBoardFilterValues.Name;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            /// Don't let the scroll viewer over-scroll beyond the content otherwise the maximize/min buttons become unreachable. 
            /// The easiest way to stop this was to handle the boundary feedback event which is fired when touching something out of bounds. 
            /// This prevents animations in the UI but also prevents the window restor/min/max buttons to become unreachable. 
            e.Handled = true;
        }

        private void ScrollViewer_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Touch panning is passed on to the shared Control_ManipulationDelta handler.
            Control_ManipulationDelta(sender, e);
        }

        private void BaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focus is set on Loaded so the name box takes typing straight away.
                txtName.Focus();

                // Select with a length of 0 places the caret after the last character; empty text
                // is skipped, where the caret is already at position 0.
                if (txtName.Text.Length > 0)
                {
                    // Cursor at end
                    txtName.Select(txtName.Text.Length, 0);
                }
            }
            catch (Exception ex)
            {
                // Focus failures are only traced, not shown to the user, unlike the click
                // handlers.
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        #region Fields

        private void btnStatusType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Storing the name before leaving keeps what was typed, because the constructor
                // refills txtName from EBOfflineData rather than from the old text box.
                SetName();
                // The args carry the target view and this control's ControlEventArgs; the six
                // field handlers differ only in the FilterFields value set next.
                ControlsEventArgs.FilterFieldControlEventArgs args = new ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, ControlEventArgs);
                args.FilterField = FilterFields.StatusType;
                LoadForm.LoadContainAreaUC(args);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnStatus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetName();
                ControlsEventArgs.FilterFieldControlEventArgs args = new ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, ControlEventArgs);
                args.FilterField = FilterFields.Status;
                LoadForm.LoadContainAreaUC(args);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetName();
                ControlsEventArgs.FilterFieldControlEventArgs args = new ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, ControlEventArgs);
                args.FilterField = FilterFields.Group;
                LoadForm.LoadContainAreaUC(args);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetName();
                ControlsEventArgs.FilterFieldControlEventArgs args = new ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, ControlEventArgs);
                args.FilterField = FilterFields.StatusLocation;
                LoadForm.LoadContainAreaUC(args);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnOrganizationLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetName();
                ControlsEventArgs.FilterFieldControlEventArgs args = new ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, ControlEventArgs);
                args.FilterField = FilterFields.OrganizationLocation;
                LoadForm.LoadContainAreaUC(args);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnUserType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetName();
                ControlsEventArgs.FilterFieldControlEventArgs args = new ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, ControlEventArgs);
                args.FilterField = FilterFields.UserType;
                LoadForm.LoadContainAreaUC(args);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        #endregion Fields

        #region Button events

        private void btnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetName();
                // SetName runs before Clear, so whatever Clear does to Name is what remains
                // afterwards.
                EBOfflineData.StatusBoardFilterValues.Clear();
                MainWindow.BackBreadCrumb(1);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Set Username to filter
        /// </summary>
        private void SetName()
        {
            // Only leading and trailing whitespace is removed: "  abc " becomes "abc", and blank
            // input becomes an empty string.
            EBOfflineData.StatusBoardFilterValues.Name = txtName.Text.Trim();
        }

        private void btnApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetName();
                // Only the name is written here; this control reads the other six fields from
                // EBOfflineData but never changes them.
                MainWindow.BackBreadCrumb(1);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);

                // A key already handled by the base class or a child is left alone.
                if (e.Handled)
                    return;

                // Key.Return is the Enter key; keys other than Return leave the event unhandled so
                // it keeps routing.
                if (e.Key == Key.Return)
                    btnApplyFilter_Click(this, new RoutedEventArgs());
                else
                    return;

                // Marking the Return key handled stops it from being processed again further along
                // the route.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        private void txtName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The current text is stored first, so the name is kept even if the keyboard is
                // dismissed without a value.
                SetName();
                LoadForm.ShowKeyboard(ControlEventArgs, "Name",
                    delegate (string value)
                    {
                        // The callback writes only to EBOfflineData, not to txtName; a null value
                        // is stored as an empty string.
                        EBOfflineData.StatusBoardFilterValues.Name = (value ?? "").Trim();
                    }, sender as TextBox, false);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        #endregion Button events      
    }
}
