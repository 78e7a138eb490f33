/*
 * Shows one filter category (groups, statuses, status types, organization locations, status
 * locations, roll call statuses or user types) as a checkbox grid and edits a shared selection
 * list for that category. The parent view chosen through ControlEventArgs decides which of four
 * shared EBOfflineData value sets holds that list. A BackgroundWorker reads the rows from the
 * local database and marks each one checked when its Sys is in the list. The grid is bound on the
 * UI thread, and Set Filter or Enter writes the checked rows back into the same list instance. An
 * empty list means "everything": it loads as all rows checked, and all rows checked are stored as
 * an empty list. Init must set the category before the Loaded event starts the first load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.Classes;
using ZenreVio.ControlsEventArgs;
using GlobalLibrary;
using HelperLibrary;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for FilterListUC.xaml
    /// </summary>
    public partial class FilterListUC
    {



        /// <summary>
        /// Set only by Init. Every switch in loading, change detection and saving branches on this
        /// value.
        /// </summary>
        private FilterFields filterBy;
        /// <summary>
        /// Built on the worker thread and bound as the grid's ItemsSource once the load completes.
        /// It stays null until a pass of the worker matches a category.
        /// </summary>
        private List<FilterItem> listItems;
        /// <summary>
        /// Set when a load is requested while the worker is busy, so the running DoWork loop makes
        /// one more pass instead of starting a second run.
        /// </summary>
        private bool loadAgain;
        private readonly BackgroundWorker bwLoading;
        /// <summary>
        /// Copy of the source selection with Sys boxed to object. It is rebuilt at the start of
        /// every load pass.
        /// </summary>
        private List<BDItem<object>> selectedItems = new List<BDItem<object>>();


        /// <summary>
        /// Parameterless path. It only builds the XAML and the worker, so no category is set until
        /// Init runs.
        /// </summary>
        public FilterListUC()
        {
            InitializeComponent();


            // One worker per instance, reused by every LoadFilters call and disposed in
            // OnShowingNewUserControl.
            bwLoading = new BackgroundWorker();
            bwLoading.DoWork += bwLoading_DoWork;
            bwLoading.RunWorkerCompleted += bwLoading_RunWorkerCompleted;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so dgFilters exists before Init sets its
        /// column header. Only FilterFieldControlEventArgs carries a category; any other args leave
        /// filterBy at its default value.
        /// </summary>
        public FilterListUC(ControlEventArgs e)
            : this()
        {
            this.ControlEventArgs = e;


            if (e is FilterFieldControlEventArgs cArgs)
            {
                this.Init(cArgs.FilterField);
            }
        }

        /// <summary>
        /// Handling the event stops WPF from bouncing the window when a touch pan reaches the edge
        /// of the scrollable content.
        /// </summary>
        private void Grid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void Grid_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Touch panning on the grid goes to the inherited Control_ManipulationDelta handler.
            Control_ManipulationDelta(sender, e);
        }

        /// <summary>
        /// Navigation hook that can offer to save the default roll call profile when the user
        /// leaves that screen. It cancels the navigation through e.Cancel when the save fails.
        /// </summary>
        public override void BeforeShowingNewUserControl(BeforeShowingNewControlEventArgs e)
        {
            try
            {
                // Marshals to the UI thread and returns, because the dialog and the grid items may
                // only be used there.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.BeforeShowingNewUserControl(e);
                    }));

                    return;
                }

                // The base runs first so it can cancel. The save prompt is reached only if
                // navigation is still allowed.
                base.BeforeShowingNewUserControl(e);

                if (!e.Cancel)
                {
                    // Prompts only when crossing out of the RollCallConfigDetails hierarchy: the
                    // current args include it and the target does not. Moving between screens
                    // inside that area never prompts.
                    if (this.ControlEventArgs.HasParentViewOrMe(Views.RollCallConfigDetails) && !e.NewControlEventArgs.HasParentViewOrMe(Views.RollCallConfigDetails))
                    {
                        // Either the profile already reports a change, or this grid's checks
                        // differ from the stored list that backs the category.
                        if ((EBOfflineData.DefaultRollCallProfileValues.HasChange || this.CheckedItemsChanged()))
                        {
                            MessageWindow mw = new MessageWindow("Do you want to save roll call profile changes before you exit?");
                            // A null dialog result counts as "no". Declining lets the navigation
                            // go ahead and drops the grid edits, because the source list is never
                            // touched.
                            if (mw.ShowDialog().GetValueOrDefault())
                            {
                                // The checks must be copied into the shared list before saving, or
                                // the save would miss the edits made on this screen.
                                this.SetCheckedItemsInSourceList();
                                // A failed save keeps the user on the current screen by cancelling
                                // the navigation.
                                if (!Functions.SaveDefaultRollCallProfile(this.ControlEventArgs))
                                    e.Cancel = true;
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // Exceptions are only shown. e.Cancel keeps whatever value it had, so navigation
                // can still proceed.
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Order-insensitive list comparison. Each item of listA is looked up in listB by Sys and
        /// then compared with Equals. For example, [{1,"a"},{2,"b"}] and [{2,"b"},{1,"a"}] match.
        /// Matching only runs from A to B, so a Sys that repeats in listA can match the same listB
        /// item twice while another listB item is never visited.
        /// </summary>
        private bool Equals<TSys>(List<BDItem<TSys>> listA, List<BDItem<TSys>> listB)
        {
            if (ReferenceEquals(listA, listB))
                return true;

            // Two nulls were already accepted by ReferenceEquals. A single null, or lists of
            // different length, never match.
            if ((listA == null) || (listB == null) || (listA.Count != listB.Count))
                return false;

            foreach (BDItem<TSys> itemA in listA)
            {
                BDItem<TSys> itemB = listB.FirstOrDefault(x => x.Sys.Equals(itemA.Sys));
                if (itemB == null || !itemA.Equals(itemB))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports whether the grid's checked rows differ from the stored selection for the active
        /// category. GetCurrentCheckedItems returns an empty list when every row is checked. A
        /// stored empty list with an all-checked grid therefore counts as unchanged.
        /// </summary>
        private bool CheckedItemsChanged()
        {
            switch (this.filterBy)
            {
                case FilterFields.Group:
                    return (!this.Equals(GetSourceGroups(), this.GetCurrentCheckedItems<int>()));
                case FilterFields.Status:
                    return (!this.Equals(GetSourceStatuses(), this.GetCurrentCheckedItems<int>()));
                case FilterFields.StatusType:
                    return (!this.Equals(GetSourceStatusTypes(), this.GetCurrentCheckedItems<int>()));
                case FilterFields.OrganizationLocation:
                    return (!this.Equals(GetSourceOrganizationLocations(), this.GetCurrentCheckedItems<int>()));
                case FilterFields.StatusLocation:
                    return (!this.Equals(GetSourceStatusLocations(), this.GetCurrentCheckedItems<int>()));
                case FilterFields.RollCallStatus:
                    return (!this.Equals(GetSourceRollCallStatuses(), this.GetCurrentCheckedItems<bool?>()));
                case FilterFields.UserType:
                    return (!this.Equals(GetSourceUserTypes(), this.GetCurrentCheckedItems<int>()));
            }

            // A category with no case here is treated as unchanged, so no save prompt appears for
            // it.
            return false;
        }

        /// <summary>
        /// The worker is disposed once another control is shown. Do not call LoadFilters on this
        /// instance after that.
        /// </summary>
        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);

            this.bwLoading.Dispose();
        }


        /// <summary>
        /// Stores the category, then titles the second grid column from the enum name passed
        /// through GetText and upper-cased. If the header update throws, the error is shown, but
        /// filterBy is already set, so loading still works.
        /// </summary>
        private void Init(FilterFields filterField)
        {
            try
            {
                this.filterBy = filterField;

                this.dgFilters.Columns[1].Header = this.filterBy.ToString().GetText().ToUpper();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Coalesces requests. For example, three calls while a load runs set loadAgain three
        /// times, and together they cause exactly one extra pass.
        /// </summary>
        private void LoadFilters()
        {
            if (this.bwLoading.IsBusy)
            {
                this.loadAgain = true;
                return;
            }

            this.bwLoading.RunWorkerAsync();
        }

        /// <summary>
        /// Resolves which shared selection list backs the user type filter. Views are tested in
        /// order and the first match wins. The returned list is the live shared instance, which
        /// SetCheckedItemsInSourceList clears and refills in place.
        /// </summary>
        private List<BDItem<int>> GetSourceUserTypes()
        {
            if (ControlEventArgs.HasParentView(Views.StatusBoardFilter) ||
               ControlEventArgs.HasParentView(Views.Search) ||
               ControlEventArgs.HasParentView(Views.RollCallMiniView))
            {
                return EBOfflineData.StatusBoardFilterValues.UserTypes;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallConfigDetails))
            {
                return EBOfflineData.DefaultRollCallProfileValues.UserTypes;
            }
            else if (ControlEventArgs.HasParentView(Views.NewRollCall) ||
                     ControlEventArgs.HasParentView(Views.NewRollCallConfig))
            {
                return EBOfflineData.CustomRollCallProfileValues.UserTypes;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallListFilter))
            {
                return EBOfflineData.RollCallUsersListFilterValues.UserTypes;
            }

            // Reached when the view chain contains none of the listed views. The view name goes
            // into the message to help diagnosis.
            throw new NotSupportedException($"Not supported view '{ControlEventArgs.View}'");
        }

        /// <summary>
        /// Same view-to-value-set mapping as the user type lookup, applied to organization
        /// locations.
        /// </summary>
        private List<BDItem<int>> GetSourceOrganizationLocations()
        {
            if (ControlEventArgs.HasParentView(Views.StatusBoardFilter) ||
                ControlEventArgs.HasParentView(Views.Search) ||
                ControlEventArgs.HasParentView(Views.RollCallMiniView))
            {
                return EBOfflineData.StatusBoardFilterValues.OrganizationLocations;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallConfigDetails))
            {
                return EBOfflineData.DefaultRollCallProfileValues.OrganizationLocations;
            }
            else if (ControlEventArgs.HasParentView(Views.NewRollCall) ||
                     ControlEventArgs.HasParentView(Views.NewRollCallConfig))
            {
                return EBOfflineData.CustomRollCallProfileValues.OrganizationLocations;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallListFilter))
            {
                return EBOfflineData.RollCallUsersListFilterValues.OrganizationLocations;
            }

            throw new NotSupportedException($"Not supported view '{ControlEventArgs.View}'");
        }

        /// <summary>
        /// Same mapping, applied to status locations. The two location categories keep separate
        /// lists even though they load the same database rows.
        /// </summary>
        private List<BDItem<int>> GetSourceStatusLocations()
        {
            if (ControlEventArgs.HasParentView(Views.StatusBoardFilter) ||
                ControlEventArgs.HasParentView(Views.Search) ||
               ControlEventArgs.HasParentView(Views.RollCallMiniView))
            {
                return EBOfflineData.StatusBoardFilterValues.StatusLocations;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallConfigDetails))
            {
                return EBOfflineData.DefaultRollCallProfileValues.StatusLocations;
            }
            else if (ControlEventArgs.HasParentView(Views.NewRollCall) ||
                     ControlEventArgs.HasParentView(Views.NewRollCallConfig))
            {
                return EBOfflineData.CustomRollCallProfileValues.StatusLocations;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallListFilter))
            {
                return EBOfflineData.RollCallUsersListFilterValues.StatusLocations;
            }

            throw new NotSupportedException($"Not supported view '{ControlEventArgs.View}'");
        }

        /// <summary>
        /// This mapping has no RollCallConfigDetails branch, so a chain that contains only that
        /// view falls through to the exception.
        /// </summary>
        private List<BDItem<int>> GetSourceGroups()
        {
            if (ControlEventArgs.HasParentView(Views.StatusBoardFilter) ||
               ControlEventArgs.HasParentView(Views.Search) ||
                 ControlEventArgs.HasParentView(Views.RollCallMiniView))
            {
                return EBOfflineData.StatusBoardFilterValues.Groups;
            }
            else if (ControlEventArgs.HasParentView(Views.NewRollCall) ||
                     ControlEventArgs.HasParentView(Views.NewRollCallConfig))
            {
                return EBOfflineData.CustomRollCallProfileValues.Groups;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallListFilter))
            {
                return EBOfflineData.RollCallUsersListFilterValues.Groups;
            }

            throw new NotSupportedException($"Not supported view '{ControlEventArgs.View}'");
        }

        /// <summary>
        /// Same four-way mapping for statuses.
        /// </summary>
        private List<BDItem<int>> GetSourceStatuses()
        {
            if (ControlEventArgs.HasParentView(Views.StatusBoardFilter) ||
                ControlEventArgs.HasParentView(Views.Search) ||
                ControlEventArgs.HasParentView(Views.RollCallMiniView))
            {
                return EBOfflineData.StatusBoardFilterValues.Statuses;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallConfigDetails))
            {
                return EBOfflineData.DefaultRollCallProfileValues.Statuses;
            }
            else if (ControlEventArgs.HasParentView(Views.NewRollCall) ||
                     ControlEventArgs.HasParentView(Views.NewRollCallConfig))
            {
                return EBOfflineData.CustomRollCallProfileValues.Statuses;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallListFilter))
            {
                return EBOfflineData.RollCallUsersListFilterValues.Statuses;
            }

            throw new NotSupportedException($"Not supported view '{ControlEventArgs.View}'");
        }

        /// <summary>
        /// Same four-way mapping for status types.
        /// </summary>
        private List<BDItem<int>> GetSourceStatusTypes()
        {
            if (ControlEventArgs.HasParentView(Views.StatusBoardFilter) ||
               ControlEventArgs.HasParentView(Views.Search) ||
                 ControlEventArgs.HasParentView(Views.RollCallMiniView))
            {
                return EBOfflineData.StatusBoardFilterValues.StatusTypes;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallConfigDetails))
            {
                return EBOfflineData.DefaultRollCallProfileValues.StatusTypes;
            }
            else if (ControlEventArgs.HasParentView(Views.NewRollCall) ||
                     ControlEventArgs.HasParentView(Views.NewRollCallConfig))
            {
                return EBOfflineData.CustomRollCallProfileValues.StatusTypes;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallListFilter))
            {
                return EBOfflineData.RollCallUsersListFilterValues.StatusTypes;
            }

            throw new NotSupportedException($"Not supported view '{ControlEventArgs.View}'");
        }

        /// <summary>
        /// Only the status board group of views and RollCallListFilter are mapped. Every other
        /// chain throws.
        /// </summary>
        private List<BDItem<bool?>> GetSourceRollCallStatuses()
        {
            if (ControlEventArgs.HasParentView(Views.StatusBoardFilter) ||
              ControlEventArgs.HasParentView(Views.Search) ||
                ControlEventArgs.HasParentView(Views.RollCallMiniView))
            {
                return EBOfflineData.StatusBoardFilterValues.RollCallStatuses;
            }
            else if (ControlEventArgs.HasParentView(Views.RollCallListFilter))
            {
                return EBOfflineData.RollCallUsersListFilterValues.RollCallStatuses;
            }

            throw new NotSupportedException($"Not supported view '{ControlEventArgs.View}'");
        }

        /// <summary>
        /// Runs on a worker thread. It reads the shared lists and the database and must not touch
        /// dgFilters. It loops until no new request arrived during a pass.
        /// </summary>
        private void bwLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            do
            {
                // Cleared at the start of a pass, so a request that arrives mid-pass forces a
                // fresh pass afterwards.
                this.loadAgain = false;

                switch (this.filterBy)
                {
                    case FilterFields.Group:
                        List<BDItem<int>> groups = GetSourceGroups();



                        // Snapshot of the stored group selection, taken before the database rows
                        // are read.
                        this.selectedItems = groups.Select(x => new BDItem<object>() { Sys = x.Sys, Name = x.Name }).ToList();

                        // A row is checked when its Sys appears in the stored list. For example,
                        // stored [{Sys=4},{Sys=9}] with database rows 4, 7 and 9 checks 4 and 9
                        // and leaves 7 unchecked.
                        this.listItems = DACommon.CurrentObject.DALocal.LoadSQL<BDGroup>(DACommon.CurrentObject.DALocal.GetGroupsQuery())
                            .Select(x => new FilterItem()
                            {
                                Sys = x.GroupSys,
                                Name = x.Name,
                                IsChecked = groups.Count(s => s.Sys == x.GroupSys) > 0,
                            })
                            .ToList();
                        break;
                    case FilterFields.Status:
                        List<BDItem<int>> statuses = GetSourceStatuses();

                        this.selectedItems = statuses.Select(x => new BDItem<object>() { Sys = x.Sys, Name = x.Name }).ToList();

                        // Status rows come from the local database; the query arguments are passed
                        // through unchanged.
                        this.listItems = DACommon.CurrentObject.DALocal.LoadSQL<BDStatus>(DACommon.CurrentObject.DALocal.GetStatusesQuery(null, 1))
                         .Select(x => new FilterItem()
                         {
                             Sys = x.StatusSys,
                             Name = x.Status,
                             IsChecked = statuses.Count(s => s.Sys == x.StatusSys) > 0,
                         })
                         .ToList();
                        break;
                    case FilterFields.StatusType:
                        List<BDItem<int>> statusTypes = GetSourceStatusTypes();

                        this.selectedItems = statusTypes.Select(x => new BDItem<object>() { Sys = x.Sys, Name = x.Name }).ToList();

                        // Status types use the same checked-if-stored rule against their own list.
                        this.listItems = DACommon.CurrentObject.DALocal.LoadSQL<BDStatusTypes>(DACommon.CurrentObject.DALocal.GetStatusTypesQuery(null, 1))
                        .Select(x => new FilterItem()
                        {
                            Sys = x.StatusTypeSys,
                            Name = x.StatusTypeName,
                            IsChecked = statusTypes.Count(s => s.Sys == x.StatusTypeSys) > 0,
                        })
                        .ToList();
                        break;
                    case FilterFields.OrganizationLocation:
                        List<BDItem<int>> orgLocations = GetSourceOrganizationLocations();

                        this.selectedItems = orgLocations.Select(x => new BDItem<object>() { Sys = x.Sys, Name = x.Name }).ToList();

                        // Organization locations and status locations run the same location query
                        // but check rows against different stored lists.
                        this.listItems = DACommon.CurrentObject.DALocal.LoadSQL<BDLocation>(DACommon.CurrentObject.DALocal.GetLocationsQuery())
                        .Select(x => new FilterItem()
                        {
                            Sys = x.LocationSys,
                            Name = x.LocationName,
                            IsChecked = orgLocations.Count(s => s.Sys == x.LocationSys) > 0,
                        })
                        .ToList();
                        break;
                    case FilterFields.StatusLocation:
                        List<BDItem<int>> statusLocations = GetSourceStatusLocations();

                        this.selectedItems = statusLocations.Select(x => new BDItem<object>() { Sys = x.Sys, Name = x.Name }).ToList();

                        this.listItems = DACommon.CurrentObject.DALocal.LoadSQL<BDLocation>(DACommon.CurrentObject.DALocal.GetLocationsQuery())
                        .Select(x => new FilterItem()
                        {
                            Sys = x.LocationSys,
                            Name = x.LocationName,
                            IsChecked = statusLocations.Count(s => s.Sys == x.LocationSys) > 0,
                        })
                        .ToList();
                        break;
                    case FilterFields.RollCallStatus:
                        var rollCallStatuses = GetSourceRollCallStatuses();

                        this.selectedItems = rollCallStatuses.Select(x => new BDItem<object>() { Sys = x.Sys, Name = x.Name }).ToList();

                        // Sys holds the roll call value. GetCurrentCheckedItems later unboxes it
                        // as bool?, so its runtime type must fit that cast.
                        this.listItems = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallStatuses>(DACommon.CurrentObject.DALocal.GetRollCallStatusesQuery())
                        .Select(x => new FilterItem()
                        {
                            Sys = x.RollCallValue,
                            Name = x.RollCallStatusName,
                            IsChecked = rollCallStatuses.Count(s => s.Sys == x.RollCallValue) > 0,
                        })
                        .ToList();
                        break;
                    case FilterFields.UserType:
                        // Stays null unless the control sits under RollCallMiniView and a default
                        // profile yields a view row. A null mode applies no type narrowing.
                        UserTypeBitLegendModes? mode = null;
                        List<BDItem<int>> sourceUserTypes = GetSourceUserTypes();

                        this.selectedItems = sourceUserTypes.Select(x => new BDItem<object>() { Sys = x.Sys, Name = x.Name }).ToList();

                        if (ControlEventArgs.HasParentView(Views.RollCallMiniView))
                        {
                            // Only the first returned view row is used. With no default profile,
                            // no query is made.
                            var rollCallView = DASettings.DefaultRollCallProfile != null ?
                                DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallViews>(DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(DASettings.DefaultRollCallProfile, null, null, true)).FirstOrDefault() : null;
                            if (rollCallView != null)
                            {
                                mode = rollCallView.UserTypeBitLegendMode;
                            }
                        }

                        // User types are first read into typed items, then filtered into the
                        // non-generic list that the grid binds.
                        List<FilterItem<int>> userTypeItems = DACommon.CurrentObject.DALocal
                        .LoadSQL<BDUserTypes>(DACommon.CurrentObject.DALocal.GetUserTypesQuery(null, DASettings.HealthCare))
                        .Select(x => new FilterItem<int>()
                        {
                            Sys = x.UserTypeSys,
                            Name = x.UserTypeName,
                            IsChecked = sourceUserTypes.Count(s => s.Sys == x.UserTypeSys) > 0,
                        })
                        .ToList();

                        this.listItems = new List<FilterItem>();
                        foreach (var item in userTypeItems)
                        {
                            // Under StatusBoardFilter, the visitor type is hidden unless
                            // ShowGuests is set. Outside that view, visitors always pass this
                            // check.
                            if (!ControlEventArgs.HasParentView(Views.StatusBoardFilter) || (DASettings.ShowGuests || item.Sys != (int)UserTypes.Visitor))
                            {
                                // A null, UNKNOWN or All mode lists every type; otherwise types 1, 2
                                // and 3 are listed only when the matching Staff, Visitor or
                                // Patient flag is set. Types with other Sys values always pass
                                // this check.
                                if (!ControlEventArgs.HasParentView(Views.RollCallMiniView) ||
                                    !mode.HasValue ||
                                    mode.Value == UserTypeBitLegendModes.UNKNOWN ||
                                     mode.Value == UserTypeBitLegendModes.All ||
                                    ((((mode.Value & UserTypeBitLegendModes.Staff) == UserTypeBitLegendModes.Staff) || item.Sys != (int)UserTypes.Staff) &&
                                   (((mode.Value & UserTypeBitLegendModes.Visitor) == UserTypeBitLegendModes.Visitor) || item.Sys != (int)UserTypes.Visitor) &&
                                    (((mode.Value & UserTypeBitLegendModes.Patient) == UserTypeBitLegendModes.Patient) || item.Sys != (int)UserTypes.Patient)))
                                {
                                    // The checked state from the stored list carries over to the
                                    // row that is shown.
                                    this.listItems.Add(new FilterItem()
                                    {
                                        Sys = item.Sys,
                                        Name = item.Name,
                                        IsChecked = item.IsChecked,
                                    });
                                }
                            }
                        }
                        // Worked example for the mode test above: with mode Staff|Patient, staff
                        // and patient types are listed and the visitor type is dropped.
                        break;
                }


                // Stays null only when no category case ran, for example when filterBy matches
                // none of the cases.
                if (this.listItems != null)
                {
                    // No checked rows means the stored list was empty or matched no loaded row,
                    // and both cases show as all checked. An empty stored list thus round-trips:
                    // all checked loads in, and GetCurrentCheckedItems turns it back into an empty
                    // list.
                    if (this.listItems.All(x => !x.IsChecked))
                    {
                        this.listItems.ForEach(x => x.IsChecked = true);
                    }
                }


            } while (this.loadAgain);
        }

        /// <summary>
        /// Binds the finished list. On error, the grid keeps whatever items it showed before.
        /// </summary>
        private void bwLoading_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    // Dispatcher.Invoke guarantees the binding and the layout work run on the UI
                    // thread.
                    this.dgFilters.Dispatcher.Invoke(
                    (
                        () =>
                        {
                            // The grid edits these FilterItem objects directly, so the checked
                            // state is read back from the grid's Items.
                            this.dgFilters.ItemsSource = this.listItems;

                            // Forces layout so the template's ScrollViewer exists and its scroll
                            // bar visibility is computed before it is inspected.
                            this.dgFilters.UpdateLayout();
                            ScrollViewer scrollViewer = Functions.GetVisualChild<ScrollViewer>(this.dgFilters);
                            // Swallowing bring-into-view requests stops the list from jumping when
                            // a row or checkbox gets focus.
                            scrollViewer.RequestBringIntoView += (s, args) =>
                            {
                                args.Handled = true;
                            };


                            // The 462 width is applied only while a vertical scroll bar shows.
                            // Nothing resets it if a later load does not need to scroll.
                            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                            {
                                this.dgFilters.Columns[1].Width = 462;
                            }

                            // A null sender takes the sync branch, which sets the header checkbox
                            // to match the freshly loaded rows.
                            this.CheckBox_Checked(null, null);
                        }
                        )
                    );
                }
                else
                {
                    AdvMessageBox.Show(e.Error, "Error", AdvMessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handles two cases. The header checkbox with Uid "chkAll" pushes its state to every row.
        /// Any other checkbox, or a null sender, recomputes the header as a tri-state summary. For
        /// example, 2 of 5 rows checked sets the header to null (indeterminate).
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var chk = sender as CheckBox;
                if (chk != null && chk.Uid == "chkAll")
                {
                    // An indeterminate header reads as false here, so clicking it in that state
                    // clears every row. Refresh redraws the rows so the new values show.
                    this.dgFilters.Items.OfType<FilterItem>().ToList().ForEach(x => x.IsChecked = chk.IsChecked.GetValueOrDefault());
                    this.dgFilters.Items.Refresh();
                }
                else
                {
                    // The header checkbox is found by its Uid inside the grid. If it is not found,
                    // nothing is updated.
                    var chkAll = this.dgFilters.FindUid("chkAll") as CheckBox;
                    if (chkAll != null)
                    {
                        // With no rows, All is true for an empty sequence, so the header becomes
                        // checked.
                        if (this.dgFilters.Items.OfType<FilterItem>().All(x => x.IsChecked))
                        {
                            chkAll.IsChecked = true;
                        }
                        else if (this.dgFilters.Items.OfType<FilterItem>().All(x => !x.IsChecked))
                        {
                            chkAll.IsChecked = false;
                        }
                        else
                        {
                            chkAll.IsChecked = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds the selection to store from the grid. When every row is checked, including the
        /// zero-row case, it returns an empty list, meaning no restriction. For example, 2 of 3
        /// rows checked yields those 2 items, and 3 of 3 yields none.
        /// </summary>
        private List<BDItem<TSys>> GetCurrentCheckedItems<TSys>()
        {
            List<BDItem<TSys>> list = new List<BDItem<TSys>>();

            var checkedItems = this.dgFilters.Items.OfType<FilterItem>().Where(x => x.IsChecked).ToList();
            if (checkedItems.Count == this.dgFilters.Items.Count)
            {
                checkedItems = new List<FilterItem>();
            }

            foreach (var item in checkedItems)
            {
                // Unboxes the row's Sys to TSys. A runtime type that does not fit TSys throws
                // InvalidCastException.
                list.Add(new BDItem<TSys>()
                {
                    Sys = (TSys)item.Sys,
                    Name = item.Name,
                });
            }

            return list;
        }

        /// <summary>
        /// Applies the grid's selection to the shared list, then returns one step back. Any
        /// exception keeps the user on this screen.
        /// </summary>
        private void btnSetFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writes to whichever selection list the parent view
                // selects, not only the default roll-call profile.
                SetCheckedItemsInSourceList();

                // Runs after the write, so the previous view finds the updated selection when it
                // is shown again.
                MainWindow.BackBreadCrumb(1);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Clears and refills the shared list in place instead of replacing it, so every holder of
        /// that same list instance sees the new selection. All rows checked leaves the list empty.
        /// </summary>
        private void SetCheckedItemsInSourceList()
        {
            switch (this.filterBy)
            {
                case FilterFields.Group:
                    List<BDItem<int>> groups = GetSourceGroups();
                    groups.Clear();
                    groups.AddRange(this.GetCurrentCheckedItems<int>());
                    break;
                case FilterFields.Status:
                    List<BDItem<int>> statuses = GetSourceStatuses();
                    statuses.Clear();
                    statuses.AddRange(this.GetCurrentCheckedItems<int>());
                    break;
                case FilterFields.StatusType:
                    List<BDItem<int>> statusTypes = GetSourceStatusTypes();
                    statusTypes.Clear();
                    statusTypes.AddRange(this.GetCurrentCheckedItems<int>());
                    break;
                case FilterFields.OrganizationLocation:
                    List<BDItem<int>> orgLocations = GetSourceOrganizationLocations();
                    orgLocations.Clear();
                    orgLocations.AddRange(this.GetCurrentCheckedItems<int>());
                    break;
                case FilterFields.StatusLocation:
                    List<BDItem<int>> statusLocations = GetSourceStatusLocations();
                    statusLocations.Clear();
                    statusLocations.AddRange(this.GetCurrentCheckedItems<int>());
                    break;
                case FilterFields.RollCallStatus:
                    var rollCallStatuses = GetSourceRollCallStatuses();
                    rollCallStatuses.Clear();
                    rollCallStatuses.AddRange(this.GetCurrentCheckedItems<bool?>());
                    break;
                case FilterFields.UserType:
                    var sourceUserTypes = GetSourceUserTypes();
                    sourceUserTypes.Clear();
                    sourceUserTypes.AddRange(this.GetCurrentCheckedItems<int>());
                    break;
            }
        }

        /// <summary>
        /// Starts the background load. Loaded can fire again when the control is re-added to the
        /// visual tree, and LoadFilters coalesces overlapping requests.
        /// </summary>
        private void FilterListUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.LoadFilters();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same edge-bounce suppression as the outer grid, applied to the data grid.
        /// </summary>
        private void dgFilters_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void dgFilters_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Panning on the data grid uses the same inherited handler as the outer grid.
            Control_ManipulationDelta(sender, e);
        }

        /// <summary>
        /// Enter applies the filter just like the Set Filter button. Other keys are left unhandled,
        /// and the base handler runs first so any handling it does takes precedence.
        /// </summary>
        protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);

                if (e.Handled)
                    return;

                if (e.Key == System.Windows.Input.Key.Return)
                {
                    btnSetFilter_Click(this, new RoutedEventArgs());
                }
                else
                {
                    return;
                }

                // Marked handled only after Enter, so parent elements do not act on the same key
                // press.
                e.Handled = true;

            }
            catch (Exception ex)
            {
                // Failures here are only traced, never shown to the user.
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        /// <summary>
        /// Stops the data grid from scrolling itself and re-raises the wheel event on its parent,
        /// so an enclosing scroller moves instead. If the parent is null or not a UIElement, the
        /// wheel input is swallowed.
        /// </summary>
        private void dgFilters_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                // A fresh MouseWheel event is needed because the original one has just been marked
                // handled.
                var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var control = ((System.Windows.Controls.Control)sender).Parent as System.Windows.UIElement;
                control?.RaiseEvent(eventArg);
            }
        }
    }
}
