/*
 * Lets the user set up a roll call's filters and name sort order, starting either empty or from an
 * existing roll call header, and then saves it and opens the saved roll call. All filter choices
 * live in the shared EBOfflineData.CustomRollCallProfileValues store rather than in this control.
 * The constructor loads the header when one is given, and Init copies that header's stored filters
 * into the store if it is not yet loaded. LoadFilters then renders the store into the labels. Each
 * filter button opens a filter list view for one field. Saving runs CreateOrReconfigureRollCall on
 * a background task and marshals navigation and cursor work back to the UI thread, while Cancel
 * empties the store and steps back.
 */
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.ControlsEventArgs;
using GlobalLibrary;
using HelperLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for NewRollCallUC.xaml
    /// </summary>
    public partial class NewRollCallUC : BaseControl
    {

        /// <summary>
        /// Stays null unless the constructor finds a header for the key it was given. After a save
        /// it holds the header returned by CreateOrReconfigureRollCall, whose key is what the next
        /// save passes in.
        /// </summary>
        DAEIOBoard.BasicData.BDRollCallHeaders rollCallHeader;
        /// <summary>
        /// Only builds the XAML tree; it neither calls Init nor subscribes to display changes, so
        /// the labels keep their XAML values.
        /// </summary>
        public NewRollCallUC()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Mirrors CustomRollCallProfileValues.SortOrder as a bool so the sort button can flip it.
        /// </summary>
        bool firstNameFirst;

        /// <summary>
        /// A null argument, any other ControlEventArgs type, or a null RollCallHeaderSys leaves
        /// rollCallHeader null. Init then skips the database load and only refreshes the labels
        /// from the store's current contents.
        /// </summary>
        public NewRollCallUC(ControlEventArgs e)
            :  this()
        {
            this.ControlEventArgs = e;
            RollCallHeaderControlEventArgs ev = e as RollCallHeaderControlEventArgs;
            if (ev != null)
            {
                if (ev.RollCallHeaderSys != null)
                {
                    // FirstOrDefault returns null when no row matches, which leaves this control
                    // on the same path as when no key is given.
                    rollCallHeader = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallHeaders>(DACommon.CurrentObject.DALocal.GetRollCallHeadersQuery(ev.RollCallHeaderSys, null, null, null, null, null, true)).FirstOrDefault();
                }
            }
            // The field is passed explicitly because Init's parameter has the same name and
            // shadows it.
            Init(rollCallHeader);




            // Applied once by hand, with a null sender, so the layout matches the current screen
            // before any display change happens.
            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);

            // SystemEvents is static, so this subscription keeps the control alive until
            // OnShowingNewUserControl removes it.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        /// <summary>
        /// The base handling runs first; detaching afterwards means later display changes no longer
        /// resize this control's grid.
        /// </summary>
        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }


        /// <summary>
        /// Reads the margin, button row height and button column width from MainWindow helpers each
        /// time, so the layout follows the screen's current settings rather than the ones seen at
        /// construction.
        /// </summary>
        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.ContentGrid.Margin = MainWindow.GetGridScreenMargin();
            this.ButtonsRow.Height = MainWindow.GetSubmitButtonsRowHeight();
            this.ButtonsCol.Width = MainWindow.GetSubmitButtonsColWidth();
        }

        /// <summary>
        /// The header's filters are read only when a header exists and the store's IsLoaded is
        /// false. Once IsLoaded is true, later calls keep whatever the store already holds,
        /// including the user's edits, and only refresh the labels.
        /// </summary>
        public void Init(DAEIOBoard.BasicData.BDRollCallHeaders rollCallHeader)
        {
            try
            {
                //Get Default or Custom Filter Values
                if (rollCallHeader != null && !EBOfflineData.CustomRollCallProfileValues.IsLoaded)
                {
                    // Each lookup list is queried lazily, at most once per call, and only when the
                    // first filter of that kind appears. For example, three Group filters and no
                    // others run the groups query once and no other lookup query.
                    List<BDGroup> groups = null;
                    List<BDLocation> organizationLocations = null;
                    List<BDLocation> locations = null;
                    List<BDStatus> statuses = null;
                    List<BDStatusTypes> statusTypes = null;
                    List<BDUserTypes> usersTypes = null;

                    {
                        // These are the saved filter rows for this header, each carrying a filter
                        // type and an EntitySys key.
                        List<DAEIOBoard.BasicData.BDRollCallFilters> filters = DACommon.CurrentObject.DALocal.LoadSQL<DAEIOBoard.BasicData.BDRollCallFilters>(DACommon.CurrentObject.DALocal.GetRollCallFiltersQuery(null, rollCallHeader.RollCallHeaderSys));

                        // The store is emptied before filling so entries from another roll call
                        // cannot mix with this header's filters.
                        EBOfflineData.CustomRollCallProfileValues.Clear();

                        EBOfflineData.CustomRollCallProfileValues.SortOrder = rollCallHeader.SortOrderMode;
                        foreach (var filter in filters)
                        {

                            // Each row's key is looked up in the list for its type to obtain a
                            // display name. A row whose entity is not found in that list is
                            // dropped without notice, and filter types with no case here are
                            // ignored.
                            switch (filter.RollCallFilterType)
                            {
                                case RollCallFilterTypes.Group:
                                    if (groups == null)
                                    {
                                        groups = DACommon.CurrentObject.DALocal.LoadSQL<BDGroup>(DACommon.CurrentObject.DALocal.GetGroupsQuery());
                                    }
                                    {
                                        BDGroup group = groups.FirstOrDefault(x => x.GroupSys == filter.EntitySys);
                                        if (group != null)
                                        {
                                            EBOfflineData.CustomRollCallProfileValues.Groups.Add(new DAEIOBoard.BasicData.BDItem<int>() { Sys = filter.EntitySys, Name = group.Name });
                                        }
                                    }
                                    break;
                                case RollCallFilterTypes.StatusType:
                                    if (statusTypes == null)
                                    {
                                        statusTypes = DACommon.CurrentObject.DALocal.LoadSQL<BDStatusTypes>(DACommon.CurrentObject.DALocal.GetStatusTypesQuery(null, 1));
                                    }
                                    {
                                        BDStatusTypes statusType = statusTypes.FirstOrDefault(x => x.StatusTypeSys == filter.EntitySys);
                                        if (statusType != null)
                                        {
                                            EBOfflineData.CustomRollCallProfileValues.StatusTypes.Add(new DAEIOBoard.BasicData.BDItem<int>() { Sys = filter.EntitySys, Name = statusType.StatusTypeName });
                                        }
                                    }
                                    break;
                                case RollCallFilterTypes.Status:
                                    if (statuses == null)
                                    {
                                        statuses = DACommon.CurrentObject.DALocal.LoadSQL<BDStatus>(DACommon.CurrentObject.DALocal.GetStatusesQuery(null, 1));
                                    }
                                    {
                                        BDStatus status = statuses.FirstOrDefault(x => x.StatusSys == filter.EntitySys);
                                        if (status != null)
                                        {
                                            EBOfflineData.CustomRollCallProfileValues.Statuses.Add(new DAEIOBoard.BasicData.BDItem<int>() { Sys = filter.EntitySys, Name = status.Status });
                                        }
                                    }
                                    break;
                                case RollCallFilterTypes.StatusLocation:
                                    if (locations == null)
                                    {
                                        locations = DACommon.CurrentObject.DALocal.LoadSQL<BDLocation>(DACommon.CurrentObject.DALocal.GetLocationsQuery());
                                    }
                                    {
                                        // Status location filters are matched on
                                        // LocationSys, the same key used for organization
                                        // location filters.
                                        BDLocation location = locations.FirstOrDefault(x => x.LocationSys == filter.EntitySys);
                                        if (location != null)
                                        {
                                            EBOfflineData.CustomRollCallProfileValues.StatusLocations.Add(new DAEIOBoard.BasicData.BDItem<int>() { Sys = filter.EntitySys, Name = location.LocationName });
                                        }
                                    }
                                    break;
                                case RollCallFilterTypes.UserLocation:
                                    // User location filters use their own list even though they
                                    // run the same query as status locations, so a header with
                                    // both kinds queries the locations table twice.
                                    if (organizationLocations == null)
                                    {
                                        organizationLocations = DACommon.CurrentObject.DALocal.LoadSQL<BDLocation>(DACommon.CurrentObject.DALocal.GetLocationsQuery());
                                    }
                                    {
                                        BDLocation location = organizationLocations.FirstOrDefault(x => x.LocationSys == filter.EntitySys);
                                        if (location != null)
                                        {
                                            EBOfflineData.CustomRollCallProfileValues.OrganizationLocations.Add(new DAEIOBoard.BasicData.BDItem<int>() { Sys = filter.EntitySys, Name = location.LocationName });
                                        }
                                    }
                                    break;
                                case RollCallFilterTypes.UserType:
                                    if (usersTypes == null)
                                    {
                                        usersTypes = DACommon.CurrentObject.DALocal.LoadSQL<BDUserTypes>(DACommon.CurrentObject.DALocal.GetUserTypesQuery(null, DASettings.HealthCare, null));
                                    }
                                    {
                                        BDUserTypes userType = usersTypes.FirstOrDefault(x => x.UserTypeSys == filter.EntitySys);
                                        if (userType != null)
                                        {
                                            EBOfflineData.CustomRollCallProfileValues.UserTypes.Add(new DAEIOBoard.BasicData.BDItem<int>() { Sys = filter.EntitySys, Name = userType.UserTypeName });
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    // This is set only after every row is processed. If a query or lookup throws
                    // partway, IsLoaded stays false and the catch also skips LoadFilters, so the
                    // labels are not refreshed.
                    EBOfflineData.CustomRollCallProfileValues.IsLoaded = true;


                }

                // Runs whether or not the store was just reloaded, so the labels always reflect
                // the store as it is now.
                LoadFilters();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
            }
        }
        /// <summary>
        /// Each list is formatted with the same arguments. When the result equals the "All"
        /// placeholder passed in, it is replaced with a label naming the field, for example "All
        /// Groups" when the group list formats to "All".
        /// </summary>
        void LoadFilters()
        {
            String text;

            text = Functions.FormatLabelFilter(EBOfflineData.CustomRollCallProfileValues.StatusTypes, 3, "All");
            this.txtStatusType.Text = text == "All" ? "All Status Types" : text;
            text = Functions.FormatLabelFilter(EBOfflineData.CustomRollCallProfileValues.Statuses, 3, "All");
            this.txtStatus.Text = text == "All" ? "All Statuses" : text;
            text = Functions.FormatLabelFilter(EBOfflineData.CustomRollCallProfileValues.Groups, 3, "All");
            this.txtGroup.Text = text == "All" ? "All Groups" : text;
            text = Functions.FormatLabelFilter(EBOfflineData.CustomRollCallProfileValues.StatusLocations, 3, "All");
            this.txtLocation.Text = text == "All" ? "All Status Locations" : text;
            text = Functions.FormatLabelFilter(EBOfflineData.CustomRollCallProfileValues.OrganizationLocations, 3, "All");
            this.txtOrganizationLocation.Text = text == "All" ? "All Organization Locations" : text;
            text = Functions.FormatLabelFilter(EBOfflineData.CustomRollCallProfileValues.UserTypes, 3, "All");
            this.txtUserType.Text = text == "All" ? "All User Types" : text;
            // Read from the custom values that Init fills from the header and that
            // CreateOrReconfigureRollCall sorts the roll call by; btnSortOrder_Click writes back
            // to them.
            firstNameFirst = EBOfflineData.CustomRollCallProfileValues.SortOrder == UserNameSortOrderModes.FirstNameLastName;
            txtSortOrder.Text = firstNameFirst ? "First Name, Last Name" : "Last Name, First Name";


        }
        /// <summary>
        /// The try covers only starting the save; exceptions from the background work are handled
        /// inside InsertUpdateRollCallWithCustomConfigs itself.
        /// </summary>
        private void btnAddRollCall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Return also lands here, so a save still running blocks a second one.
                if (!btnAddRollCall.IsEnabled)
                    return;

                Trace.WriteLine("NewRollCall - AddRollCall button clicked");
                Mouse.OverrideCursor = Cursors.Wait;


                btnAddRollCall.IsEnabled = false;
                // The save runs off the UI thread, so everything it does to controls, the cursor
                // or navigation goes through the Dispatcher.
                Task.Factory.StartNew(InsertUpdateRollCallWithCustomConfigs);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
            }
        }

        /// <summary>
        /// Passes the current header's key, or null when there is none, and stores the returned
        /// header back in the field before queuing the navigation that reads it.
        /// </summary>
        void InsertUpdateRollCallWithCustomConfigs()
        {
            try
            {
                this.rollCallHeader = Functions.CreateOrReconfigureRollCall(this.rollCallHeader?.RollCallHeaderSys);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
                {
                    // Walks up the parent chain, starting at this view's parent, to the nearest
                    // entry whose View is RollCall. For a chain parent A → B(RollCall) → C it
                    // picks B; when no RollCall entry exists, ev ends null and this control's own
                    // args become the parent of the opened view.
                    ControlEventArgs ev = this.ControlEventArgs.ParentControlEventArgs;
                    while (ev != null && ev.View != Views.RollCall)
                    {
                        ev = ev.ParentControlEventArgs;
                    }
                    // The title is built from the saved header's RollCallNumber, so roll call
                    // number 12 gives "SUMMARY (12)".
                    LoadForm.LoadContainAreaUC(new RollCallHeaderControlEventArgs(Views.OpenRollCall, (ev ?? this.ControlEventArgs)) { RollCallHeaderSys = rollCallHeader.RollCallHeaderSys, ItemName = string.Format("SUMMARY ({0})", rollCallHeader.RollCallNumber) });
                    btnAddRollCall.IsEnabled = true;
                });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
            }
            finally
            {
                // Queued on the dispatcher because the wait cursor and the button belong to the UI
                // thread. It runs on both success and failure, so the cursor never stays stuck on
                // Wait and a failed save can be tried again.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () => { Mouse.OverrideCursor = null; btnAddRollCall.IsEnabled = true; });
            }
        }

        /// <summary>
        /// Marking the feedback handled stops WPF from shifting the window when a touch scroll
        /// reaches the end of the content.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void ScrollViewer_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            Control_ManipulationDelta(sender, e);
        }

        /// <summary>
        /// Clearing the store and then setting IsLoaded means a later Init will not refill it from
        /// a header's saved filters. The labels are refreshed from the emptied store before
        /// stepping back one breadcrumb.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EBOfflineData.CustomRollCallProfileValues.Clear();
                EBOfflineData.CustomRollCallProfileValues.IsLoaded = true;
                LoadFilters();
                MainWindow.BackBreadCrumb(1);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
            }
        }

        /// <summary>
        /// Each filter button follows this same pattern: it opens the shared FilterList view with
        /// its own FilterField and passes this control's args as the parent. The five handlers
        /// below differ only in that field.
        /// </summary>
        private void btnStatusType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = FilterFields.StatusType });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
            }
        }

        private void btnStatus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = FilterFields.Status });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
            }
        }

        private void btnGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = FilterFields.Group });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
            }
        }

        private void btnLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = FilterFields.StatusLocation });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
            }
        }

        private void btnOrganizationLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = FilterFields.OrganizationLocation });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
            }
        }

        private void btnUserTypes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadForm.LoadContainAreaUC(new FilterFieldControlEventArgs(Views.FilterList, this.ControlEventArgs) { FilterField = FilterFields.UserType });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
            }
        }
        private void btnSortOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A two-state toggle. Each tap flips the label and the custom sort order
                // together, so the two stay in step.
                firstNameFirst = !firstNameFirst;
                if (firstNameFirst)
                {
                    txtSortOrder.Text = "First Name, Last Name";
                    EBOfflineData.CustomRollCallProfileValues.SortOrder = UserNameSortOrderModes.FirstNameLastName;
                }
                else
                {
                    txtSortOrder.Text = "Last Name, First Name";
                    EBOfflineData.CustomRollCallProfileValues.SortOrder = UserNameSortOrderModes.LastNameFirstName;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error, null);
            }
        }
        /// <summary>
        /// The base handler runs first, and a key it already handled is left alone. Only Return is
        /// acted on here, where it goes through the same path as clicking the add button. Other
        /// keys return without marking the event handled, and exceptions are only traced, with no
        /// message box.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);
                if (e.Handled)
                    return;
                switch (e.Key)
                {
                    case Key.Return:

                        this.btnAddRollCall_Click(this, new RoutedEventArgs());
                        break;
                    default:
                        return;
                }
                e.Handled = true;

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }
    }
}
