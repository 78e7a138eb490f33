/*
 * Shows a roll call as a grid of coloured name cells with counters for present, not present and
 * unknown people, and opens a person's roll call profile when a cell is clicked. LoadData starts a
 * BackgroundWorker, or only sets loadAgain when one is already running. DoWork loads the newest
 * active roll call header, the view and its filters, and the filtered user statuses into
 * dtUserStatus. RunWorkerCompleted then applies the view settings and calls LoadCollectionData,
 * which calls ShowMiniView to hide or group mustered rows, size rows and columns, and pack users
 * into a wide table with four columns per slot. dtUserStatus, switchDGView and the three counters
 * are shared between these steps, and the worker writes dtUserStatus before the completion handler
 * reads it.
 */
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.ControlsEventArgs;
using ZenreVio.Classes;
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
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Reflection.Emit;
using EioboardAppUtilityService;
using System.Diagnostics.Eventing.Reader;
using System.Linq.Expressions;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for RollCallMiniViewUC.xaml
    /// </summary>
    public partial class RollCallMiniViewUC : BaseControl
    {
        /// <summary>
        /// Written by DoWork on the worker thread and read on the UI thread only after the worker
        /// completes; null when the status query returned no table. ShowMiniView deletes rows from
        /// this same table when hiding mustered people.
        /// </summary>
        private DataTable dtUserStatus;
        /// <summary>
        /// Stays true until the first load completes without error. While it is true, LoadData
        /// forces a full column rebuild and LoadCollectionData scrolls to the top.
        /// </summary>
        private bool firstRefresh = true;
        /// <summary>
        /// Comes from the event args or is loaded once in DoWork. It supplies the filter group,
        /// user-type legend, column count, font size and name sort order.
        /// </summary>
        private BDRollCallViews rcView;
        /// <summary>
        /// Loaded once in DoWork; later loads reuse it because of the null test. ToList never
        /// returns null, so an empty result is cached too.
        /// </summary>
        private List<BDRollCallViewFilters> rcViewFilters;
        /// <summary>
        /// The default includes all three user types. DoWork replaces it with the view's mode when
        /// a view exists and passes it to the status query as an int.
        /// </summary>
        private UserTypeBitLegendModes userTypeBitLegend = UserTypeBitLegendModes.Staff | UserTypeBitLegendModes.Visitor | UserTypeBitLegendModes.Patient;
        /// <summary>
        /// When true, ShowMiniView clears the grid and rebuilds its columns; otherwise it only
        /// replaces the rows, relying on the existing column bindings. LoadCollectionData resets it
        /// to false after each draw.
        /// </summary>
        private bool switchDGView = false;
        private int? filterGroupSys = null;
        /// <summary>
        /// Cleared at the start of every LoadCollectionData, and filled with the visible name
        /// columns each time the columns are rebuilt.
        /// </summary>
        private List<DataGridTextColumn> autoSizeColumns = new List<DataGridTextColumn>();
        private readonly BackgroundWorker bwLoading; // Do not dispose in method scope.
        /// <summary>
        /// Set by LoadData while a load is running. DoWork loops while it is set, and the
        /// completion handler checks it once more.
        /// </summary>
        private bool loadAgain;
        /// <summary>
        /// Number of user slots per grid row, taken from rcView.MaxNumOfColumns; the row and width
        /// arithmetic in ShowMiniView divides by it.
        /// </summary>
        private int numOfColumnsInMiniView = 1;
        /// <summary>
        /// Set to true whenever ShowMiniView hides mustered rows. The first draw after hiding is
        /// turned off uses it to force one column rebuild.
        /// </summary>
        private bool stateChangedHideMustered = false;
        /// <summary>
        /// Reset to zero at the start of each ShowMiniView. Rows removed by hiding are counted
        /// there, and rows that are shown are counted in CopyUserValues.
        /// </summary>
        private int numUnknown;
        private int numNotPresent;
        private int numPresent;

        /// <summary>
        /// Hex colour strings are written into each slot's fourth column and bound to the cell
        /// Foreground through StatusCodeConverter; the second one marks users whose group changed.
        /// </summary>
        private string rowFontColor = "FFFFFF";
        private string rowGroupChangedFontColor = "FFFF33";
        /// <summary>
        /// Replaced by the view's FontSize, which falls back to 12 when null. It is applied to the
        /// grid only when the columns are rebuilt.
        /// </summary>
        private int rowFontSize = 12;

        /// <summary>
        /// Static, so the value outlives this control instance. It is saved in
        /// dgStatusBoard_Unloaded and restored when the user navigates back from contact info.
        /// </summary>
        private static double gridLastVerticalOffset;

        /// <summary>
        /// Wires the worker and the display-settings handler once per instance;
        /// OnShowingNewUserControl removes them.
        /// </summary>
        public RollCallMiniViewUC()
        {
            InitializeComponent();
            bwLoading = new BackgroundWorker();
            bwLoading.DoWork += new DoWorkEventHandler(bwLoading_DoWork);
            bwLoading.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwLoading_RunWorkerCompleted);
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            // Clears the status board filter values held on the static EBOfflineData, so each new
            // board starts without filters.
            EBOfflineData.StatusBoardFilterValues.Clear();
            // An initial minimum row height of 17% of the control height; ShowMiniView later
            // replaces it with its own value.
            dgStatusBoard.MinRowHeight = 0.17 * MainWindow.UserControlHeight;
            // Stats border thickness is 1/120 of the primary screen width; for example, 1920 px
            // gives 16 px for every stats border row and column.
            var borderWidth = new GridLength(SystemParameters.PrimaryScreenWidth / 120, GridUnitType.Pixel);
            StatsBorderRow0.Height = StatsBorderRow1.Height = borderWidth;
            StatsBorderCol0.Width = StatsBorderCol1.Width = StatsBorderCol2.Width = StatsBorderCol3.Width = borderWidth;
            stateChangedHideMustered = DASettings.RollCallHideMustered;
        }

        public RollCallMiniViewUC(ControlEventArgs e) : this()
        {
            // The board's tools: search and "Find Person/People" (filter), the hide/group-by
            // mustered check boxes, and the camera window that musters by face or barcode.
            e.BreadCrumbSettings.SearchVisible = e.BreadCrumbSettings.FilterVisible = true;
            e.BreadCrumbSettings.MusterCheckBoxesVisible = e.BreadCrumbSettings.CameraIconVisible = true;
            ControlEventArgs = e;
            // When a view is supplied here, DoWork keeps it and does not load the default
            // profile's view.
            if (e is RollCallViewControlEventArgs)
            {
                rcView = ((RollCallViewControlEventArgs)e).RollCallView;
            }
        }

        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);
            // SystemEvents is static and would keep this control alive and reloading after it is
            // replaced, so the handler is removed here.
            SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
            // Called after the handler is removed, so a display change can no longer start a load
            // on this worker.
            bwLoading.Dispose();
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // LoadData only sets loadAgain while a load is running, where RunWorkerAsync would throw.
            this.LoadData();
        }

        /// <summary>
        /// Runs on a thread-pool thread. loadAgain is cleared at the top of each pass, so any
        /// number of requests made during one pass cause exactly one more pass rather than one pass
        /// each.
        /// </summary>
        private void bwLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            do
            {
                loadAgain = false;

                // The query is ordered by DateCreated descending and FirstOrDefault takes the
                // first row, so the newest active header is used; the result is null when there is
                // none.
                var rollCallHeader = (from x in DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallHeaders>(
                                    DACommon.CurrentObject.DALocal.GetLastActiveRollCallHeadersQuery(null, null, null, null, null, false, true, null, null, null, null, 1, "DateCreated DESC")) select x).FirstOrDefault();
                if (rollCallHeader == null)
                {
                    // With no active roll call, one is created from the default profile. The
                    // header is needed below for its SortOrderMode.
                    var profileSys = DASettings.DefaultRollCallProfile;
                    rollCallHeader = Functions.CreateOrReconfigureRollCall(null, profileSys);
                }

                // Loads the default profile's view only when neither the constructor nor an
                // earlier pass set one.
                if (rcView == null)
                    this.rcView = (from x in DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallViews>(
                                        DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(DASettings.DefaultRollCallProfile,
                                                                                            null,
                                                                                            null,
                                                                                            true,
                                                                                            null,
                                                                                            null,
                                                                                            null,
                                                                                            null)) select x).FirstOrDefault();

                 // Filters are always taken from the default profile, not from rcView.
                 if (rcViewFilters == null)
                    this.rcViewFilters = (from x in DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallViewFilters>(
                                                            DACommon.CurrentObject.DALocal.GetRollCallViewFiltersQuery(null,
                                                                                                                        DASettings.DefaultRollCallProfile,
                                                                                                                        null,
                                                                                                                        null)) select x).ToList();

                 // Without a view, filterGroupSys stays null and the legend keeps its previous
                 // value, which is all three user types on the first load.
                 if (rcView != null)
                 {
                     filterGroupSys = rcView.FilterGroupSys;   // Filter Group
                     userTypeBitLegend = rcView.UserTypeBitLegendMode;
                 }

                // Each filter's EntitySys is split by filter type into a separate list; a type
                // with no filters gives an empty list.
                var statusLocationSyss = (from x in rcViewFilters where x.RollCallFilterType == RollCallFilterTypes.StatusLocation select x.EntitySys).ToList();
                var statusSyss = (from x in rcViewFilters where x.RollCallFilterType == RollCallFilterTypes.Status select x.EntitySys).ToList();
                var statusTypeSyss = (from x in rcViewFilters where x.RollCallFilterType == RollCallFilterTypes.StatusType select x.EntitySys).ToList();
                // The name sort order comes from the roll call header, while CopyUserValues
                // formats the displayed names using the view's sort order.
                var sortOrder = Global.FormatUserNameSortOrderColumns(rollCallHeader.SortOrderMode);

                int userTypeBitLegendValue = (int)userTypeBitLegend;
                var userLocationSyss = (from x in rcViewFilters where x.RollCallFilterType == RollCallFilterTypes.UserLocation select x.EntitySys).ToList();

                var ds = DACommon.CurrentObject.DALocal.LoadSQL(
                    DACommon.CurrentObject.DALocal.GetUsersStatusesQuery(null, null, null,
                                                                            statusLocationSyss, statusSyss, statusTypeSyss,
                                                                            null, null, null, null, null, null, null, null,
                                                                            sortOrder, null, userTypeBitLegendValue, userLocationSyss, null)
                    );
                // Only the first table of the result is used; a null DataSet or one with no tables
                // leaves dtUserStatus null.
                dtUserStatus = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;

                // Applied to dtUserStatus in place, before the completion handler reads it.
                if (filterGroupSys.HasValue && dtUserStatus != null)
                    Functions.FilterUsersStatusesByGroups(dtUserStatus, filterGroupSys.Value);

            }
            while (loadAgain);
        }

        /// <summary>
        /// Runs on the UI thread that started the worker. When DoWork threw, the exception arrives
        /// in e.Error and is shown, and firstRefresh stays true, so the next load rebuilds the
        /// columns.
        /// </summary>
        private void bwLoading_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    // Must run before LoadCollectionData so the column count and font size from
                    // the view are current when the grid is laid out.
                    this.LoadViewData();
                    // Passes false so the row height is not adjusted inside ShowMiniView; it is
                    // adjusted once on the next line.
                    this.LoadCollectionData(false);
                    dgStatusBoard.AdjustGridRowsHeight(GridRowsHeightOptions.RowHeightAndFont);
                    firstRefresh = false;
                }
                else
                    AdvMessageBox.Show(e.Error, "Error", AdvMessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }

            // A request made after DoWork last read loadAgain, but before the worker stopped
            // being busy, only set the flag; it is started here, where IsBusy is already false.
            if (this.loadAgain)
            {
                this.LoadData();
            }
        }

        private void LoadViewData()
        {
            if (rcView != null)
            {
                numOfColumnsInMiniView = rcView.MaxNumOfColumns;
                // FontSize is nullable; a null value falls back to 12.
                rowFontSize = rcView.FontSize ?? 12;
            }
        }

        public void LoadData(bool switchView = false)
        {
            // Set before the busy check, so a request made during a load still makes the pending
            // pass rebuild the columns.
            this.switchDGView = switchView || firstRefresh;

            if (bwLoading.IsBusy)
            {
                this.loadAgain = true;
                return;
            }
            // Only reached when no load is running; RunWorkerAsync on a busy worker throws.
            this.bwLoading.RunWorkerAsync();
        }

        private void LoadCollectionData(bool adjustGridRowsHeight = true)
        {
            try
            {
                autoSizeColumns.Clear();

                int width = 518;
                // ShowMiniView replaces this width with the primary screen width.
                ShowMiniView(dtUserStatus, width, adjustGridRowsHeight);

                // Removing the handler before adding it keeps exactly one subscription across
                // repeated loads.
                dgStatusBoard.CurrentCellChanged -= new EventHandler<EventArgs>(dgStatusBoard_CurrentCellChanged);
                dgStatusBoard.CurrentCellChanged += new EventHandler<EventArgs>(dgStatusBoard_CurrentCellChanged);

                dgStatusBoard.SelectionChanged -= new SelectionChangedEventHandler(dgStatusBoard_SelectionChanged);
                // Forces layout so that the grid's template, and with it the ScrollViewer, exists
                // before the search below.
                dgStatusBoard.UpdateLayout();
                var sv = Functions.GetVisualChild<ScrollViewer>(dgStatusBoard);
                // Detach-then-attach keeps a single RequestBringIntoView handler across loads.
                sv.RequestBringIntoView -= scrollViewer_RequestBringIntoView;
                sv.RequestBringIntoView += scrollViewer_RequestBringIntoView;
                if (firstRefresh && sv != null)
                    sv.ScrollToTop();
                // When returning from contact info, restores the scroll position saved in
                // dgStatusBoard_Unloaded.
                if (gridLastVerticalOffset > 0 && this.ControlEventArgs.NavigatedFrom == Views.ContactInfo)
                    sv.ScrollToVerticalOffset(gridLastVerticalOffset);
                switchDGView = false;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Marking the request handled stops the ScrollViewer from scrolling to bring a clicked or
        /// focused cell into view, so the board keeps its position.
        /// </summary>
        private void scrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Counts statuses, lays users out in numOfColumnsInMiniView slots per row, sizes the rows
        /// to the grid height, rebuilds columns when switchDGView is set, and writes the three
        /// counters. Errors are shown in a message box and not rethrown.
        /// </summary>
        private void ShowMiniView(DataTable dt, int columnWidth = 518, bool adjustGridRowsHeight = true)
        {
            try
            {
                // Every width and margin below is derived from this screen width.
                columnWidth = (int)(SystemParameters.PrimaryScreenWidth);
                // A query that returned no table is drawn as an empty board with zero counters.
                if (dt == null)
                    dt = new DataTable();

                // The settings are read on each draw, so toggling the muster check boxes takes
                // effect on the next load.
                bool hideMustered = DASettings.RollCallHideMustered;
                bool groupByMustered = DASettings.RollCallGroupByMustered;

                numUnknown = numPresent = numNotPresent = 0;
                // Hiding counts status "1" as present and "0" as not present and deletes those
                // rows. Rows with any other value remain and are counted later by CopyUserValues.
                if (hideMustered)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        if (row["RollCallStatus"].ToString() == "1")
                        {
                            numPresent++;
                            row.Delete();
                        }
                        else if (row["RollCallStatus"].ToString() == "0")
                        {
                            numNotPresent++;
                            row.Delete();
                        }
                    }
                    // Removes the rows marked as deleted, so the row count and layout below see
                    // only the remaining rows.
                    dt.AcceptChanges();
                    stateChangedHideMustered = true;
                }
                else if (groupByMustered)
                {
                    var dtGrouped = dt.Clone();

                    foreach (DataRow row in dt.Rows)
                    {
                        if (row["RollCallStatus"] == DBNull.Value)
                        {
                            var newRow = dtGrouped.NewRow();
                            newRow.ItemArray = row.ItemArray;
                            dtGrouped.Rows.Add(newRow);
                        }
                    }

                    foreach (DataRow row in dt.Rows)
                    {
                        if (row["RollCallStatus"].ToString() == "0")
                        {
                            var newRow = dtGrouped.NewRow();
                            newRow.ItemArray = row.ItemArray;
                            dtGrouped.Rows.Add(newRow);
                        }
                    }

                    foreach (DataRow row in dt.Rows)
                    {
                        if (row["RollCallStatus"].ToString() == "1")
                        {
                            var newRow = dtGrouped.NewRow();
                            newRow.ItemArray = row.ItemArray;
                            dtGrouped.Rows.Add(newRow);
                        }
                    }
                    dt = dtGrouped;
                }
                else if (stateChangedHideMustered && !hideMustered && dtUserStatus != null)
                {
                    stateChangedHideMustered = false;
                    switchDGView = true;
                }

                int nCols = numOfColumnsInMiniView;

                // A table with one row or none always forces a rebuild. This also clears the grid
                // when the table is empty, because no new ItemsSource is set in that case.
                if (dt != null && dt.Rows.Count <= 1)
                    switchDGView = true;

                if (switchDGView)
                {
                    dgStatusBoard.ItemsSource = null;
                    dgStatusBoard.Columns.Clear();
                    dgStatusBoard.HeadersVisibility = DataGridHeadersVisibility.None;
                    dgStatusBoard.FontSize = rowFontSize;
                }

                // Example with a 1920 px screen and 3 slots: cellSideMargin = 1920 / 30 = 64 and
                // borderMargin = 1920 / 300 = 6.4.
                double cellSideMargin = columnWidth / (10.0 * nCols);
                Thickness cellMargin = new Thickness(cellSideMargin, 0, cellSideMargin, 0);

                double borderMargin = columnWidth / 300.0;
                Thickness borderThickness = new Thickness(0, borderMargin, borderMargin, 0);

                // The grid gets 92% of the control height minus one border. For example, a height
                // of 1000 gives 913.6, a full row of 913.6 / 6 ≈ 152.3 (six rows per screen) and a
                // minimum row of about 91.4.
                double gridHeight = MainWindow.UserControlHeight * 0.92 - borderMargin;

                double fullRowHeight = gridHeight / 6;
                double minRowHeight = 0.6 * fullRowHeight;

                dgStatusBoard.MinRowHeight = minRowHeight;

                dgStatusBoard.SelectionUnit = DataGridSelectionUnit.Cell;
                // Number of grid rows, rounded up; 10 users in 3 slots give 4 rows.
                var nRows = (int)Math.Ceiling((double)dt.Rows.Count / nCols);
                bool fitToHeight = false;
                // If the rows do not fit even at the minimum height plus borders, the grid
                // scrolls. With the numbers above, 10 rows need 10 × 97.8 − 6.4 ≈ 971 > 913.6, so
                // floor(913.6 / 97.8) = 9 rows fit and each row is 913.6 / 9 ≈ 101.5. With 8 rows,
                // the minimum height fits but 8 × 152.3 does not, so each row becomes 913.6 / 8 ≈
                // 114.2.
                if ((nRows * (minRowHeight + borderMargin) - borderMargin) > gridHeight)
                {
                    fitToHeight = true;
                    double howManyRecordsInTheScreen = Math.Floor(gridHeight / (minRowHeight + borderMargin));
                    fullRowHeight = gridHeight / howManyRecordsInTheScreen;
                }
                else if ((nRows * fullRowHeight) > gridHeight)
                    fullRowHeight = gridHeight / nRows;

                dgStatusBoard.RowHeight = fullRowHeight;

                // Each slot's width is the screen width minus one border, shared among the slots:
                // (1920 − 6.4) / 3 ≈ 637.9. When scrolling, it is reduced by half a border to ≈
                // 634.7.
                double userWidth = columnWidth - borderMargin;
                userWidth = userWidth / nCols;
                if (fitToHeight)
                {
                    userWidth -= (borderMargin / 2);
                    dgStatusBoard.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                }
                else
                    dgStatusBoard.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                dgStatusBoard.Margin = new Thickness(borderMargin, 0, 0, borderMargin);

                // An empty table skips both the column build and the ItemsSource, but the counters
                // below are still written.
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Each slot k (starting at 1) adds four columns, Name, Color, ContactSys and
                    // GroupChanged, at positions 4(k−1) to 4(k−1)+3. dtView is rebuilt on every
                    // draw, even when the grid columns are kept.
                    var dtView = new DataTable();
                    dtView.BeginInit();
                    dtView.BeginLoadData();

                    for (int colIndex = 1; colIndex <= nCols; colIndex++)
                    {
                        string userNameColName = String.Format("User{0}Name", colIndex);
                        string userColorColName = String.Format("User{0}Color", colIndex);
                        string contactSysColName = String.Format("User{0}ContactSys", colIndex);
                        string userGroupChangedColName = String.Format("User{0}GroupChanged", colIndex);
                        dtView.Columns.Add(userNameColName);
                        dtView.Columns.Add(userColorColName);
                        dtView.Columns.Add(contactSysColName);
                        dtView.Columns.Add(userGroupChangedColName);

                        if (switchDGView)
                        {
                            // The visible name column binds its cell Background to the slot's
                            // colour and its Foreground to the slot's group-changed colour, both
                            // through StatusCodeConverter.
                            DataGridTextColumn col = new DataGridTextColumn();
                            col.Binding = new Binding(userNameColName);

                            var cellStyle = new Style();
                            cellStyle.TargetType = typeof(DataGridCell);
                            var setter = new Setter();
                            setter.Property = DataGridCell.BackgroundProperty;
                            var binding = new Binding(userColorColName);
                            binding.Converter = new Classes.StatusCodeConverter();
                            setter.Value = binding;
                            cellStyle.Setters.Add(setter);

                            setter = new Setter();
                            setter.Property = DataGridCell.ForegroundProperty;
                            binding = new Binding(userGroupChangedColName);
                            // The same converter instance is also passed as the
                            // ConverterParameter.
                            binding.ConverterParameter = binding.Converter = new Classes.StatusCodeConverter();
                            setter.Value = binding;
                            cellStyle.Setters.Add(setter);

                            setter = new Setter();
                            setter.Property = DataGridCell.BorderThicknessProperty;
                            setter.Value = borderThickness;
                            cellStyle.Setters.Add(setter);

                            col.CellStyle = cellStyle;

                            // This element style is replaced by dgStatusBoard_LoadingRow once rows
                            // load.
                            cellStyle = new Style();
                            setter = new Setter();
                            setter.Property = TextBlock.TextWrappingProperty;
                            setter.Value = TextWrapping.WrapWithOverflow;
                            cellStyle.Setters.Add(setter);
                            setter = new Setter();
                            setter.Property = VerticalAlignmentProperty;
                            setter.Value = VerticalAlignment.Center;
                            cellStyle.Setters.Add(setter);
                            setter = new Setter();
                            setter.Property = MarginProperty;
                            setter.Value = cellMargin;
                            cellStyle.Setters.Add(setter);
                            col.ElementStyle = cellStyle;
                            col.Width = userWidth;
                            autoSizeColumns.Add(col);
                            dgStatusBoard.Columns.Add(col);

                            // Hidden zero-width columns keep grid column order identical to dtView
                            // column order. The index arithmetic in
                            // dgStatusBoard_CurrentCellChanged depends on this.
                            var userColorCol = new DataGridTextColumn();
                            userColorCol.Binding = new Binding(userColorColName);
                            userColorCol.Width = 0;
                            userColorCol.Visibility = Visibility.Hidden;
                            dgStatusBoard.Columns.Add(userColorCol);

                            var userContactSysCol = new DataGridTextColumn();
                            userContactSysCol.Binding = new Binding(contactSysColName);
                            userContactSysCol.Width = 0;
                            userContactSysCol.Visibility = Visibility.Hidden;
                            dgStatusBoard.Columns.Add(userContactSysCol);

                            var userGroupChangedCol = new DataGridTextColumn();
                            userGroupChangedCol.Binding = new Binding(userGroupChangedColName);
                            userGroupChangedCol.Width = 0;
                            userGroupChangedCol.Visibility = Visibility.Hidden;
                            dgStatusBoard.Columns.Add(userGroupChangedCol);
                        }

                    }

                    // Load Data
                    int viewRowCount = dt.Rows.Count / nCols;
                    if (dt.Rows.Count % nCols > 0) viewRowCount++;

                    int i = 0;
                    DataRow dr = null;
                    // Users are placed row by row, left to right. For example, 10 users in 3
                    // columns give viewRowCount = 4, and the last row holds only user 10.
                    for (int row = 0; i < dt.Rows.Count && row < viewRowCount; row++)
                    {
                        // i runs across all grid rows, so users fill each row left to right. Slot
                        // 0 adds a new row of nCols × 4 nulls, and later slots fetch that same row
                        // again by index. Empty trailing slots keep their null values.
                        for (int col = 0; i < dt.Rows.Count && col < nCols; i++, col++)
                        {
                            if (col == 0)
                                dr = dtView.Rows.Add(new object[nCols * 4]);
                            else
                                dr = dtView.Rows[row];

                            CopyUserValues(dt, i, dr, col);
                        }
                    }

                    dtView.EndLoadData();
                    dtView.EndInit();

                    // Reused columns bind by column name, so they pick up the new view's columns
                    // with the same names.
                    dgStatusBoard.ItemsSource = dtView.AsDataView();
                    if (adjustGridRowsHeight)
                        dgStatusBoard.AdjustGridRowsHeight(GridRowsHeightOptions.RowHeightAndFont);

                } // end if dt.Rows.Count > 0
                
                // Written after every draw, including an empty one, so the counters always match
                // the last load.
                CountUnknown.Text = "UNKNOWN: " + numUnknown.ToString();
                CountNotPresent.Text = "NOT PRESENT: " + numNotPresent.ToString();
                CountPresent.Text = "PRESENT: " + numPresent.ToString();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Fills slot colIndex (starting at 0) of newRow at positions colIndex × 4 to colIndex × 4
        /// + 3; for example, slot 2 uses 8 to 11. It also counts the user by status.
        /// </summary>
        private void CopyUserValues(DataTable dtSource, int userIndex, DataRow newRow, int colIndex)
        {
            string firstName = dtSource.Rows[userIndex]["FirstName"].ToString();
            string lastName = dtSource.Rows[userIndex]["LastName"].ToString();
            // Names are formatted with the view's sort order, or with None when no view is loaded.
            object userName = BDUsersStatuses.FormatFullName(firstName, lastName, rcView != null ? rcView.SortOrderMode : UserNameSortOrderModes.None);
            // The default colour remains for statuses other than "1" and "0". A non-null value of
            // that kind is not added to any counter.
            object userColor = "A4A8AE";
            if (dtSource.Rows[userIndex]["RollCallStatus"] != DBNull.Value)
            {
                string status = dtSource.Rows[userIndex]["RollCallStatus"].ToString();
                if (status == "1")
                {
                    userColor = "7DC242";
                    numPresent++;
                }
                else if (status == "0")
                {
                    userColor = "AC060B";
                    numNotPresent++;
                }
            }
            else numUnknown++;

            object userContactSys = dtSource.Rows[userIndex]["ContactSys"];

            var userGroupChanged = dtSource.Rows[userIndex]["GroupChanged"];

            newRow[colIndex * 4] = userName;
            newRow[(colIndex * 4) + 1] = userColor;
            newRow[(colIndex * 4) + 2] = userContactSys;
            // A true GroupChanged value selects the highlight font colour; otherwise the normal
            // font colour is used.
            newRow[(colIndex * 4) + 3] = Convert.ToBoolean(userGroupChanged) ? rowGroupChangedFontColor : rowFontColor;
        }

        /// <summary>
        /// Acts only when the first added item is a BDUsersStatuses. It then clears the selection
        /// and resets the breadcrumb's status board items.
        /// </summary>
        private void dgStatusBoard_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0 && e.AddedItems[0] is BDUsersStatuses)
                {
                    // Detached so that UnselectAll, which raises SelectionChanged itself, does not
                    // re-enter this handler; finally re-attaches it even if UnselectAll throws.
                    this.dgStatusBoard.SelectionChanged -= new SelectionChangedEventHandler(dgStatusBoard_SelectionChanged);
                    try
                    {
                        this.dgStatusBoard.UnselectAll();
                    }
                    finally
                    {
                        this.dgStatusBoard.SelectionChanged += new SelectionChangedEventHandler(dgStatusBoard_SelectionChanged);
                    }

                    this.ControlEventArgs.BreadCrumbSettings.ResetStatusBoardItems(false);
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void dgStatusBoard_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saves the scroll position into the static field for LoadCollectionData to restore.
            var sv = Functions.GetVisualChild<ScrollViewer>(dgStatusBoard);
            if (sv != null)
                gridLastVerticalOffset = sv.VerticalOffset;
        }

        /// <summary>
        /// Each row load sets a new ElementStyle on every text column, hidden ones included:
        /// ellipsis trimming, centred, with a fixed 20/10 margin. This replaces the wrapping and
        /// screen-based margin set in ShowMiniView.
        /// </summary>
        private void dgStatusBoard_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            foreach (DataGridColumn col in dgStatusBoard.Columns)
            {
                var textCol = col as DataGridTextColumn;
                if (textCol != null)
                {
                    var style = new Style(typeof(TextBlock));
                    style.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
                    style.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));
                    style.Setters.Add(new Setter(MarginProperty, new Thickness(20, 0, 10, 0)));
                    textCol.ElementStyle = style;
                }
            }
        }

        private void dgStatusBoard_CurrentCellChanged(object sender, EventArgs e)
        {
            try
            {
                // Rows are DataRowViews over dtView. Any other item, or no current item, leaves
                // the event without effect.
                var rowView = dgStatusBoard.CurrentCell.Item as DataRowView;
                if (rowView != null)
                {
                    // Each slot's four grid columns follow dtView's order, so a name column's
                    // display index equals its Name column index and ContactSys sits two places to
                    // the right. For example, clicking the second slot's name gives index 4 and
                    // reads ContactSys from 6.
                    int colIndex = dgStatusBoard.CurrentCell.Column.DisplayIndex;
                    // Empty trailing slots hold nulls, so clicking them opens nothing.
                    if (rowView[colIndex + 2] != DBNull.Value && rowView[colIndex] != DBNull.Value)
                        LoadForm.OpenRollCallProfile(Convert.ToInt32(rowView[colIndex + 2]), this);
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void Grid_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            // Touch manipulation is passed to the shared handler in BaseControl.
            Control_ManipulationDelta(sender, e);
        }

        private void Grid_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true; // Prevents the content from bouncing around after a manipulation.
        }

        private void RollCallMiniViewUC_Loaded(object sender, RoutedEventArgs e)
        {
            // The stats row takes 8% of the work area height.
            StatsRow.Height = new GridLength(SystemParameters.WorkArea.Height * 0.08);
            // Passes true so every load started from Loaded rebuilds the columns.
            LoadData(true);
        }
    }
}
