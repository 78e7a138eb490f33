/*
 * Shows user statuses in one of two grids: a tile grid (dgStatusBoard) that packs several users
 * into each row, or a full list grid (dgStatusBoardFullView) bound to BDUsersStatuses items.
 * LoadData starts a BackgroundWorker whose DoWork applies the stored filters, queries the statuses
 * into dtUserStatus and loops while further requests arrive. Its completion handler, on the UI
 * thread, calls LoadCollectionData, which picks the grid from the view and the mini-view setting.
 * The switchDGView flag tells ShowMiniView and ShowFullView to rebuild visibility, columns and
 * styles, and LoadCollectionData clears it when done. Sorting handlers store a SortDescription
 * that the next load applies, and a selection or current-cell change opens a contact or roll-call
 * profile.
 */
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.Classes;
using ZenreVio.ControlsEventArgs;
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
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenreVio.Controls
{
    public partial class StatusBoardUC : BaseControl
    {
        /// <summary>
        /// Written by DoWork on the worker thread and read by the UI-thread methods after the
        /// worker completes; it stays null until the first load finishes.
        /// </summary>
        private DataTable dtUserStatus;
        /// <summary>
        /// When true, the next ShowMiniView or ShowFullView rebuilds visibility, columns and
        /// styles, and LoadCollectionData scrolls to the top; LoadCollectionData sets it back to
        /// false.
        /// </summary>
        private bool switchDGView;
        /// <summary>
        /// Last sort picked by a header click in either grid, or null for no sort. The tile view
        /// applies it to the DataTable in DoWork, and the full view applies it through its
        /// collection view.
        /// </summary>
        private SortDescription? sortDescription;
        private readonly BackgroundWorker bwLoading;
        /// <summary>
        /// Set by LoadData while the worker is busy; DoWork repeats its pass while it is true.
        /// </summary>
        private bool loadAgain;
        /// <summary>
        /// Cleared at the start of every LoadCollectionData; the tile view's visible name columns
        /// are added to it when its columns are rebuilt.
        /// </summary>
        private List<DataGridTextColumn> autoSizeColumns = new List<DataGridTextColumn>();
        /// <summary>
        /// Font size from the active roll-call view, or else DASettings.StatusBoardFontSize. Once
        /// set, later loads keep it unless a roll-call view supplies a new value.
        /// </summary>
        private int? rcFontSize;
        /// <summary>
        /// Colour text from the roll-call view, turned into a brush through
        /// Functions.ConvertToColor in LoadCollectionData.
        /// </summary>
        private string rcForegroundColor;
        /// <summary>
        /// The column header style and the extra StatusCol setters are created only on the first
        /// full-view rebuild, so they are not appended to StatusCol's styles a second time.
        /// </summary>
        private bool firstLoadOfFull = true;

        public StatusBoardUC()
        {
            InitializeComponent();

            // The worker runs the database queries off the UI thread. Its completion is raised
            // back on the thread that called RunWorkerAsync.
            bwLoading = new BackgroundWorker();
            bwLoading.DoWork += bwLoading_DoWork;
            bwLoading.RunWorkerCompleted += bwLoading_RunWorkerCompleted;

            // SystemEvents is static, so this subscription keeps the control referenced until
            // OnShowingNewUserControl detaches it.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            // Both grids start at the full primary screen width. ShowMiniView and ShowFullView
            // later set it again, less the border size.
            dgStatusBoardFullView.Width = dgStatusBoard.Width = SystemParameters.PrimaryScreenWidth;
            // 0.17 × 0.6 gives about a tenth of the control height: for a height of 1000 the tiles
            // get 102 and the full view 51. Both values are replaced once a view is built.
            dgStatusBoard.MinRowHeight = 0.17 * MainWindow.UserControlHeight * 0.6;
            dgStatusBoardFullView.MinRowHeight = .5 * dgStatusBoard.MinRowHeight;

            // Both grids stay hidden until a rebuild with switchDGView set makes one visible;
            // StatusBoardUC_Loaded requests that rebuild through LoadData(true).
            this.Dispatcher.Invoke(() =>
            {
                dgStatusBoard.Visibility = Visibility.Hidden;
                dgStatusBoardFullView.Visibility = Visibility.Hidden;
            });
        }


        /// <summary>
        /// The View in the stored arguments decides which grid is used and what a click opens.
        /// </summary>
        public StatusBoardUC(ControlEventArgs e) : this()
        {
            ControlEventArgs = e;
        }

        /// <summary>
        /// When another control takes its place, this one detaches from the static display event
        /// and disposes its worker.
        /// </summary>
        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            bwLoading.Dispose();
        }

        /// <summary>
        /// Rebuilds the current grid for a new screen size from the cached dtUserStatus, without
        /// querying again.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Until the first load has finished there is nothing to redraw; that load lays out
            // the grids itself.
            if (dtUserStatus == null)
            {
                return;
            }

            // Portrait screens get 380 and landscape screens 510, the same choice
            // LoadCollectionData makes.
            int statusBoardWidth = 510;
            if (SystemParameters.PrimaryScreenWidth < SystemParameters.PrimaryScreenHeight)
            {
                statusBoardWidth = 380;
            }

            // Only the users list shows the tile grid; the other views always show the full list,
            // as in LoadCollectionData.
            if (ControlEventArgs.View == Views.StatusBoardUsersList && MainWindow.ShowMiniView)
            {
                // Setting switchDGView forces the columns, sizes and visibility to be rebuilt for
                // the new screen size. The previous flag is restored afterwards, as below.
                bool isSwitchDGView = switchDGView;
                switchDGView = true;
                ShowMiniView(dtUserStatus, statusBoardWidth);
                switchDGView = isSwitchDGView;
            }
            else
            {
                bool isSwitchDGView = switchDGView;
                switchDGView = true;
                dgStatusBoardFullView.ItemsSource = ShowFullView(dtUserStatus);
                // The handler is removed before it is added, so repeated rebuilds leave a single
                // subscription.
                try
                {
                    dgStatusBoardFullView.SelectionChanged -= dgStatusBoardFullView_SelectionChanged;
                }
                catch
                {
                }
                dgStatusBoardFullView.SelectionChanged += dgStatusBoardFullView_SelectionChanged;
                // CurrentCellChanged is detached and not attached again, so full-view clicks go
                // through SelectionChanged only.
                try
                {
                    dgStatusBoardFullView.CurrentCellChanged -= dgStatusBoardFullView_CurrentCellChanged;
                }
                catch
                {
                }
                switchDGView = isSwitchDGView;
            }
        }

        /// <summary>
        /// Runs on the worker thread. It reads the shared filter values in
        /// EBOfflineData.StatusBoardFilterValues and ends with the new table stored in
        /// dtUserStatus.
        /// </summary>
        private void bwLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            do
            {
                // Cleared at the start of each pass, so only a request made during this pass
                // causes another one.
                loadAgain = false;
                BDRollCallViews rollCallView = null;
                BDRollCallHeaders rollCallhead = null;
                List<int> userTypeSyss;
                // Allowed user types depend on the health-care setting. The guests flag is passed
                // only when there is no default roll-call profile; otherwise null is passed.
                List<BDUserTypes> userTypes = DACommon.CurrentObject.DALocal.LoadSQL<BDUserTypes>(DACommon.CurrentObject.DALocal.GetUserTypesQuery(healthCare: DASettings.HealthCare, allowGuests: DASettings.DefaultRollCallProfile == null ? DASettings.ShowGuests : null));
                // The roll-call search view takes its user types and styling from the default
                // roll-call profile's view.
                if (ControlEventArgs.View == Views.StatusBoardByRollCallMiniViewSearch)
                {
                    if (DASettings.DefaultRollCallProfile != null)
                    {
                        // The first active view of the profile and the newest active header by
                        // DateCreated DESC are taken. The header's SortOrderMode later sets the
                        // name sort order of the query.
                        rollCallView = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallViews>(DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(rollCallProfileSys: DASettings.DefaultRollCallProfile, active: true)).FirstOrDefault();
                        rollCallhead = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallHeaders>(DACommon.CurrentObject.DALocal.GetLastActiveRollCallHeadersQuery(null, null, null, null, null, false, true, null, null, null, null, 1, "DateCreated DESC")).FirstOrDefault();
                        if (rollCallView != null)
                        {
                            rcFontSize = rollCallView.FontSize;
                            rcForegroundColor = rollCallView.FontColor;
                        }
                    }

                    // A type is kept only when every bit of its mode is also in the view's mode.
                    // With a view mode of 0b0110, a type of 0b0010 stays, because 0b0010 & 0b0110
                    // = 0b0010, and a type of 0b0011 is dropped, because the result 0b0010 differs
                    // from 0b0011. UNKNOWN and All skip this filter.
                    if (rollCallView != null && rollCallView.UserTypeBitLegendMode != UserTypeBitLegendModes.UNKNOWN && rollCallView.UserTypeBitLegendMode != UserTypeBitLegendModes.All)
                    {
                        userTypes = userTypes.Where(x => (x.UserTypeBitLegendMode & rollCallView.UserTypeBitLegendMode) == x.UserTypeBitLegendMode).ToList();
                    }


                    userTypeSyss = userTypes.Select(x => x.UserTypeSys).ToList();
                }
                else
                {
                    // Other views start from every allowed type and narrow it by the user's own
                    // type filter.
                    userTypeSyss = userTypes.Select(x => x.UserTypeSys).ToList();
                    if (EBOfflineData.StatusBoardFilterValues.UserTypes.Count > 0)
                    {
                        // The chosen user types are narrowed to those still allowed. When none
                        // remain, the stored filter is cleared, every allowed type is shown, and
                        // the breadcrumb is refreshed on the UI thread.
                        userTypeSyss = EBOfflineData.StatusBoardFilterValues.UserTypes.Select(x => x.Sys).Intersect(userTypeSyss).ToList();
                        if (userTypeSyss.Count == 0)
                        {
                            userTypeSyss = userTypes.Select(x => x.UserTypeSys).ToList();
                            EBOfflineData.StatusBoardFilterValues.UserTypes.Clear();
                            Dispatcher.Invoke(MainWindow.RefreshBreadCrumb);
                        }
                    }
                }
                // Without a roll-call size, the general status board size is used.
                if (rcFontSize == null)
                {
                    rcFontSize = DASettings.StatusBoardFontSize;
                }

                // Name, extension, location, status, status-type, user-type and organisation
                // filters go to the query. Without a roll-call header the sort order mode is None.
                DataSet ds = DACommon.CurrentObject.DALocal.LoadSQL(DACommon.CurrentObject.DALocal.GetUsersStatusesQuery(
                    userLocationSys: null,
                    userFirstLastName: EBOfflineData.StatusBoardFilterValues.Name,
                    userExtension: EBOfflineData.StatusBoardFilterValues.Ext,
                    userLocationSyss: EBOfflineData.StatusBoardFilterValues.StatusLocations.Select(x => x.Sys).ToList(),
                    statusSyss: EBOfflineData.StatusBoardFilterValues.Statuses.Select(x => x.Sys).ToList(),
                    statusTypeSyss: EBOfflineData.StatusBoardFilterValues.StatusTypes.Select(x => x.Sys).ToList(),
                    userTypeSyss: userTypeSyss,
                    mode: null,
                    status: null,
                    noTypeModes: null,
                    rollCallHeadActive: null,
                    statusSortOrderModes: null,
                    outStatusSortOrderModes: null,
                    rollCallProfileSys: null,
                    callForwardEnabled: null,
                    sortOrderMode: Global.FormatUserNameSortOrderColumns(rollCallhead?.SortOrderMode ?? GlobalLibrary.UserNameSortOrderModes.None),
                    organizationLocationSyss: EBOfflineData.StatusBoardFilterValues.OrganizationLocations.Select(x => x.Sys).ToList()
                    ));




                // Each of the three filters below narrows ds.Tables[0] in turn: the chosen group
                // first when its Sys is above zero, then the filter groups, then the roll-call
                // statuses.
                if (EBOfflineData.StatusBoardByGroup != null && EBOfflineData.StatusBoardByGroup.Sys > 0 && ds != null && ds.Tables.Count > 0)
                {
                    Functions.FilterUsersStatusesByGroups(ds.Tables[0], EBOfflineData.StatusBoardByGroup.Sys);
                }

                if (ds != null && ds.Tables.Count > 0 && EBOfflineData.StatusBoardFilterValues.Groups.Count > 0)
                {
                    Functions.FilterUsersStatusesByGroups(ds.Tables[0], EBOfflineData.StatusBoardFilterValues.Groups.Select(x => x.Sys).ToList());
                }

                if (ds != null && ds.Tables.Count > 0 && EBOfflineData.StatusBoardFilterValues.RollCallStatuses.Count > 0)
                {
                    Functions.FilterUsersStatusesByRollCallStatuses(ds.Tables[0], EBOfflineData.StatusBoardFilterValues.RollCallStatuses.Select(x => x.Sys).ToList());
                }

                // The table reaches the UI thread through this field, and RunWorkerCompleted reads
                // it.
                dtUserStatus = ds.Tables[0];
                // The tile grid has no column bound to user fields to sort on, so its order is set
                // here by sorting the DataTable's view and copying it with ToTable, which keeps
                // the sorted row order.
                if (MainWindow.ShowMiniView && sortDescription != null)
                {
                    // A sort on DateReturning is not applied here; it is only applied
                    // through the full view's collection view.
                    if (sortDescription.Value.PropertyName != "DateReturning")
                    {
                        // For PropertyName "LastName" with Descending, the sort string is
                        // "LastName desc".
                        dtUserStatus.DefaultView.Sort = sortDescription.Value.PropertyName + " " + (sortDescription.Value.Direction == ListSortDirection.Ascending ? "asc" : "desc");
                        dtUserStatus = dtUserStatus.DefaultView.ToTable();
                    }
                }
            } while (loadAgain);
        }

        /// <summary>
        /// Runs on the UI thread; e.Error holds any exception thrown in DoWork. LoadCollectionData
        /// is told not to adjust row heights because the line after it does that once.
        /// </summary>
        private void bwLoading_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    LoadCollectionData(false);
                    dgStatusBoard.AdjustGridRowsHeight(MainWindow.ShowMiniView ? GridRowsHeightOptions.MiniView : GridRowsHeightOptions.FullView, false);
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
                LoadData();
            }
        }

        /// <summary>
        /// Entry point for every reload; passing true also asks for the grid to be rebuilt and
        /// scrolled to the top.
        /// </summary>
        public void LoadData(bool switchView = false)
        {
            // A pending view switch is kept until LoadCollectionData has applied it, so a plain
            // reload requested meanwhile does not cancel it.
            switchDGView = switchDGView || switchView;
            // A running worker cannot be started again, so the request is only recorded; DoWork's
            // loop or the completion handler picks it up.
            if (bwLoading.IsBusy)
            {
                loadAgain = true;
                return;
            }
            bwLoading.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the UI thread after a load. It applies the roll-call font and colour to both
        /// grids, then builds either the tile grid or the full list. Only the users-list view in
        /// mini mode shows tiles; every other view shows the full list.
        /// </summary>
        private void LoadCollectionData(bool adjustGridRowsHeight = true)
        {
            try
            {
                if (rcFontSize != null) dgStatusBoard.FontSize = dgStatusBoardFullView.FontSize = rcFontSize.Value;
                if (!string.IsNullOrWhiteSpace(rcForegroundColor)) dgStatusBoard.Foreground = dgStatusBoardFullView.Foreground = new SolidColorBrush(Functions.ConvertToColor(rcForegroundColor));

                autoSizeColumns.Clear();
                if (ControlEventArgs.View == Views.StatusBoardUsersList)
                {
                    if (MainWindow.ShowMiniView)
                    {
                        int statusBoardWidth = 510;
                        if (SystemParameters.PrimaryScreenWidth < SystemParameters.PrimaryScreenHeight)
                        {
                            statusBoardWidth = 380;
                        }
                        // Each tile is a cell, so tile clicks are handled through
                        // CurrentCellChanged. The handler is removed first so that only one
                        // subscription remains.
                        ShowMiniView(dtUserStatus, statusBoardWidth, adjustGridRowsHeight);
                        try
                        {
                            dgStatusBoard.CurrentCellChanged -= dgStatusBoard_CurrentCellChanged;
                        }
                        catch { };
                        dgStatusBoard.CurrentCellChanged += dgStatusBoard_CurrentCellChanged;
                        // SelectionChanged is detached and not attached again here, so a tile
                        // click goes through CurrentCellChanged only.
                        try
                        {
                            dgStatusBoard.SelectionChanged -= dgStatusBoard_SelectionChanged;
                        }
                        catch { }
                    }
                    else
                    {
                        // The full list selects whole rows, so it uses SelectionChanged and drops
                        // CurrentCellChanged.
                        dgStatusBoardFullView.ItemsSource = ShowFullView(dtUserStatus);
                        try
                        {
                            dgStatusBoardFullView.SelectionChanged -= dgStatusBoardFullView_SelectionChanged;
                        }
                        catch { };
                        dgStatusBoardFullView.SelectionChanged += dgStatusBoardFullView_SelectionChanged;
                        try
                        {
                            dgStatusBoardFullView.CurrentCellChanged -= dgStatusBoardFullView_CurrentCellChanged;
                        }
                        catch { };
                    }
                            
                }
                else
                {
                    dgStatusBoardFullView.ItemsSource = ShowFullView(dtUserStatus);
                    try
                    {
                        dgStatusBoardFullView.SelectionChanged -= dgStatusBoardFullView_SelectionChanged;
                    }
                    catch { };
                    dgStatusBoardFullView.SelectionChanged += dgStatusBoardFullView_SelectionChanged;
                    try
                    {
                        dgStatusBoardFullView.CurrentCellChanged -= dgStatusBoardFullView_CurrentCellChanged;
                    }
                    catch { };
                }



                // ItemsSource is replaced by a new list on every load, which loses the grid's own
                // sort. Clearing and re-adding the stored description keeps the header-chosen
                // order active, with only that one sort in force.
                if (!MainWindow.ShowMiniView && sortDescription != null)
                {
                    ICollectionView view = CollectionViewSource.GetDefaultView(dgStatusBoardFullView.ItemsSource);
                    view.SortDescriptions.Clear();
                    view.SortDescriptions.Add((SortDescription)sortDescription);
                    view.Refresh();
                }


                // UpdateLayout makes sure the grid's template is applied, so GetVisualChild can
                // find its inner ScrollViewer. Removing the handler before adding it keeps a
                // single subscription across reloads.
                ScrollViewer scrollViewer;
                if (MainWindow.ShowMiniView)
                {
                    dgStatusBoard.UpdateLayout();
                    scrollViewer = Functions.GetVisualChild<ScrollViewer>(dgStatusBoard);
                    if (scrollViewer != null)
                    {
                        scrollViewer.RequestBringIntoView -= scrollViewer_RequestBringIntoView;
                        scrollViewer.RequestBringIntoView += scrollViewer_RequestBringIntoView;
                    }
                }
                else
                {
                    dgStatusBoardFullView.UpdateLayout();
                    scrollViewer = Functions.GetVisualChild<ScrollViewer>(dgStatusBoardFullView);
                    if (scrollViewer != null)
                    {
                        scrollViewer.RequestBringIntoView -= scrollViewer_RequestBringIntoView;
                        scrollViewer.RequestBringIntoView += scrollViewer_RequestBringIntoView;
                    }
                }
                // Scrolling to the top happens only on a view switch, so an ordinary refresh keeps
                // the user's scroll position.
                if (switchDGView && scrollViewer != null)
                {
                    scrollViewer.ScrollToTop();
                }

                // The rebuild request has been used up by the view methods above.
                switchDGView = false;
                if (adjustGridRowsHeight)
                {
                    dgStatusBoard.AdjustGridRowsHeight(MainWindow.ShowMiniView ? GridRowsHeightOptions.MiniView : GridRowsHeightOptions.FullView, false);
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Marking the request handled keeps the ScrollViewer from jumping to bring a clicked or
        /// focused cell into view.
        /// </summary>
        private void scrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Always converts the table into BDUsersStatuses items. Layout, row heights and styles are
        /// set only when switchDGView asks for a rebuild.
        /// </summary>
        private List<BDUsersStatuses> ShowFullView(DataTable dt)
        {
            if (switchDGView)
            {
                dgStatusBoard.Visibility = Visibility.Hidden;
                dgStatusBoardFullView.Visibility = Visibility.Visible;
                dgStatusBoard.HeadersVisibility = DataGridHeadersVisibility.Column;
                dgStatusBoard.SelectionUnit = DataGridSelectionUnit.FullRow;

                // Padding is the screen width divided by 80, and the border is a quarter of that.
                // On a 1920-pixel screen the padding is 24 and the border 6.
                int numColumns = 4;
                double padx = SystemParameters.PrimaryScreenWidth / (20d * numColumns);
                Thickness padding = new Thickness(padx, 0d, padx, 0d);
                double borderSize = padx / 4;
                Thickness borderPadding = new Thickness(0d, borderSize, borderSize, 0d);

                dgStatusBoardFullView.Margin = new Thickness(borderSize, 0, 0, borderSize);
                dgStatusBoardFullView.Width = SystemParameters.PrimaryScreenWidth - borderSize;

                // A row is a sixth of the height, with 60 % of that as its minimum. With maxHeight
                // 900 the row height is 150 and the minimum 90. numrows counts the header too. For
                // 20 users, 21 × 96 − 6 = 2010 exceeds 900, so floor(900 / 96) = 9 rows fit and
                // each gets 100. For 6 users, 666 fits but 7 × 150 = 1050 does not, so rows get
                // 900 / 7 ≈ 128.6. For 4 users, 5 × 150 = 750 fits and 150 stays.
                var maxHeight = MainWindow.UserControlHeight - borderSize;
                double rowHeight = (1 / 6d) * maxHeight;
                double minrowHeight = .6 * rowHeight;

                dgStatusBoardFullView.MinRowHeight = minrowHeight;
                int numrows = dt.Rows.Count + 1;
                if (numrows * (minrowHeight + borderSize) - borderSize > maxHeight)
                {
                    double numrowsF = Math.Floor(maxHeight / (minrowHeight + borderSize));
                    rowHeight = maxHeight / numrowsF;
                }
                else if (numrows * rowHeight > maxHeight)
                {
                    rowHeight = maxHeight / numrows;
                }

                dgStatusBoardFullView.RowHeight = rowHeight;
                // The header is never shorter than the minimum row height.
                dgStatusBoardFullView.ColumnHeaderHeight = Math.Max(dgStatusBoardFullView.MinRowHeight, dgStatusBoardFullView.RowHeight);
                dgStatusBoardFullView.FontSize = rcFontSize ?? DASettings.StatusBoardFontSize;


                // A white top and right border of borderSize on each cell draws the gaps between
                // cells.
                Style cellStyle = new Style();
                cellStyle.TargetType = typeof(DataGridCell);
                Setter setter = new Setter(DataGridCell.BorderThicknessProperty, borderPadding);
                cellStyle.Setters.Add(setter);
                cellStyle.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, Brushes.White));

                // Text in the name, returning-date and comment columns wraps, gets horizontal
                // padding and sits vertically centred.
                Style columnStyle = new Style();
                columnStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.WrapWithOverflow));
                columnStyle.Setters.Add(new Setter(MarginProperty, padding));
                columnStyle.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));

                NameCol.CellStyle = cellStyle;
                DateReturningCol.CellStyle = cellStyle;
                CommentCol.CellStyle = cellStyle;

                NameCol.ElementStyle = columnStyle;
                DateReturningCol.ElementStyle = columnStyle;
                CommentCol.ElementStyle = columnStyle;

                if (firstLoadOfFull)
                {
                    var columnHeaderStyle = new Style();
                    columnHeaderStyle.Setters.Add(setter);
                    columnHeaderStyle.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.White));
                    columnHeaderStyle.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.White));
                    columnHeaderStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#184377"))));
                    dgStatusBoardFullView.ColumnHeaderStyle = columnHeaderStyle;

                    // StatusCol gets the same border and a semibold font loaded from the
                    // application's Fonts folder through a pack URI.
                    StatusCol.CellStyle.Setters.Add(setter);
                    Setter fontFamilySetter = new Setter(TextBlock.FontFamilyProperty, new FontFamily(new Uri("pack://application:,,,/"), @"../Fonts/#Open Sans Semibold"));
                    StatusCol.ElementStyle.Setters.Add(fontFamilySetter);

                    firstLoadOfFull = false;

                    // The binding has no path, so the converter receives the whole row item and
                    // turns it into the status cell's background, with white text on top.
                    if (DASettings.ShowStatusColor)
                    {
                        Binding binding = new Binding();
                        binding.Converter = new StatusCodeConverter();

                        StatusCol.CellStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, binding));
                        StatusCol.CellStyle.Setters.Add(new Setter(DataGridCell.ForegroundProperty, Brushes.White));
                    }

                }

                // The returning-date column shows the DateReturningText property of each item.
                DateReturningCol.Binding = new Binding("DateReturningText");
                
            }
            return dt.ToList<BDUsersStatuses>();
        }



        /// <summary>
        /// Opens the first newly selected user. The selection is cleared while the handler is
        /// detached, so UnselectAll's own SelectionChanged event does not run this code again. The
        /// finally block attaches the handler again even if UnselectAll throws. Only
        /// BDUsersStatuses items act; other item types are ignored. The roll-call search view opens
        /// the roll-call profile, and every other view opens contact info.
        /// </summary>
        private void dgStatusBoard_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    BDUsersStatuses user = e.AddedItems[0] as BDUsersStatuses;
                    if (user != null)
                    {
                        dgStatusBoard.SelectionChanged -= dgStatusBoard_SelectionChanged;
                        try
                        {
                            dgStatusBoard.UnselectAll();
                        }
                        finally
                        {
                            dgStatusBoard.SelectionChanged += dgStatusBoard_SelectionChanged;
                        }
                        if (ControlEventArgs.View == Views.StatusBoardByRollCallMiniViewSearch)
                        {
                            LoadForm.OpenRollCallProfile(user.ContactSys, this);
                        }
                        else
                        {
                            LoadForm.LoadContainAreaUC(new UserStatusControlEventArgs(Views.ContactInfo, ControlEventArgs) { User = user, ItemName = user.FormatFullName() });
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
        /// Same flow for the full list. Clearing the selection lets the same row be clicked again
        /// to reopen it.
        /// </summary>
        private void dgStatusBoardFullView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    BDUsersStatuses user = e.AddedItems[0] as BDUsersStatuses;
                    if (user != null)
                    {
                        dgStatusBoardFullView.SelectionChanged -= dgStatusBoardFullView_SelectionChanged;
                        try
                        {
                            dgStatusBoardFullView.UnselectAll();
                        }
                        finally
                        {
                            dgStatusBoardFullView.SelectionChanged += dgStatusBoardFullView_SelectionChanged;
                        }
                        if (ControlEventArgs.View == Views.StatusBoardByRollCallMiniViewSearch)
                        {
                            LoadForm.OpenRollCallProfile(user.ContactSys, this);
                        }
                        else
                        {
                            LoadForm.LoadContainAreaUC(new UserStatusControlEventArgs(Views.ContactInfo, ControlEventArgs) { User = user, ItemName = user.FormatFullName() });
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
        /// Lays users out as tiles, NumOfColumnsInMiniView per row. The columnWidth argument is
        /// replaced by the screen width on the first line.
        /// </summary>
        private void ShowMiniView(DataTable dt, int columnWidth = 510, bool adjustGridRowsHeight = true)
        {
            try
            {
                columnWidth = (int)SystemParameters.PrimaryScreenWidth;
                int numColumns = DASettings.NumOfColumnsInMiniView;
                // On a 1920-pixel screen with 4 tiles per row, the text padding is 48 and the
                // border 6.4.
                double colwidthpad = columnWidth / (10d * numColumns);
                double borderSize = columnWidth / 300d;
                var maxHeight = MainWindow.UserControlHeight - borderSize;
                double rowHeight = (1 / 6d) * maxHeight;
                double minrowHeight = .6 * rowHeight;

                dgStatusBoard.MinRowHeight = minrowHeight;
                // 10 users in 4 columns need 3 rows. With maxHeight 900 (row 150, minimum 90), 30
                // users make 8 rows: 8 × 96.4 − 6.4 = 764.8 fits, but 8 × 150 = 1200 does not, so
                // rows become 112.5. 40 users make 10 rows: 957.6 is over 900, so the vertical
                // scrollbar flag is set and floor(900 / 96.4) = 9 rows of 100 are shown.
                int numrows = (int)Math.Ceiling((double)dt.Rows.Count / numColumns);
                bool showvscroll = false;
                if (numrows * (minrowHeight + borderSize) - borderSize > maxHeight)
                {
                    showvscroll = true;
                    double numrowsF = Math.Floor(maxHeight / (minrowHeight + borderSize));
                    rowHeight = maxHeight / numrowsF;
                }
                else if (numrows * rowHeight > maxHeight)
                {
                    rowHeight = maxHeight / numrows;
                }
                dgStatusBoard.RowHeight = rowHeight;

                // A rebuild clears the old columns and source, hides the headers and selects
                // single cells so each tile can be clicked alone.
                if (switchDGView)
                {
                    dgStatusBoard.Visibility = Visibility.Visible;
                    dgStatusBoardFullView.Visibility = Visibility.Hidden;

                    dgStatusBoard.Width = SystemParameters.PrimaryScreenWidth;
                    dgStatusBoard.ItemsSource = null;
                    dgStatusBoard.Columns.Clear();
                    dgStatusBoard.HeadersVisibility = DataGridHeadersVisibility.None;
                    dgStatusBoard.FontSize = DASettings.StatusBoardFontSize;
                    dgStatusBoard.SelectionUnit = DataGridSelectionUnit.Cell;

                }

                Thickness colmargin = new Thickness(colwidthpad, 0d, colwidthpad, 0d);
                Thickness borderPadding = new Thickness(0d, borderSize, borderSize, 0d);

                // (1920 − 6.4) / 4 = 478.4 per tile, or 475.2 once half a border is taken off to
                // leave room for the scrollbar.
                double colwidth = columnWidth - borderSize;
                colwidth = colwidth / numColumns;

                if (showvscroll)
                {
                    colwidth -= borderSize / 2;
                }
                dgStatusBoard.Margin = new Thickness(borderSize, 0, 0, borderSize);
                dgStatusBoard.Width = SystemParameters.PrimaryScreenWidth - borderSize;

                // With no rows, nothing below runs and ItemsSource is left as it was.
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Each tile takes three columns named UserNName, UserNColor and
                    // UserNContactSys. With 4 tiles there are 12 columns, and tile c uses indexes
                    // 3c, 3c + 1 and 3c + 2, which CopyUserValues relies on.
                    DataTable dtNew = new DataTable();
                    //column with map cell
                    for (int i = 1; i <= numColumns; i++)
                    {
                        string nameColumnName = string.Format("User{0}Name", i);
                        string colorColumnName = string.Format("User{0}Color", i);
                        string contactSysColumnName = string.Format("User{0}ContactSys", i);

                        dtNew.Columns.Add(nameColumnName);
                        dtNew.Columns.Add(colorColumnName);
                        dtNew.Columns.Add(contactSysColumnName);

                        // Grid columns are created only on a rebuild. Otherwise the existing
                        // columns bind by name to the new table's columns.
                        if (switchDGView)
                        {
                            DataGridTextColumn nameColumn = new DataGridTextColumn();
                            nameColumn.Binding = new Binding(nameColumnName);

                            Style nameCellStyle = new Style();
                            nameCellStyle.TargetType = typeof(DataGridCell);
                            Setter setter = new Setter();
                            setter.Property = DataGridCell.BackgroundProperty;
                            // The tile background comes from the colour column through
                            // StatusCodeConverter.
                            Binding colorBinding = new Binding(colorColumnName);
                            colorBinding.Converter = new StatusCodeConverter();
                            setter.Value = colorBinding;
                            nameCellStyle.Setters.Add(setter);
                            setter = new Setter();
                            setter.Property = DataGridCell.BorderThicknessProperty;
                            setter.Value = borderPadding;
                            nameCellStyle.Setters.Add(setter);
                            nameColumn.CellStyle = nameCellStyle;

                            Style columnStyle = new Style();

                            setter = new Setter(TextBlock.TextWrappingProperty, TextWrapping.WrapWithOverflow);
                            columnStyle.Setters.Add(setter);
                            setter = new Setter(DataGridCell.ForegroundProperty, Brushes.White);
                            columnStyle.Setters.Add(setter);
                            setter = new Setter(DataGridCell.VerticalAlignmentProperty, VerticalAlignment.Center);
                            columnStyle.Setters.Add(setter);
                            setter = new Setter();
                            setter.Property = DataGridCell.MarginProperty;
                            setter.Value = colmargin;
                            columnStyle.Setters.Add(setter);
                            nameColumn.ElementStyle = columnStyle;

                            nameColumn.Width = colwidth;

                            autoSizeColumns.Add(nameColumn);

                            dgStatusBoard.Columns.Add(nameColumn);

                            //column for value
                            DataGridTextColumn colorColumn = new DataGridTextColumn();
                            colorColumn.Binding = new Binding(colorColumnName);
                            colorColumn.Width = 0;
                            colorColumn.Visibility = Visibility.Hidden;
                            dgStatusBoard.Columns.Add(colorColumn);
                            //column for value
                            DataGridTextColumn contactSysColumn = new DataGridTextColumn();
                            contactSysColumn.Binding = new Binding(contactSysColumnName);
                            contactSysColumn.Width = 0;
                            contactSysColumn.Visibility = Visibility.Hidden;
                            dgStatusBoard.Columns.Add(contactSysColumn);

                        }


                    }
                    // Same rounding up as numrows above; 10 users in 4 columns give 2 full rows
                    // plus 1.
                    int numRows = dt.Rows.Count / numColumns;
                    if (dt.Rows.Count % numColumns != 0)
                    {
                        numRows += 1;
                    }

                    int rowIndex = 0;
                    int colIndex = 0;
                    DataRow dr = null;
                    // Users fill the table row by row: users 0–3 go in row 0 and users 4–7 in row
                    // 1. For 10 users, the last row holds 2 tiles, and its remaining cells stay
                    // DBNull from the null-filled array.
                    for (int r = 0; rowIndex < dt.Rows.Count && r < numRows; r++)
                    {
                        colIndex = 0;
                        for (; rowIndex < dt.Rows.Count && colIndex < numColumns; rowIndex++, colIndex++)
                        {
                            // The first tile of a row adds a new row, and the following tiles
                            // write into that same row r.
                            if (colIndex == 0)
                                dr = dtNew.Rows.Add(new object[numColumns * 3]);
                            else
                                dr = dtNew.Rows[r];
                            CopyUserValues(dt, rowIndex, dr, colIndex);
                        }
                    }
                    dtNew.EndLoadData();
                    dtNew.EndInit();
                    dgStatusBoard.ItemsSource = dtNew.AsDataView();
                    dgStatusBoard.RowBackground = Brushes.White;
                    if (adjustGridRowsHeight)
                    {
                        dgStatusBoard.AdjustGridRowsHeight(MainWindow.ShowMiniView ? GridRowsHeightOptions.MiniView : GridRowsHeightOptions.FullView, false);
                    }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes one user into tile colIndex of the row: the first and last name formatted with no
        /// sort order, then the colour code and ContactSys at the next two indexes.
        /// </summary>
        private void CopyUserValues(DataTable dtSource, int userIndex, DataRow newRow, int colIndex)
        {
            string lastName = dtSource.Rows[userIndex]["LastName"].ToString();
            object name = BDUsersStatuses.FormatFullName(dtSource.Rows[userIndex]["FirstName"].ToString(), lastName, UserNameSortOrderModes.None);
            object contactSys = dtSource.Rows[userIndex]["ContactSys"];
            newRow[(colIndex * 3)] = name;
            object color = dtSource.Rows[userIndex]["ColorCode"];
            newRow[(colIndex * 3) + 1] = color;
            newRow[(colIndex * 3) + 2] = contactSys;
        }

        /// <summary>
        /// The current item is the tile row, and the clicked name column's display index plus 2 is
        /// its ContactSys. A click on tile 2 (column 3) reads drv[5]. Empty tiles hold DBNull and
        /// are ignored. The user is looked up in dtUserStatus, and the tile text becomes the item
        /// name.
        /// </summary>
        private void dgStatusBoard_CurrentCellChanged(object sender, EventArgs e)
        {
            try
            {
                DataRowView drv = dgStatusBoard.CurrentCell.Item as DataRowView;
                if (drv != null)
                {
                    int displayIndex = dgStatusBoard.CurrentCell.Column.DisplayIndex;
                    if (drv[displayIndex + 2] != DBNull.Value)
                    {
                        var user = dtUserStatus.ToList<BDUsersStatuses>().FirstOrDefault(x => x.ContactSys == Convert.ToInt32(drv[displayIndex + 2]));
                        if (user != null)
                            LoadForm.LoadContainAreaUC(new UserStatusControlEventArgs(Views.ContactInfo, ControlEventArgs) { User = user, ItemName = Convert.ToString(drv[displayIndex]) });
                    }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same lookup as the tile handler; it acts only when the current item is a DataRowView.
        /// </summary>
        private void dgStatusBoardFullView_CurrentCellChanged(object sender, EventArgs e)
        {
            try
            {
                DataRowView drv = dgStatusBoardFullView.CurrentCell.Item as DataRowView;
                if (drv != null)
                {
                    int displayIndex = dgStatusBoardFullView.CurrentCell.Column.DisplayIndex;
                    if (drv[displayIndex + 2] != DBNull.Value)
                    {
                        var user = dtUserStatus.ToList<BDUsersStatuses>().FirstOrDefault(x => x.ContactSys == Convert.ToInt32(drv[displayIndex + 2]));
                        if (user != null)
                            LoadForm.LoadContainAreaUC(new UserStatusControlEventArgs(Views.ContactInfo, ControlEventArgs) { User = user, ItemName = Convert.ToString(drv[displayIndex]) });
                    }
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Forwards touch manipulation to the base control's handler.
        /// </summary>
        private void Grid_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            Control_ManipulationDelta(sender, e);
        }

        /// <summary>
        /// Handling the feedback stops WPF from moving the window when a touch pan reaches the end
        /// of the content.
        /// </summary>
        private void Grid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Works out the direction the grid is switching to: no sort or descending gives ascending,
        /// and ascending gives descending. It only stores the description; the next load applies
        /// it, and the grid still sorts itself because e.Handled stays false.
        /// </summary>
        private void dgStatusBoard_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                string propertyName = e.Column.SortMemberPath.ToString();
                ListSortDirection dir = ListSortDirection.Ascending;
                if (e.Column.SortDirection != null)
                {

                    switch (e.Column.SortDirection.Value)
                    {
                        case ListSortDirection.Ascending:
                            dir = ListSortDirection.Descending;
                            break;
                        case ListSortDirection.Descending:
                            dir = ListSortDirection.Ascending;
                            break;
                    }
                }
                sortDescription = new SortDescription(propertyName, dir);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same toggle and storage for the full list; LoadCollectionData reapplies it after each
        /// reload.
        /// </summary>
        private void dgStatusBoardFullView_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                string propertyName = e.Column.SortMemberPath.ToString();
                ListSortDirection dir = ListSortDirection.Ascending;
                if (e.Column.SortDirection != null)
                {
                    switch (e.Column.SortDirection.Value)
                    {
                        case ListSortDirection.Ascending:
                            dir = ListSortDirection.Descending;
                            break;
                        case ListSortDirection.Descending:
                            dir = ListSortDirection.Ascending;
                            break;
                    }
                }
                sortDescription = new SortDescription(propertyName, dir);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The first load also requests a rebuild, so the initially hidden grids get their layout
        /// and one becomes visible.
        /// </summary>
        private void StatusBoardUC_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData(true);
        }
    }
}
