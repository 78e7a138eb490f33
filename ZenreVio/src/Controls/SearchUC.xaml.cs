/*
 * Edits the status board search filters held in the shared EBOfflineData.StatusBoardFilterValues
 * and then opens a status board results view. Filter labels are built from those shared values
 * each time the control is constructed. Each filter button saves the typed name first and opens a
 * FilterList view for one field, so choices made there show up when a SearchUC is built again.
 * Search saves the name, clears StatusBoardByGroup and Ext, and picks the results view by whether
 * the parent was the roll-call mini view. The display-settings subscription made in the args
 * constructor is removed in OnShowingNewUserControl.
 */
using System;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for SearchUC.xaml
    /// </summary>
    public partial class SearchUC : BaseControl
    {
        /// <summary>
        /// View of the control that opened this one, or Views.None when the args or their parent
        /// are null; only the search handler reads it.
        /// </summary>
        Views parentView;

        public SearchUC()
        {
            InitializeComponent();

            // Because the parameterless constructor does this, every instance shows the filter
            // values current at construction.
            LoadFilters();
        }

        public SearchUC(ZenreVio.ControlsEventArgs.ControlEventArgs e)
            : this()
        {
            this.ControlEventArgs = e;
            this.parentView = e?.ParentControlEventArgs?.View ?? Views.None;

            // Calling the handler directly sizes the layout for the current screen before any
            // display change occurs.
            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            // SystemEvents is static, so it keeps a reference to this control until the handler is
            // removed in OnShowingNewUserControl.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.ContentGrid.Margin = MainWindow.GetGridScreenMargin();
            this.ButtonsRow.Height = MainWindow.GetSubmitButtonsRowHeight();
            this.ButtonsCol.Width = MainWindow.GetSubmitButtonsColWidth();
        }

        public override void OnShowingNewUserControl(ZenreVio.ControlsEventArgs.ControlEventArgs newUserControlEventArgs)
        {
            try
            {
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void LoadFilters()
        {
            string value;

            var statusTypes = EBOfflineData.StatusBoardFilterValues.StatusTypes;
            // FormatLabelFilter is given 3 and "All". When it returns "All", the label is replaced
            // by field-specific wording such as "All Status Types"; any other result is shown as
            // returned. The same pattern repeats for each field below.
            value = Functions.FormatLabelFilter(statusTypes, 3, "All");
            this.txtStatusType.Text = value != "All" ? value : "All Status Types";

            var statuses = EBOfflineData.StatusBoardFilterValues.Statuses;
            value = Functions.FormatLabelFilter(statuses, 3, "All");
            this.txtStatus.Text = value != "All" ? value : "All Statuses";

            var groups = EBOfflineData.StatusBoardFilterValues.Groups;
            value = Functions.FormatLabelFilter(groups, 3, "All");
            this.txtGroup.Text = value != "All" ? value : "All Groups";

            var statusLocations = EBOfflineData.StatusBoardFilterValues.StatusLocations;
            value = Functions.FormatLabelFilter(statusLocations, 3, "All");
            this.txtLocation.Text = value != "All" ? value : "All Status Locations";

            var organizationLocations = EBOfflineData.StatusBoardFilterValues.OrganizationLocations;
            value = Functions.FormatLabelFilter(organizationLocations, 3, "All");
            this.txtOrganizationLocation.Text = value != "All" ? value : "All Organization Locations";

            var userTypes = EBOfflineData.StatusBoardFilterValues.UserTypes;
            value = Functions.FormatLabelFilter(userTypes, 3, "All");
            this.txtUserType.Text = value != "All" ? value : "All User Types";

            // The name is shown as stored, without going through FormatLabelFilter.
            this.txtName.Text = EBOfflineData.StatusBoardFilterValues.Name;
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking boundary feedback handled stops the window from being shifted when a touch
            // scroll reaches the end of the content.
            e.Handled = true;
        }

        private void ScrollViewer_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            Control_ManipulationDelta(sender, e);
        }

        private void BaseControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.txtName.Focus();

                if (this.txtName.Text.Length > 0)
                {
                    // Places the caret after the existing text with an empty selection, so typing
                    // appends instead of replacing it.
                    this.txtName.Select(this.txtName.Text.Length, 0);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
        }

        private void SetName()
        {
            // Each filter button calls this before navigating away, so a name typed here survives
            // the trip to FilterList and is read back by LoadFilters when the search view is built
            // again.
            EBOfflineData.StatusBoardFilterValues.Name = this.txtName.Text.Trim();
        }

        // FILTERS
        private void btnStatusType_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                SetName();

                LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = GlobalLibrary.FilterFields.StatusType });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnStatus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                SetName();

                LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = GlobalLibrary.FilterFields.Status });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                SetName();

                LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = GlobalLibrary.FilterFields.Group });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnLocation_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                SetName();

                LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = GlobalLibrary.FilterFields.StatusLocation });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnOrganizationLocation_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                SetName();

                LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = GlobalLibrary.FilterFields.OrganizationLocation });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnUserType_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                SetName();

                LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = GlobalLibrary.FilterFields.UserType });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                SetName();

                // The label is changed before work is queued at Background priority, which is
                // below render priority, so "Loading.." can be drawn before the view switch runs.
                this.btnSearch.Content = "Loading..";
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // The queued work runs after this handler has returned, so it catches its own
                    // errors and puts the label back.
                    try
                    {
                        // These shared values are reset before the results view is opened.
                        EBOfflineData.StatusBoardByGroup = null;
                        // Read again because the textbox may have changed between the click and
                        // the queued work running.
                        SetName();
                        EBOfflineData.StatusBoardFilterValues.Ext = "";

                        // A search opened from the roll-call mini view shows its results in the
                        // mini-view variant of the status board.
                        if (parentView == Views.RollCallMiniView)
                        {
                            LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.ControlEventArgs(Views.StatusBoardByRollCallMiniViewSearch, this.ControlEventArgs));
                        }
                        else
                        {
                            LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.ControlEventArgs(Views.StatusBoardBySearch, this.ControlEventArgs));
                        }
                    }
                    catch (Exception ex)
                    {
                        // The label is restored only on failure.
                        this.btnSearch.Content = "Search";
                        AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
                    }
                }));
            }
            catch (Exception ex)
            {
                // This catch covers only errors raised before the work is queued; later errors are
                // handled inside the queued action.
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Cancel does not call SetName, so text typed into txtName since the last save is
                // not stored. Filter values already saved stay in the shared state.
                LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.ControlEventArgs(Views.MainOptions, null));
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);

                if (e.Handled) return;

                // Enter runs the search; other keys return without setting Handled.
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    this.btnSearch_Click(this, new System.Windows.RoutedEventArgs());
                }
                else { return; }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
        }

        private void txtName_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The current text is saved before the on-screen keyboard opens. Its callback
                // stores the trimmed result and treats null as empty.
                SetName();

                LoadForm.ShowKeyboard(this.ControlEventArgs, "Name", delegate (string value)
                {
                    EBOfflineData.StatusBoardFilterValues.Name = (value ?? "").Trim();
                }, sender as System.Windows.Controls.TextBox);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

    }
}
