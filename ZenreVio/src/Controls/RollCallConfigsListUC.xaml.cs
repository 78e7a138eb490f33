/*
 * A WPF user control lists active roll call views as selectable profiles in the dgProfiles grid.
 * The view list is fetched on a BackgroundWorker started from Loaded. The grid is filled, sized
 * from the primary screen and given a selection when the worker completes. A request made while
 * the worker is busy only sets loadAgain, so the work repeats instead of running twice at once.
 * Double-click, Done and Return create or reconfigure a roll call and open it under the nearest
 * RollCall ancestor view, while Edit and Custom open other views with this control's args as their
 * parent.
 */
using DAEIOBoard;
using DAEIOBoard.BasicData;
using HelperLibrary;
using ZenreVio.Classes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZenreVio.ControlsEventArgs;
using System.ComponentModel;
using System.Diagnostics;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for RollCallConfigsListUC.xaml
    /// </summary>
    public partial class RollCallConfigsListUC : BaseControl
    {
        /// <summary>
        /// Rebuilt as a new list on each completed load and then set as the grid's ItemsSource.
        /// </summary>
        List<FilterItem<Guid>> profileItems;

        /// <summary>
        /// Set by LoadConfigs when the worker is busy, and read by both the DoWork loop and
        /// RunWorkerCompleted.
        /// </summary>
        bool loadAgain = false;
        /// <summary>
        /// The single loader for this control, disposed in OnShowingNewUserControl when another
        /// control replaces it.
        /// </summary>
        readonly BackgroundWorker bwLoading;

        /// <summary>
        /// Set only from RollCallHeaderControlEventArgs and null otherwise; passed on to
        /// CreateOrReconfigureRollCall and to the Custom view.
        /// </summary>
        Guid? rollCallHeaderSys;
        /// <summary>
        /// Profile to select after a load; when it is null or matches no loaded item, the first row
        /// is selected instead.
        /// </summary>
        Guid? selectRollCallProfile;

        public RollCallConfigsListUC()
        {
            InitializeComponent();

            bwLoading = new BackgroundWorker();
            bwLoading.DoWork += bwLoading_DoWork;
            bwLoading.RunWorkerCompleted += bwLoading_RunWorkerCompleted;
        }

        /// <summary>
        /// The args must not be null, because e.View is read after the type checks. Header args
        /// supply both the header and the profile, while profile args supply the profile only.
        /// </summary>
        public RollCallConfigsListUC(ControlEventArgs e)
            : this()
        {
            ControlEventArgs = e;

            if (e is RollCallHeaderControlEventArgs rce)
            {
                this.rollCallHeaderSys = rce.RollCallHeaderSys;
                this.selectRollCallProfile = rce.RollCallProfileSys;
            }
            else if (e is RollCallProfileControlEventArgs rpc)
            {
                this.selectRollCallProfile = rpc.RollCallProfileSys;
            }

            // Opened from Settings the list only edits profiles: Done and Custom are hidden, and
            // double-click and Return create no roll call.
            if (e.View == Views.RollCallProfiles)
            {
                btnCustom.Visibility = btnDone.Visibility = Visibility.Collapsed;
            }
        }

        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);
            bwLoading.Dispose();
        }

        private void LoadConfigs()
        {
            // Calling RunWorkerAsync on a busy BackgroundWorker throws InvalidOperationException,
            // so the flag records the request instead.
            if (bwLoading.IsBusy)
            {
                loadAgain = true;
                return;
            }

            bwLoading.RunWorkerAsync();
        }

        void bwLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            // The flag is cleared before the query, so a request made during the query causes
            // another pass; only the last pass's result reaches RunWorkerCompleted.
            do
            {
                loadAgain = false;
                e.Result = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallViews>(DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(active: true)).OrderBy(x => x.RollCallViewName).ToList();
            } while (loadAgain);
        }

        void bwLoading_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                FilterItem<Guid> selectedProfileItem = null;

                dgProfiles.Columns[0].Header = "   Roll Call Profiles";

                profileItems = new List<FilterItem<Guid>>();
                if (e.Error == null)
                {
                    // If the result is not the expected list, profileItems stays empty and the
                    // block below still runs and shows an empty grid.
                    if (e.Result is List<BDRollCallViews> rollcallViews)
                    {
                        foreach (BDRollCallViews rollcallView in rollcallViews)
                        {
                            FilterItem<Guid> profileItem = new FilterItem<Guid>
                            {
                                Sys = rollcallView.RollCallViewSys,
                                Name = rollcallView.RollCallViewName,
                            };

                            // This compares a Guid with a Guid?, which is false whenever
                            // selectRollCallProfile is null.
                            if (profileItem.Sys == selectRollCallProfile)
                            {
                                selectedProfileItem = profileItem;
                            }
                            profileItems.Add(profileItem);
                        }
                    }

                    // Invoke runs the block synchronously on the grid's dispatcher thread.
                    dgProfiles.Dispatcher.Invoke(() =>
                    {
                        dgProfiles.ItemsSource = profileItems;
                        // The style is built after ItemsSource is set, so Items.Count inside it is
                        // the count of this load.
                        SetRollCallListStyle();
                        dgProfiles.UpdateLayout();

                        // UpdateLayout just before this applies the new rows, so the scroll viewer
                        // and its scroll bar visibility reflect this load.
                        var scrollViewer = Functions.GetVisualChild<ScrollViewer>(dgProfiles);
                        // Removing the handler before adding it keeps a single subscription across
                        // repeated loads.
                        scrollViewer.RequestBringIntoView -= scrollViewer_RequestBringIntoView;
                        scrollViewer.RequestBringIntoView += scrollViewer_RequestBringIntoView;
                        if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                        {
                            // The 18 is subtracted from the column's current displayed width.
                            dgProfiles.Columns[0].Width = dgProfiles.Columns[0].Width.DisplayValue - 18;
                        }

                        if (selectedProfileItem is object)
                        {
                            dgProfiles.SelectedItem = selectedProfileItem;
                        }
                        else
                        {
                            if (dgProfiles.Items.Count > 0)
                            {
                                dgProfiles.SelectedItem = dgProfiles.Items[0];
                            }
                        }

                        // SelectedIndex stays -1 when the list is empty, which skips scrolling and
                        // focus.
                        if (dgProfiles.SelectedIndex >= 0)
                        {
                            // scroll to the specific item
                            dgProfiles.ScrollIntoView(dgProfiles.SelectedItem);
                            //requesting focus on the row
                            if (dgProfiles.ItemContainerGenerator.ContainerFromIndex(dgProfiles.SelectedIndex) is DataGridRow row)
                            {
                                // ContainerFromIndex returns null for a row that has not been
                                // generated, and in that case no focus move is made.
                                row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            }
                        }

                    });
                }
                else
                {
                    // A failed query leaves the grid's ItemsSource as it was before.
                    AdvMessageBox.Show(e.Error, "Error", AdvMessageBoxIcon.Error);
                }
            }

            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }

            // A request made after DoWork last read loadAgain, but before the worker stopped
            // being busy, only set the flag; it is started here, where IsBusy is already false.
            if (loadAgain)
            {
                LoadConfigs();
            }
        }

        /// <summary>
        /// Marking these requests handled stops the grid's scroll viewer from scrolling in response
        /// to child bring-into-view requests.
        /// </summary>
        private void scrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        private void SetRollCallListStyle()
        {
            // adjust style
            int itemChars = 4;
            double hMargin = SystemParameters.PrimaryScreenWidth / (20 * itemChars);
            double vMargin = hMargin;
            Thickness rowMargin = new Thickness(hMargin, 0, hMargin, 0);

            double borderThickness = vMargin / 4;
            // Only the top and right edges of each cell get a border.
            Thickness rowBorder = new Thickness(0, borderThickness, borderThickness, 0);

            dgProfiles.Margin = new Thickness(borderThickness, 0, 0, borderThickness);
            dgProfiles.Width = SystemParameters.PrimaryScreenWidth - borderThickness;

            double dgHeight = 0.82 * SystemParameters.PrimaryScreenHeight - borderThickness;
            double minRowHeight = 0.1394 * SystemParameters.PrimaryScreenHeight * 0.5;

            // Worked example on a 1920x1080 screen: hMargin is 1920/80 = 24, the border is 6,
            // dgHeight is 885.6 - 6 = 879.6, and minRowHeight is 75.276. With 10 or more items,
            // (Count+1)*81.276 exceeds 879.6. In that case numOfRows is floor(10.82) = 10, and the
            // row height becomes (879.6 - 21)/10 = 85.86, so ten rows fill the grid.
            if ((dgProfiles.Items.Count + 1) * (minRowHeight + borderThickness) > dgHeight)
            {
                double numOfRows = Math.Floor(dgHeight / (minRowHeight + borderThickness));
                minRowHeight = dgHeight - 3.5 * borderThickness;
                minRowHeight = minRowHeight / numOfRows;
            }

            dgProfiles.MinRowHeight = minRowHeight;
            // The header takes the same height as a row.
            dgProfiles.ColumnHeaderHeight = dgProfiles.MinRowHeight;
            dgProfiles.FontSize = DASettings.StatusBoardFontSize;
            dgProfiles.ColumnHeaderHeight = dgProfiles.MinRowHeight;

            // The styles are rebuilt on every load: cells get white top and right borders, and
            // their text wraps, is centered vertically and is inset by rowMargin on both sides.
            var cellStyle = new Style();
            cellStyle.TargetType = typeof(DataGridCell);
            var cellBorder = new Setter(DataGridCell.BorderThicknessProperty, rowBorder);
            cellStyle.Setters.Add(cellBorder);
            cellStyle.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, Brushes.White));

            var cellElementStyle = new Style();
            cellElementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.WrapWithOverflow));
            cellElementStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, rowMargin));
            cellElementStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));

            this.colPrimary.CellStyle = cellStyle;
            this.colPrimary.ElementStyle = cellElementStyle;

        }

        /// <summary>
        /// Only items whose row containers already exist are yielded, so virtualized rows that are
        /// off screen are skipped; a null ItemsSource yields nothing.
        /// </summary>
        public IEnumerable<DataGridRow> GetDataGridRows(DataGrid grid)
        {
            var itemsSource = grid.ItemsSource;
            if (null == itemsSource) yield break;
            foreach (var item in itemsSource)
            {
                var row = grid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (null != row) yield return row;
            }
        }


        private void RollCallConfigsListUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // Exceptions thrown by the query itself arrive in RunWorkerCompleted as e.Error,
                // not in this catch.
                LoadConfigs();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }

        }

        private void dgProfiles_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handling this event stops WPF from moving the window when touch panning reaches the
            // end of the grid.
            e.Handled = true;
        }

        private void dgProfiles_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            Control_ManipulationDelta(sender, e);
        }



        private void dgProfiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // In the Settings profile view a double-click does nothing.
                if (ControlEventArgs.View == Views.RollCallProfiles) return;
                LoadConfig();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Does nothing when no FilterItem&lt;Guid&gt; is selected. The parent chain is walked up
        /// to the nearest RollCall view so the opened roll call returns there. When there is no
        /// such ancestor, this control's own args become the parent.
        /// </summary>
        private void LoadConfig()
        {
            if (dgProfiles.SelectedItem is FilterItem<Guid> filterItem)
            {
                BDRollCallHeaders rollcallheader = Functions.CreateOrReconfigureRollCall(rollCallHeaderSys, filterItem.Sys);

                ControlEventArgs current = this.ControlEventArgs.ParentControlEventArgs;

                while (current != null)
                {
                    if (current.View == Views.RollCall)
                    {
                        break;
                    }

                    current = current.ParentControlEventArgs;
                }

                // The tab name is "SUMMARY" followed by the roll call number in parentheses.
                LoadForm.LoadContainAreaUC(new RollCallHeaderControlEventArgs(Views.OpenRollCall, current ?? this.ControlEventArgs) { RollCallHeaderSys = rollcallheader.RollCallHeaderSys, ItemName = $"SUMMARY ({rollcallheader.RollCallNumber})" });
            }
        }

        private void btnEditRollCallProfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgProfiles.SelectedItem is FilterItem<Guid> filterItem)
                {
                    // Defaults are filled for the profile before the details view opens, and a
                    // non-generic FilterItem copy carries Sys, Name and IsChecked to that view.
                    Functions.FillDefaultRollCallProfileValues(filterItem.Sys);
                    LoadForm.LoadContainAreaUC(new FilterItemControlEventArgs(Views.RollCallConfigDetails, ControlEventArgs) { FilterItem = new FilterItem() { Sys = filterItem.Sys, Name = filterItem.Name, IsChecked = filterItem.IsChecked } });
                }
                else
                {
                    AdvMessageBox.Show("Please select a roll call profile.", "Edit Roll Call Profile", AdvMessageBoxIcon.Info);
                }
            }

            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnCustom_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // rollCallHeaderSys is passed as is and may be null.
                LoadForm.LoadContainAreaUC(new RollCallHeaderControlEventArgs(Views.NewRollCallConfig, ControlEventArgs) { RollCallHeaderSys = this.rollCallHeaderSys });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // In the Settings profile view Done returns without any prompt; the same applies
                // to Return, which calls this handler.
                if (ControlEventArgs.View == Views.RollCallProfiles) return;
                if (dgProfiles.SelectedItem is FilterItem<Guid> filterItem)
                {
                    LoadConfig();
                }
                else
                {
                    AdvMessageBox.Show("Please select a roll call profile.", "Roll Call", AdvMessageBoxIcon.Info);
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The base handler runs first, and a key it marks as handled is ignored here. Only Return
        /// is marked handled, other keys pass on unmarked, and exceptions are written to Trace
        /// rather than shown to the user.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);

                if (e.Handled) return;

                switch (e.Key)
                {
                    case Key.Return:
                        btnDone_Click(this, new RoutedEventArgs());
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
