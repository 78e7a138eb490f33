/*
 * Edits the roll call profile held in the shared EBOfflineData.DefaultRollCallProfileValues
 * object. LoadData copies the profile into the text boxes, and SetValues writes the name, font
 * size, column count and sort order back. Each button that opens a sub-screen first validates
 * through AreConfigurationsValid and writes back, so the shared profile carries the current edits
 * to that screen. The sub-screen's ControlEventArgs takes this page's args as its parent. Save
 * persists the profile and navigates back, and BeforeShowingNewUserControl offers to save when the
 * user leaves the RollCallConfigDetails view with unsaved changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZenreVio.ControlsEventArgs;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using GlobalLibrary;
using HelperLibrary;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for RollCallConfigDetailsUC.xaml
    /// </summary>
    public partial class RollCallConfigDetailsUC : BaseControl
    {
        /// <summary>
        /// Set only when the constructor receives a FilterItemControlEventArgs whose FilterItem is
        /// not null, taking that item's Sys; otherwise it stays null.
        /// </summary>
        private Guid? rollcallViewSys = null;
        /// <summary>
        /// True means FirstNameLastName. LoadData sets it from the profile, btnSortOrder_Click
        /// flips it, and SetValues turns it back into a sort mode.
        /// </summary>
        private bool firstNameFirst;
        /// <summary>
        /// Builds only the XAML tree; this constructor does no layout sizing, no display-settings
        /// subscription and sets no ControlEventArgs.
        /// </summary>
        public RollCallConfigDetailsUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Calls the display handler once directly so the layout fits the current screen before any
        /// change event, then subscribes; OnShowingNewUserControl removes the subscription.
        /// </summary>
        public RollCallConfigDetailsUC(ControlEventArgs e):this()
        {
            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            this.ControlEventArgs = e;
            if (e is FilterItemControlEventArgs && ((FilterItemControlEventArgs)e).FilterItem != null)
                rollcallViewSys = ((FilterItemControlEventArgs)e).FilterItem.Sys;
        }

        /// <summary>
        /// Runs when another control replaces this one; the base handling runs first.
        /// </summary>
        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);
            // SystemEvents is static, so the handler would keep this page alive once replaced.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Ignores both arguments, which is why the constructor can call it with null. It copies
        /// margin, buttons row height and buttons column width from the MainWindow helpers.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            ContentGrid.Margin = MainWindow.GetGridScreenMargin();
            ButtonsRow.Height = MainWindow.GetSubmitButtonsRowHeight();
            ButtonsCol.Width = MainWindow.GetSubmitButtonsColWidth();        
        }

        /// <summary>
        /// Runs before navigation away from this page; setting e.Cancel to true keeps the user
        /// here.
        /// </summary>
        public override void BeforeShowingNewUserControl(BeforeShowingNewControlEventArgs e)
        {
            try
            {
                // Off the UI thread the whole method is re-run synchronously on the dispatcher and
                // this call returns, because the text boxes may only be read on the UI thread.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(() =>
                    {
                        BeforeShowingNewUserControl(e);
                        return;
                    });

                    return;
                }

                base.BeforeShowingNewUserControl(e);

                // Write the text boxes back into the shared profile before checking HasChange, so
                // edits still in the fields count as unsaved changes. A non-numeric font size or
                // column count throws here and ends in the error box below, which cancels leaving.
                SetValues();

                // Prompts only when leaving the RollCallConfigDetails view family: the current
                // args contain that view and the new args do not. Sub-screens opened from here are
                // built with this page's args as parent, so moving to them does not prompt.
                if (!e.Cancel && 
                    ControlEventArgs.HasParentViewOrMe(Views.RollCallConfigDetails) && 
                    !e.NewControlEventArgs.HasParentViewOrMe(Views.RollCallConfigDetails) && 
                    EBOfflineData.DefaultRollCallProfileValues.HasChange)
                {
                    var messageWindow = new MessageWindow("Do you want to save roll call profile changes before you exit?");
                    bool? result = messageWindow.ShowDialog();

                    // Only an explicit Yes saves; No or a closed dialog (false or null) lets
                    // navigation continue with the edits left in the shared profile. Save(false)
                    // does not navigate because a navigation is already under way, and a failed
                    // save cancels it.
                    if (result == true)
                    {
                        if (!Save(false))
                            e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a bad number from SetValues, cancels leaving and shows
                // the error.
                e.Cancel = true;
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// Fills the fields, then puts the caret at the end of the name. Errors here are only
        /// traced and are not shown to the user.
        /// </summary>
        private void RollCallConfigDetailsUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadData();

                txtName.Focus();

                if (txtName.Text.Length > 0)
                {
                    // A zero-length selection at the text length places the caret after the last
                    // character without selecting anything.
                    txtName.Select(txtName.Text.Length, 0);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ExceptionEx.ToStringRecursive(ex));
            }



        }

        /// <summary>
        /// Reads every field from the shared profile rather than keeping a copy, so the page shows
        /// whatever sub-screens stored there. Each filter list is formatted with the same
        /// arguments, 3 and "All".
        /// </summary>
        public void LoadData()
        {
            try
            {
                txtName.Text = EBOfflineData.DefaultRollCallProfileValues.ViewName;
                txtFontSize.Text = EBOfflineData.DefaultRollCallProfileValues.ViewFontSize.ToString();
                txtNoOfColumns.Text = EBOfflineData.DefaultRollCallProfileValues.NumOfColumns.ToString();
                txtGroup.Text = GetGroupName(EBOfflineData.DefaultRollCallProfileValues.GroupSys);
                txtStatusType.Text = Functions.FormatLabelFilter(EBOfflineData.DefaultRollCallProfileValues.StatusTypes, 3, "All");
                txtStatus.Text = Functions.FormatLabelFilter(EBOfflineData.DefaultRollCallProfileValues.Statuses, 3, "All");
                txtLocation.Text = Functions.FormatLabelFilter(EBOfflineData.DefaultRollCallProfileValues.StatusLocations, 3, "All");
                txtOrganizationLocation.Text = Functions.FormatLabelFilter(EBOfflineData.DefaultRollCallProfileValues.OrganizationLocations, 3, "All");
                txtUserTypes.Text = Functions.FormatLabelFilter(EBOfflineData.DefaultRollCallProfileValues.UserTypes, 3, "All");

                // Any sort mode other than FirstNameLastName shows as, and is saved as, last
                // name first.
                firstNameFirst = EBOfflineData.DefaultRollCallProfileValues.SortOrder == UserNameSortOrderModes.FirstNameLastName;
                txtSortOrder.Text = firstNameFirst ? "First Name, Last Name" : "Last Name, First Name";
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// Returns "None" for null, zero or negative values without querying, and also when the
        /// local query finds no group. For example, 0 gives "None", and 7 gives the first matching
        /// group's Name.
        /// </summary>
        private string GetGroupName(int? groupSys)
        {
            if (groupSys.HasValue)
            {
                if (groupSys > 0)
                {
                    var group = DACommon.CurrentObject.DALocal.LoadSQL<BDGroup>(DACommon.CurrentObject.DALocal.GetGroupsQuery(groupSys)).FirstOrDefault();

                    if (group != null)
                        return group.Name;
                }
            }
            return "None";
        }

        /// <summary>
        /// Shows the first failing rule in a message box and returns false. The font size must
        /// parse as an int of at least 5, so "4" fails and "5" passes. The column count must parse
        /// as an int of at least 1, so "0" or "abc" fails. The name is not checked and neither
        /// value has an upper limit here.
        /// </summary>
        bool AreConfigurationsValid
        {
            get
            {
                int fontSize;
                int noOfColumns;

                if (!int.TryParse(txtFontSize.Text, out fontSize))
                {
                    AdvMessageBox.Show("Please enter valid font size", "Roll Call Profile", AdvMessageBoxIcon.Error);
                    return false;
                }
                else if (fontSize < 5)
                {
                    AdvMessageBox.Show("Please enter font size greater than 4", "Roll Call Profile", AdvMessageBoxIcon.Error);
                    return false;
                }

                if (!int.TryParse(txtNoOfColumns.Text, out noOfColumns) || noOfColumns < 1)
                {
                    AdvMessageBox.Show("Please enter valid repeat columns", "Roll Call Profile", AdvMessageBoxIcon.Error);
                    return false;
                }



                return true;
            }
        }

        /// <summary>
        /// Convert.ToInt32 throws FormatException or OverflowException on bad text. Button handlers
        /// and Save call AreConfigurationsValid first, but the mouse-down handlers and
        /// BeforeShowingNewUserControl call this directly. The name is trimmed and null becomes an
        /// empty string.
        /// </summary>
        void SetValues()
        {
            EBOfflineData.DefaultRollCallProfileValues.ViewFontSize = Convert.ToInt32(txtFontSize.Text);
            EBOfflineData.DefaultRollCallProfileValues.NumOfColumns = Convert.ToInt32(txtNoOfColumns.Text);
            EBOfflineData.DefaultRollCallProfileValues.ViewName = (txtName.Text ?? "").Trim();
            EBOfflineData.DefaultRollCallProfileValues.SortOrder = firstNameFirst ? UserNameSortOrderModes.FirstNameLastName : UserNameSortOrderModes.LastNameFirstName;
        }

        /// <summary>
        /// Marking the feedback as handled stops WPF from shifting the window when a touch pan
        /// reaches the end of the scroll range.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Passes touch panning on to the shared Control_ManipulationDelta handler.
        /// </summary>
        private void ScrollViewer_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            Control_ManipulationDelta(sender, e);
        }

        /// <summary>
        /// This is the pattern for every sub-screen button: validate, write the boxes into the
        /// profile, then open the screen with this page's args as parent. An invalid value stops
        /// before navigation.
        /// </summary>
        private void btnFontColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AreConfigurationsValid)
                    return;

                SetValues();

                LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.RollCallMiniViewFontColor, this.ControlEventArgs));
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// Opens the group picker, which changes the GroupSys that LoadData turns into a name
        /// through GetGroupName.
        /// </summary>
        private void btnGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AreConfigurationsValid)
                    return;

                SetValues();

                LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.RollCallMiniViewFilterGroup, this.ControlEventArgs));
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// All the filter buttons open the one FilterList view; FilterField picks which profile
        /// list it edits.
        /// </summary>
        private void btnStatusType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AreConfigurationsValid)
                    return;

                SetValues();

                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = FilterFields.StatusType });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        private void btnStatus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AreConfigurationsValid)
                    return;

                SetValues();

                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = FilterFields.Status });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        private void btnLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AreConfigurationsValid)
                    return;

                SetValues();

                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = FilterFields.StatusLocation });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        private void btnOrganizationLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {                
                if (!AreConfigurationsValid)
                    return;

                SetValues();

                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = FilterFields.OrganizationLocation });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        private void btnUserTypes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AreConfigurationsValid)
                    return;

                SetValues();

                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = FilterFields.UserType });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// Save validates before doing anything, so invalid input shows a message and leaves the
        /// user on the page.
        /// </summary>
        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // Save goes back to the profile list itself; a failed save stays here.
            Save();
        }

        /// <summary>
        /// Returns false after invalid input, a failed SaveDefaultRollCallProfile, or an exception;
        /// it returns true only after a successful save. With goToNextScreen false it saves without
        /// navigating.
        /// </summary>
        bool Save(bool goToNextScreen = true)
        {
            try
            {

                if (!AreConfigurationsValid)
                    return false;

                SetValues();

                // A profile with no RollCallViewSys gets a new Guid before saving. The Guid stays
                // assigned even if the save then fails, so a retry saves under the same id.
                if (EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys == null)
                {
                    //save as new profile
                    EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys = Guid.NewGuid();
                }

                if (!Functions.SaveDefaultRollCallProfile(ControlEventArgs))
                    return false;


                // If the parent args are a RollCallProfileControlEventArgs, they get the saved sys
                // and the breadcrumb goes back to them. Any other parent view is loaded fresh with
                // new args that carry the sys and keep the grandparent. With no parent, the
                // breadcrumb just goes back.
                if (goToNextScreen)
                {
                    var parentControlEventArgs = this.ControlEventArgs.ParentControlEventArgs;

                    if (parentControlEventArgs != null)
                    {
                        if (parentControlEventArgs is RollCallProfileControlEventArgs)
                        {
                            ((RollCallProfileControlEventArgs)parentControlEventArgs).RollCallProfileSys = EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys;
                            MainWindow.BackBreadCrumb();
                        }
                        else
                        {
                            LoadForm.LoadContainAreaUC(new RollCallProfileControlEventArgs(parentControlEventArgs.View, parentControlEventArgs.ParentControlEventArgs) { RollCallProfileSys = EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys });
                        }
                    }
                    else
                        MainWindow.BackBreadCrumb();
                }

                return true;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");

                return false;
            }
        }

        /// <summary>
        /// Return acts as Done unless an earlier handler already marked the event handled. Other
        /// keys return before Handled is set, so they pass on unchanged.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);

                if (e.Handled) return;

                if (e.Key == Key.Return)
                {
                    btnDone_Click(this, new RoutedEventArgs());
                }
                else
                {
                    return;
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ExceptionEx.ToStringRecursive(ex));
            }
        }

        /// <summary>
        /// Flips the flag and writes the mode straight into the profile, so the change reaches
        /// HasChange even before SetValues runs.
        /// </summary>
        private void btnSortOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                firstNameFirst = !firstNameFirst;
                if (firstNameFirst)
                {
                    txtSortOrder.Text = "First Name, Last Name";
                    EBOfflineData.DefaultRollCallProfileValues.SortOrder = UserNameSortOrderModes.FirstNameLastName;
                }
                else
                {
                    txtSortOrder.Text = "Last Name, First Name";
                    EBOfflineData.DefaultRollCallProfileValues.SortOrder = UserNameSortOrderModes.LastNameFirstName;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// SetValues runs first so edits in the other boxes are already in the profile when the
        /// on-screen keyboard appears. The callback stores the typed name, with null becoming an
        /// empty string.
        /// </summary>
        private void txtName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetValues();
                LoadForm.ShowKeyboard(ControlEventArgs, "Roll Call Profile Name", (value) =>
                {
                    EBOfflineData.DefaultRollCallProfileValues.ViewName = (value != null ? value : "");

                }, sender as TextBox, true);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// The keypad limits the value to 1 through 72, and its callback writes straight into the
        /// profile.
        /// </summary>
        private void txtFontSize_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetValues();
                LoadForm.ShowKeypad(ControlEventArgs, "Roll Call Profile Font Size", (value) =>
                {
                    EBOfflineData.DefaultRollCallProfileValues.ViewFontSize = value;

                }, sender as TextBox, 1, 72);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// Same keypad flow, limited to 1 through 10 columns.
        /// </summary>
        private void txtNoOfColumns_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetValues();
                LoadForm.ShowKeypad(ControlEventArgs, "Roll Call Profile Number of Columns", (value) =>
                {
                    EBOfflineData.DefaultRollCallProfileValues.NumOfColumns = value;

                }, sender as TextBox, 1, 10);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }

        /// <summary>
        /// Goes back without saving or writing the boxes into the profile.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow.BackBreadCrumb();
            }
            catch (System.Exception ex)
            {
                AdvMessageBox.Show(ex, "Error");
            }
        }
    }
}
