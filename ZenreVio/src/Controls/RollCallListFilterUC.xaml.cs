/*
 * Edits the roll-call filter, which is a name plus a set of roll-call statuses kept in one of two
 * shared EBOfflineData filter sets. The set is chosen by whether the control sits under the
 * RollCallMiniView view. The constructor fills the text boxes from that set and sets the labels.
 * It then sizes the margins and button row from MainWindow and keeps them in step with
 * display-setting changes until OnShowingNewUserControl unsubscribes. The typed name is written
 * back to the filter set before each navigation, so the status picker, the on-screen keyboard,
 * Apply and Enter all work from the current text.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ZenreVio.ControlsEventArgs;
using GlobalLibrary;
using HelperLibrary;
using Microsoft.Win32;
using System.Linq;
using System.Diagnostics;

namespace ZenreVio.Controls
{
    /// <summary>
    /// RollCallListFilterUC
    /// </summary>
    public partial class RollCallListFilterUC : BaseControl
    {
        public RollCallListFilterUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the navigation context; the summary text and the taller first options row apply
        /// only when the args are summary args.
        /// </summary>
        public RollCallListFilterUC(ControlEventArgs e) : this()
        {
            ControlEventArgs = e;

            if (e is RollCallSummaryControlEventArgs summaryEventArgs)
            {
                txtSummary.Text = summaryEventArgs.Summary;
                // Only when the parent view is RollCallList does the first options row grow by
                // half, e.g. a 40-pixel row becomes 60 pixels; the new height is always in pixel
                // units.
                if (e.ParentControlEventArgs.View == Views.RollCallList)
                {
                    double height = OptionsGrid.RowDefinitions[0].Height.Value;
                    OptionsGrid.RowDefinitions[0].Height = new GridLength(height * 1.5, GridUnitType.Pixel);
                }
            }

            // LoadFilters runs before HandleControls, so in the mini view the fixed summary text
            // replaces the one set from the args above.
            this.LoadFilters();
            this.HandleControls();

            // Called once by hand so the layout matches the current display before any change
            // event arrives; the handler ignores its arguments, so null is acceptable.
            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            ContentGrid.Margin = MainWindow.GetGridScreenMargin();
            ButtonsRow.Height = MainWindow.GetSubmitButtonsRowHeight();
            ButtonsCol.Width = MainWindow.GetSubmitButtonsColWidth();
        }

        /// <summary>
        /// Detaches from the static SystemEvents event when another control is shown; a static
        /// event otherwise keeps a reference to this control and keeps resizing it.
        /// </summary>
        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            try
            {
                SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }
        private void LoadFilters()
        {
            // Reads from the same filter set that SetName writes to, chosen by the same mini-view
            // check.
            var miniView = ControlEventArgs.HasParentView(Views.RollCallMiniView);
            txtName.Text = miniView ? EBOfflineData.StatusBoardFilterValues.Name : EBOfflineData.RollCallUsersListFilterValues.Name;
            // The stored status list is turned into label text by FormatLabelFilter, with 3 as its
            // second argument.
            txtRollCallStatus.Text = Functions.FormatLabelFilter(
                (miniView
                ? EBOfflineData.StatusBoardFilterValues.RollCallStatuses
                : EBOfflineData.RollCallUsersListFilterValues.RollCallStatuses), 3);
        }

        private void HandleControls()
        {
            var miniView = ControlEventArgs.HasParentView(Views.RollCallMiniView);
            txtSearchButton.Text = miniView ? "Search" : "Apply Filter";
            if (miniView)
            {
                txtSummary.Text = "Find Person/People";
            }
        }

        private void SaveName() => SetName(txtName.Text);
        private void SetName(string name)
        {
            var miniView = ControlEventArgs.HasParentView(Views.RollCallMiniView);
            // A null name becomes an empty string and surrounding spaces are dropped, so " abc "
            // is stored as "abc".
            name = (name ?? "").Trim();
            if (miniView)
                EBOfflineData.StatusBoardFilterValues.Name = name;
            else
                EBOfflineData.RollCallUsersListFilterValues.Name = name;
        }

        /// <summary>
        /// Marking boundary feedback as handled stops the window from being dragged along when a
        /// touch scroll reaches the end of its content.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void ScrollViewer_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            Control_ManipulationDelta(sender, e);
        }

        private void BaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.txtName.Focus();

                // Puts the caret after any existing text rather than at the start; a failure to
                // focus or select is only traced, not shown.
                if (this.txtName.Text.Length > 0)
                {
                    this.txtName.Select(this.txtName.Text.Length, 0);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ExceptionEx.ToStringRecursive(ex));
            }
        }

        private void btnRollCallStatus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var miniView = ControlEventArgs.HasParentView(Views.RollCallMiniView);
                // Saving first keeps the typed name in the filter set while the status list is
                // open, and LoadFilters reads it back when this control is built again.
                this.SaveName();

                // The status picker gets this control's args as its parent, so the same mini-view
                // check gives the same answer there.
                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, ControlEventArgs)
                {
                    FilterField = FilterFields.RollCallStatus
                });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the filter set for the current view is cleared; the other set keeps its
                // values.
                if (ControlEventArgs.HasParentView(Views.RollCallMiniView))
                {
                    EBOfflineData.StatusBoardFilterValues.Clear();
                }
                else
                {
                    EBOfflineData.RollCallUsersListFilterValues.Clear();
                }


                // After clearing, both views step back one breadcrumb.
                MainWindow.BackBreadCrumb(1);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var miniView = ControlEventArgs.HasParentView(Views.RollCallMiniView);
                SaveName();

                // In the mini view Apply opens the search view as a child of this one; in other
                // views it only saves the name and steps back one breadcrumb.
                if (miniView)
                {
                    LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.StatusBoardByRollCallMiniViewSearch, ControlEventArgs));
                }
                else
                {
                    MainWindow.BackBreadCrumb(1);
                }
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

                // A key that the base class or a child has already handled is left alone.
                if (e.Handled) return;
                switch (e.Key)
                {
                    case Key.Return:
                        // Return acts like the Apply button; other keys return before e.Handled is
                        // set, so they keep routing.
                        this.btnApplyFilter_Click(this, new RoutedEventArgs());
                        break;
                    default:
                        return;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ExceptionEx.ToStringRecursive(ex));
            }
        }


        private void txtName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.SaveName();    // Keep Old Field in Memory (if it is there)

                // Each value entered on the keyboard goes through SetName, so it is trimmed and
                // stored in the same filter set; the sender is passed on as the target text box.
                LoadForm.ShowKeyboard(ControlEventArgs, "Name",
                    delegate (string value)
                    {
                        SetName(value);
                    }, sender as System.Windows.Controls.TextBox);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }
    }
}
