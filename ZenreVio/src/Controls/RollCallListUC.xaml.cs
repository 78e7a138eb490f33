/*
 * Loads one roll call in the background and shows its members in a touch-scrolled data grid, with
 * name, extension and category filters and the sort arrows shown in the column headers. The key
 * comes from the navigation arguments. A BackgroundWorker reads the header, details and user
 * statuses from the local store, sorts and filters them, and the completion handler binds the
 * result and sizes the rows on the UI thread. The list reloads after every sync. Requests that
 * arrive during a load are folded into a loadAgain flag rather than starting a second worker. The
 * sync subscription and the worker are released when the user navigates away.
 */
using DAEIOBoard;
using DAEIOBoard.BasicData;
using static ZenreVio.EBOfflineData;
using GlobalLibrary;
using HelperLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Data;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for RollCallListUC.xaml
    /// </summary>
    public partial class RollCallListUC : BaseControl
    {
        /// <summary>
        /// Key of the roll call header to show; it stays null when the navigation arguments carry
        /// no header, and the queries then run with null.
        /// </summary>
        private Guid? rollcallHeaderSys;
        /// <summary>
        /// Every current detail row of the roll call, with UserStatus attached where one matched,
        /// sorted by name.
        /// </summary>
        private List<BDRollCallDetails> rcDetails = new List<BDRollCallDetails>();
        /// <summary>
        /// Rows that passed the current filters; the grid is bound to this list, and each load
        /// replaces it with a new instance.
        /// </summary>
        private List<BDRollCallDetails> rcFilteredDetails = new List<BDRollCallDetails>();
        private BDRollCallHeaders rcHeader;
        private readonly BackgroundWorker bwLoading;
        /// <summary>
        /// Set when a load is requested while the worker is busy, so the worker or its completion
        /// handler runs one more pass.
        /// </summary>
        private bool loadAgain;
        /// <summary>
        /// Font size from the roll call view profile, or StatusBoardFontSize when the profile gives
        /// none.
        /// </summary>
        private int? rcFontSize;
        private string rcForegroundColor;
        /// <summary>
        /// True until the first styling pass, which builds the header style and makes the grid
        /// visible.
        /// </summary>
        private bool firstLoad = true;

        public RollCallListUC()
        {
            InitializeComponent();

            bwLoading = new BackgroundWorker();
            bwLoading.DoWork += bwLoading_DoWork;
            bwLoading.RunWorkerCompleted += bwLoading_RunWorkerCompleted;

            // Every finished sync triggers a reload; the handler is removed in
            // OnShowingNewUserControl.
            DAEIOBoard.DACommon.CurrentObject.SyncEngine.SynchronizationCompleted += SyncEngine_SynchronizationCompleted;

            // Set to Collapse so ScrollViewer can look right on load.
            this.Dispatcher.Invoke(() =>
            {
                // Hidden until SetRollCallListStyle runs for the first time, so rows aren't drawn
                // before they are sized.
                dgRollCallList.Visibility = Visibility.Collapsed;
            });
        }

        public RollCallListUC(ControlEventArgs e) : this()
        {
            // The filter button is shown in the breadcrumb bar for this screen.
            e.BreadCrumbSettings.FilterVisible = true;
            // The camera window stays open on this screen (MusterPip.CloseIfUserMovedToOtherScreen).
            e.BreadCrumbSettings.CameraIconVisible = true;
            // Kept so the completion handler can tell whether this screen is still the last
            // breadcrumb.
            ControlEventArgs = e;

            // Only header arguments start a load here; with other arguments the first load comes
            // from a sync.
            if (e is RollCallHeaderControlEventArgs rollCallArgs)
            {
                rollcallHeaderSys = rollCallArgs.RollCallHeaderSys;

                LoadRollCall();
            }
        }

        /// <summary>
        /// Raised by the sync engine; the reload is marshalled to the UI thread, so the worker is
        /// started there and its completion handler runs on that thread too.
        /// </summary>
        private void SyncEngine_SynchronizationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(LoadRollCall);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ExceptionEx.ToStringRecursive(ex));
            }
        }

        /// <summary>
        /// Starts the worker, or only records a pending request when a load is already running, so
        /// loads never overlap.
        /// </summary>
        private void LoadRollCall()
        {
            if (bwLoading.IsBusy)
            {
                loadAgain = true;
            }
            else
            {
                bwLoading.RunWorkerAsync();
            }
        }

        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);

            // Without this the sync engine would still reference this control and keep reloading
            // it after it has left the screen.
            DAEIOBoard.DACommon.CurrentObject.SyncEngine.SynchronizationCompleted -= SyncEngine_SynchronizationCompleted;
            bwLoading.Dispose();
        }

        /// <summary>
        /// Runs on a worker thread and only fills fields; it doesn't touch the grid, apart from the
        /// dispatched header clean-up in FilterRollCallDetails. It repeats while loadAgain was set
        /// during a pass, so a request made mid-load is served by another full read.
        /// </summary>
        private void bwLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            do
            {
                BDRollCallViews rollCallView = null;
                // Cleared before reading, so a request arriving during this pass sets it again and
                // causes another pass.
                loadAgain = false;

                // If the user journeyed from home screen to another list back to home without the json being reloaded
                if (DASettings.DefaultRollCallProfile != null)
                {
                    // The default profile wins; if it is set but its query returns nothing, the
                    // last used profile is not tried.
                    rollCallView = DACommon.CurrentObject.DALocal.LoadSQL(
                                DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(DASettings.DefaultRollCallProfile))?.FirstOrDefault();
                }

                if (DASettings.DefaultRollCallProfile == null &&
                   DASettings.LastUsedRollCallProfile != null)
                {
                    rollCallView = DACommon.CurrentObject.DALocal.LoadSQL(
                       DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(DASettings.LastUsedRollCallProfile))?.FirstOrDefault();
                }

                if (rollCallView != null)
                {
                    rcFontSize = rollCallView.FontSize;
                }

                // With no view, or a view without a size, the size from an earlier pass is kept if
                // there is one, otherwise the status board size.
                if (rcFontSize == null)
                {
                    rcFontSize = DASettings.StatusBoardFontSize;
                }

                rcHeader = DACommon.CurrentObject.DALocal.LoadSQL(
                    DACommon.CurrentObject.DALocal.GetRollCallHeadersQuery(rollcallHeaderSys))?.FirstOrDefault();

                rcDetails = DACommon.CurrentObject.DALocal.LoadSQL(
                    DACommon.CurrentObject.DALocal.GetRollCallDetailsQuery(rollCallHeaderSys: rollcallHeaderSys, currentValue: true));

                // Attaches each user status to the detail with the same contact; details without a
                // match get no status from this loop and are left out by the filter.
                foreach (BDUsersStatuses userStatus in DACommon.CurrentObject.DALocal.LoadSQL(
                    DACommon.CurrentObject.DALocal.GetUsersStatusesQuery(rollCallHeaderSys: rollcallHeaderSys)))
                {
                    BDRollCallDetails rollCallDetail = rcDetails.FirstOrDefault(x => x.ContactSys == userStatus.ContactSys);

                    if (rollCallDetail != null)
                    {
                        rollCallDetail.UserStatus = userStatus;
                    }
                }

                // Sorts by first then last name only when the header asks for it; with no header
                // or any other mode it sorts by last then first name. A missing status sorts as an
                // empty name, so it comes first.
                if (rcHeader != null && rcHeader.SortOrderMode == UserNameSortOrderModes.FirstNameLastName)
                {
                    rcDetails = rcDetails.OrderBy(x => x.UserStatus != null ? x.UserStatus.FirstName : "").
                        ThenBy(x => x.UserStatus != null ? x.UserStatus.LastName : "").ToList();
                }
                else
                {
                    rcDetails = rcDetails.OrderBy(x => x.UserStatus != null ? x.UserStatus.LastName : "").
                        ThenBy(x => x.UserStatus != null ? x.UserStatus.FirstName : "").ToList();
                }

                FilterRollCallDetails();

            } while (loadAgain);
        }

        /// <summary>
        /// Rebuilds rcFilteredDetails from rcDetails. A row is kept only if it has a status and
        /// passes every filter. An empty filter list means no restriction for that category. A
        /// non-empty one needs any matching entry, so entries in one category are ORed and the
        /// categories are ANDed.
        /// </summary>
        private void FilterRollCallDetails ()
        {
            // Empty or missing details give an empty list, so the grid is cleared rather than kept
            // stale.
            if (rcDetails == null || rcDetails.Count == 0)
            {
                rcFilteredDetails = new List<BDRollCallDetails>();
                return;
            }

            // The name filter is lower-cased and split on spaces and commas. For example "ann,
            // lee" gives ["ann","lee"]: each part must appear in the first or last name, so "Anna
            // Leeds" passes and "Anna Smith" does not.
            string[] filterNames = (RollCallUsersListFilterValues.Name ?? "").ToLower().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Remove the sort direction arrow
            try
            {
                // Headers belong to the UI thread, so the worker blocks here until the arrows are
                // removed; the rebuilt list is in name order again, not in the order of the old
                // column sort.
                this.Dispatcher.Invoke(clearSortIdentifiers);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ExceptionEx.ToStringRecursive(ex));
            }

            // A new list is built on each pass, so the list the grid is bound to is never changed
            // from this worker thread.
            rcFilteredDetails = new List<BDRollCallDetails>();

            // Each detail runs through the checks below in turn, and the first one it fails skips
            // it.
            foreach (BDRollCallDetails detail in rcDetails)
            {
                if (detail.UserStatus != null)
                {
                    // Name Filter
                    if (!(filterNames.Length == 0 ||
                        filterNames.All(x => (detail.UserStatus.FirstName ?? "").ToLower().Contains(x) || (detail.UserStatus.LastName ?? "").ToLower().Contains(x))))
                    {
                        continue;
                    }

                    // Exchange filter
                    if (!string.IsNullOrWhiteSpace(RollCallUsersListFilterValues.Ext))
                    {
                        // Extension matching is a case-sensitive substring test, unlike the name
                        // filter.
                        if (!(detail.UserStatus.Ext ?? "").Contains(RollCallUsersListFilterValues.Ext))
                        {
                            continue;
                        }
                    }

                    // Status filter
                    if (!(RollCallUsersListFilterValues.Statuses.Count <= 0 ||
                        RollCallUsersListFilterValues.Statuses.Any(x => x.Sys == detail.UserStatus.StatusSys)))
                    {
                        continue;
                    }

                    // StatusType filter
                    if (!(RollCallUsersListFilterValues.StatusTypes.Count <= 0 ||
                        RollCallUsersListFilterValues.StatusTypes.Any(x => x.Sys == detail.UserStatus.StatusTypeSys)))
                    {
                        continue;
                    }

                    // Location filter
                    if (!(RollCallUsersListFilterValues.StatusLocations.Count <= 0 ||
                        RollCallUsersListFilterValues.StatusLocations.Any(x => x.Sys == detail.UserStatus.LocationSys)))
                    {
                        continue;
                    }

                    // OrganizationLocation filter
                    if (!(RollCallUsersListFilterValues.OrganizationLocations.Count <= 0 ||
                        RollCallUsersListFilterValues.OrganizationLocations.Any(x => x.Sys == detail.UserStatus.OrganizationLocationSys)))
                    {
                        continue;
                    }

                    // Group filter
                    if (!(RollCallUsersListFilterValues.Groups.Count <= 0 ||
                        RollCallUsersListFilterValues.Groups.Any(x => detail.UserStatus.GroupSysCollection.Contains(x.Sys))))
                    {
                        continue;
                    }

                    // UserType filter
                    if (!(RollCallUsersListFilterValues.UserTypes.Count <= 0 ||
                        RollCallUsersListFilterValues.UserTypes.Any(x => x.Sys == detail.UserStatus.UserTypeSys)))
                    {
                        continue;
                    }

                    // RollCallStatus filter
                    if (!(RollCallUsersListFilterValues.RollCallStatuses.Count <= 0 ||
                        RollCallUsersListFilterValues.RollCallStatuses.Any(x => x.Sys == detail.UserStatus.RollCallValue)))
                    {
                        continue;
                    }

                    // If we got this far, we passed all the filters and can add it.
                    rcFilteredDetails.Add(detail);
                }
            }
        }

        /// <summary>
        /// Runs after the worker on the thread that started it, so grid properties can be set here.
        /// An exception is shown in a message box, and a pending reload is still started
        /// afterwards.
        /// </summary>
        private void bwLoading_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    // A missing header sends the app to the main options, but only when this
                    // screen is the last breadcrumb, so an older instance still reloading doesn't
                    // navigate away from a newer screen.
                    if (rcHeader == null && ControlEventArgs == MainWindow.BreadCrumbItems.LastOrDefault())
                    {
                        // Only the last loaded form should be able to bump to home.
                        LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.MainOptions));
                    }
                    else if (rcHeader != null)
                    {
                        if (rcFontSize != null)
                        {
                            dgRollCallList.FontSize = rcFontSize.Value;
                        }

                        if (!string.IsNullOrWhiteSpace(rcForegroundColor))
                        {
                            dgRollCallList.Foreground = new SolidColorBrush(Functions.ConvertToColor(rcForegroundColor));
                        }

                        // Row heights depend on rcFilteredDetails, so styling runs after the load
                        // and before rebinding.
                        SetRollCallListStyle();

                        // The name column binds to the full-name property that matches the
                        // header's sort mode. The summary is built from the full detail list, not
                        // the filtered one, and is stored on the arguments as helper info.
                        colName.Binding = new Binding(rcHeader.SortOrderMode == UserNameSortOrderModes.FirstNameLastName ? "UserStatus.FirstNameLastName" : "UserStatus.LastNameFirstName"); txtSummary.Text = Functions.GenerateRollCallSummary(rcHeader, rcDetails);
                        ControlEventArgs.HelperInfo = txtSummary.Text;
                        // ItemsSource is cleared first to force the grid to rebind and show the new
                        // rows.
                        dgRollCallList.ItemsSource = null;
                        dgRollCallList.ItemsSource = rcFilteredDetails;
                        // Forces layout so the grid's visual tree, including its ScrollViewer,
                        // exists before it is searched below.
                        dgRollCallList.UpdateLayout();

                        ScrollViewer sv = Functions.GetVisualChild<ScrollViewer>(dgRollCallList);
                        if (sv != null)
                        {
                            // Removing before adding keeps exactly one subscription, since this
                            // runs on every load and in the Loaded handler.
                            sv.RequestBringIntoView -= scrollViewer_RequestBringIntoView;
                            sv.RequestBringIntoView += scrollViewer_RequestBringIntoView;
                        }
                    }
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

            // A request made after DoWork last read loadAgain, but before the worker stopped
            // being busy, only set the flag; it is started here, where IsBusy is already false.
            if (loadAgain)
            {
                LoadRollCall();
            }
        }

        /// <summary>
        /// Marking the request handled stops the ScrollViewer from scrolling a focused or selected
        /// row into view on its own.
        /// </summary>
        private void scrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // kill the event so wpf never get it.
            e.Handled = true;
        }

        /// <summary>
        /// Sizes the grid from the primary screen width and the user control height, fits the rows
        /// into the available height, and applies the cell and header styles.
        /// </summary>
        private void SetRollCallListStyle()
        {
            int colCount = 4; //Fixed column
            // With a 1920-pixel screen: width = 1920 / 80 = 24, used as the left and right cell
            // text margin, and dgMargin = 6, used as the grid margin and cell border thickness.
            double width = SystemParameters.PrimaryScreenWidth / (20 * colCount);
            Thickness margin = new Thickness(width, 0, width, 0);
            double dgMargin = width / 4;
            Thickness borderThickness = new Thickness(0, dgMargin, dgMargin, 0);
            dgRollCallList.Margin = new Thickness(dgMargin, 0, 0, dgMargin);
            dgRollCallList.Width = SystemParameters.PrimaryScreenWidth - dgMargin;

            // With UserControlHeight 800: gridHeight = 700 − 6 = 694, the preferred row height is
            // 694 / 6 ≈ 115.7 and the minimum ≈ 69.4.
            double gridHeight = MainWindow.UserControlHeight * 0.875;
            gridHeight -= dgMargin;
            double dgUserRcNameRowHeight = (1d / 6) * gridHeight;
            double dgUserRcNameMinRowHeight = 0.6 * dgUserRcNameRowHeight;
            dgRollCallList.MinRowHeight = dgUserRcNameMinRowHeight;

            // Forcing the dg row heigh to fit within window
            int rowCount = rcFilteredDetails.Count + 1; //1 for headerrow
            // If even minimum rows plus borders don't fit, the height becomes a whole fraction of
            // the space and the grid scrolls. With the numbers above, 10 rows need 10 × 75.4 − 6 =
            // 748 > 694, so floor(694 / 75.4) = 9 and each row is 694 / 9 ≈ 77.1.
            if ((rowCount * (dgUserRcNameMinRowHeight + dgMargin)) - dgMargin > gridHeight)
            {
                int tweakedRowCount = (int)Math.Floor(gridHeight / (dgUserRcNameMinRowHeight + dgMargin));
                dgUserRcNameRowHeight = gridHeight / tweakedRowCount;
            }
            else if ((rowCount * dgUserRcNameRowHeight) > gridHeight)
            {
                dgUserRcNameRowHeight = gridHeight / rowCount;
            }
            dgRollCallList.RowHeight = dgUserRcNameRowHeight;
            // Header height follows the row height, but never drops below the minimum row height.
            dgRollCallList.ColumnHeaderHeight = Math.Max(dgRollCallList.MinRowHeight, dgRollCallList.RowHeight);

            // This runs after the view font size was applied, so it keeps that size and falls back
            // to StatusBoardFontSize only when none is set.
            dgRollCallList.FontSize = rcFontSize ?? DASettings.StatusBoardFontSize;

            // A fresh cell style is built on every call and shared by the three text columns:
            // right and top borders in white, which separate the cells.
            Style cellStyle = new Style()
            {
                TargetType = typeof(DataGridCell),
            };
            Setter cellBorderThickness = new Setter(BorderThicknessProperty, borderThickness);
            cellStyle.Setters.Add(cellBorderThickness);
            cellStyle.Setters.Add(new Setter(BorderBrushProperty, Brushes.White));

            Style cellElementStyle = new Style();
            // Text wraps inside the cell and is centred vertically, with the side margin computed
            // above.
            cellElementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.WrapWithOverflow));
            cellElementStyle.Setters.Add(new Setter(MarginProperty, margin));
            cellElementStyle.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));
            cellElementStyle.Setters.Add(new Setter(FontFamilyProperty, Application.Current.FindResource("MontserratReg") as FontFamily));

            //Setting the col styles with border and margin
            colName.CellStyle = cellStyle;
            colDateReturning.CellStyle = cellStyle;
            colLastUpdate.CellStyle = cellStyle;
            colName.ElementStyle = cellElementStyle;
            colDateReturning.ElementStyle = cellElementStyle;
            colLastUpdate.ElementStyle = cellElementStyle;

            // The header style and the border setters on the status columns are added only once,
            // so repeat loads don't stack setters onto the existing styles.
            if (firstLoad)
            {
                firstLoad = false;

                var headerCellStyle = new Style();
                headerCellStyle.Setters.Add(cellBorderThickness);
                headerCellStyle.Setters.Add(new Setter(BorderBrushProperty, Brushes.White));
                headerCellStyle.Setters.Add(new Setter(ForegroundProperty, Brushes.White));
                headerCellStyle.Setters.Add(new Setter(FontFamilyProperty, Application.Current.FindResource("OpenSansBold") as FontFamily));
                // Header cells get white text on a fixed background color.
                headerCellStyle.Setters.Add(new Setter(BackgroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#184377"))));

                dgRollCallList.ColumnHeaderStyle = headerCellStyle;
                colStatus.CellStyle.Setters.Add(new Setter(BorderThicknessProperty, borderThickness));
                colMusterStatus.CellStyle.Setters.Add(new Setter(BorderThicknessProperty, borderThickness));

                // Shows the grid that the constructor collapsed, now that it has its sizes.
                dgRollCallList.Visibility = Visibility.Visible;
                dgRollCallList.Focus();
            }
        }

        /// <summary>
        /// Opens the contact info screen for the tapped row, passing the header, that detail and
        /// its name in the header's sort order. AddedItems is empty when the selection is only
        /// cleared, and that case does nothing.
        /// </summary>
        private void dgRollCallList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count == 0)
                {
                    return;
                }

                BDRollCallDetails rollCallDetail = e.AddedItems[0] as BDRollCallDetails;

                LoadForm.LoadContainAreaUC(new RollCallDataControlEventArgs(Views.ContactInfo, ControlEventArgs)
                {
                    Header = rcHeader,
                    Details = { rollCallDetail },
                    ItemName = rollCallDetail.UserStatus.FormatFullName(rcHeader.SortOrderMode),
                });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the filter screen and passes the current summary text along.
        /// </summary>
        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                LoadForm.LoadContainAreaUC(new RollCallSummaryControlEventArgs(Views.RollCallListFilter, ControlEventArgs) { Summary = txtSummary.Text });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void dgRollCallList_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handling this suppresses the window movement WPF shows when touch panning reaches
            // the end of the list.
            e.Handled = true;
        }

        private void dgRollCallList_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Touch panning is handled by the shared base control logic.
            Control_ManipulationDelta(sender, e);
        }

        /// <summary>
        /// Hooks the ScrollViewer once the control is in the visual tree; the completion handler
        /// does the same after each rebind.
        /// </summary>
        private void RollCallListUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ScrollViewer sv = Functions.GetVisualChild<ScrollViewer>(dgRollCallList);
                if (sv != null)
                {
                    sv.RequestBringIntoView -= scrollViewer_RequestBringIntoView;
                    sv.RequestBringIntoView += scrollViewer_RequestBringIntoView;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Toggles an arrow on the clicked header: with no up arrow it gets one, and with one it
        /// gets a down arrow. For example "Name" becomes "Name ▴", and the next click gives "Name
        /// ▾". The text is padded to at least five characters before the arrow is added. The other
        /// headers are then cleared.
        /// </summary>
        private void dgRollCallList_Sorting(object sender, DataGridSortingEventArgs e)
        {
            string ascending = "\u25b4";
            string descending = "\u25be";

            // Headers with no text are left without an arrow, but the clean-up below still runs.
            if (!string.IsNullOrWhiteSpace(e.Column.Header.ToString()))
            {
                string header = e.Column.Header.ToString();

                // if already an up arrow set it down
                if (header.Contains(ascending))
                {
                    header = header.Replace(ascending, "");
                    header = header.Replace(descending, "");
                    e.Column.Header = header.PadRight(5) + descending;
                }
                // if already down arrow set it up
                else
                {
                    header = header.Replace(ascending, "");
                    header = header.Replace(descending, "");
                    e.Column.Header = header.PadRight(5) + ascending;
                }
            }

            clearSortIdentifiers(e.Column.Header.ToString()); // Sort direction arrow.
        }

        // Clear sort direction arrow from column headers.
        private void clearSortIdentifiers()
        {
            string ascending = "\u25b4";
            string descending = "\u25be";

            foreach (DataGridColumn col in dgRollCallList.Columns)
            {
                if (!string.IsNullOrWhiteSpace(col.Header.ToString()))
                {
                    string header = col.Header.ToString();
                    col.Header = header.Replace(ascending, "").Replace(descending, "").TrimEnd();
                }
            }
        }

        // Overloaded
        // Clear sort direction arrow from column headers.
        private void clearSortIdentifiers(string sortedColumnHeader = "")
        {
            string ascending = "\u25b4";
            string descending = "\u25be";

            foreach (DataGridColumn col in dgRollCallList.Columns)
            {
                if (!string.IsNullOrWhiteSpace(col.Header.ToString()))
                {
                    string header = col.Header.ToString();

                    // A null argument clears all headers, and the default empty string does too,
                    // since no non-blank header is contained in it.
                    if (sortedColumnHeader == null || !sortedColumnHeader.Contains(header))
                    {
                        col.Header = header.Replace(ascending, "").Replace(descending, "").TrimEnd();
                    }
                }
            }
        }
    }
}
