/*
 * Shows the active users in a grid and starts a roll call for the user picked. The users are
 * fetched on a background worker and sorted by first name, then last name. Loading begins on the
 * Loaded event. LoadUsers, the worker and its completion handler share the loadAgain flag, so a
 * request made during a load causes one more reload instead of an overlapping run. On completion
 * the grid is filled and styled from the primary screen size, and the row of DASettings.UserSys is
 * selected. The roll call header, details and index arrive through the constructor and are stamped
 * and saved when a user starts the roll call, then passed on to the contact info view.
 */
using DAEIOBoard;
using DAEIOBoard.BasicData;
using GlobalLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenreVio.Controls
{
    public partial class UserListUC : BaseControl
    {
        readonly BackgroundWorker bwLoading;

        /// <summary>
        /// Set when a load is requested while the worker is busy; DoWork clears and rereads it on
        /// the worker thread, and the completion handler checks it once more.
        /// </summary>
        private bool loadAgain;
        /// <summary>
        /// Roll call context received through the constructor and handed to the contact info view
        /// when the roll call starts.
        /// </summary>
        private BDRollCallHeaders rcHeader;
        /// <summary>
        /// Starts as an empty list, so a control built without roll call arguments reports that no
        /// user is in the roll call when Start is pressed.
        /// </summary>
        private List<BDRollCallDetails> rcDetails = new List<BDRollCallDetails>();
        private int currentDetailsIndex;

        public UserListUC()
        {
            InitializeComponent();
            bwLoading = new BackgroundWorker();
            bwLoading.DoWork += bwLoading_DoWork;
            bwLoading.RunWorkerCompleted += bwLoading_RunWorkerCompleted;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the worker is wired before the roll call data
        /// is copied; arguments of any other type leave the roll call fields at their defaults.
        /// </summary>
        public UserListUC(ZenreVio.ControlsEventArgs.ControlEventArgs e) : this()
        {
            this.ControlEventArgs = e;
            if (e is ZenreVio.ControlsEventArgs.RollCallDataControlEventArgs rcDataArgs)
            {
                this.rcHeader = rcDataArgs.Header;
                this.rcDetails = rcDataArgs.Details;
                this.currentDetailsIndex = rcDataArgs.CurrentDetailsIndex;
            }
        }

        public override void OnShowingNewUserControl(ZenreVio.ControlsEventArgs.ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);
            bwLoading.Dispose();
        }

        /// <summary>
        /// Two loads never run at once: while busy this only raises loadAgain, which DoWork or the
        /// completion handler turns into one more query, so several requests made during a load
        /// collapse into a single reload.
        /// </summary>
        private void LoadUsers()
        {
            if (bwLoading.IsBusy)
            {
                this.loadAgain = true;
                return;
            }
            bwLoading.RunWorkerAsync();
        }

        #region bwLoading
        private void bwLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            // Repeats the query while a request arrived during it, and only the last result stays
            // in e.Result; users are filtered to active value 1 and ordered by first name, then
            // last name.
            do
            {
                this.loadAgain = false;
                e.Result = DACommon.CurrentObject.DALocal.LoadSQL<BDUsersStatuses>(
                    DACommon.CurrentObject.DALocal.GetUsersStatusesQuery(
                        userActive: new List<int> { 1 }, sortOrderMode: Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.FirstNameLastName)));
            } while (this.loadAgain);
        }

        private void bwLoading_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // e.Result is read only when Error is null, because reading it after a failed
                // DoWork rethrows that error.
                if (e.Error == null)
                {
                    List<BDUsersStatuses> users = e.Result as List<BDUsersStatuses>;
                    dgUsers.Dispatcher.Invoke(new Action(() =>
                    {
                        dgUsers.ItemsSource = users;
                        // Built after ItemsSource is set, so the row-fit check counts these users.
                        SetGridStyle();
                        // Forces layout so the rows in view get containers; rows not yet generated
                        // return null from ContainerFromIndex below and are skipped.
                        dgUsers.UpdateLayout();
                        // Prevent InvalidateMeasure in the scrollbar, which causes the error "Cannot call Invalidate..."
                        var sv = Functions.GetVisualChild<ScrollViewer>(dgUsers);
                        if (sv != null)
                        {
                            // Removing before adding keeps a single subscription when the grid is
                            // reloaded and the same ScrollViewer is found again.
                            sv.RequestBringIntoView -= scrollViewer_RequestBringIntoView;
                            sv.RequestBringIntoView += scrollViewer_RequestBringIntoView;
                        }

                        // Selects, scrolls to and focuses the first generated row whose user
                        // matches DASettings.UserSys; if no generated row matches, the selection
                        // is left unchanged.
                        for (int currentRowIndex = 0; currentRowIndex < dgUsers.Items.Count; currentRowIndex++)
                        {
                            if (dgUsers.ItemContainerGenerator.ContainerFromIndex(currentRowIndex) is DataGridRow row)
                            {
                                if (row.Item is BDUsersStatuses userStatus && userStatus.UserSys == DASettings.UserSys)
                                {
                                    var item = dgUsers.Items[currentRowIndex];
                                    dgUsers.SelectedItem = item;
                                    dgUsers.ScrollIntoView(item);
                                    row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                    break;
                                }
                            }
                        }
                    }));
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
            if (this.loadAgain)
            {
                LoadUsers();
            }
        }

        /// <summary>
        /// Marks each bring-into-view request as handled, so it stops bubbling past this
        /// ScrollViewer.
        /// </summary>
        private void scrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        private void SetGridStyle()
        {
            // All sizes come from the primary screen. On a 1920x1080 screen: widthOfMinPixel =
            // 1920/80 = 24, thickness = 6, grid width = 1914, gridHeight = 885.6 - 6 = 879.6, and
            // rowHeight = 75.276.
            int rows = 4;
            double widthOfMinPixel = SystemParameters.PrimaryScreenWidth / (20 * rows);
            Thickness cellMargin = new Thickness(widthOfMinPixel, 0, widthOfMinPixel, 0);
            double thickness = (widthOfMinPixel) / 4;
            Thickness cellThickness = new Thickness(0, thickness, thickness, 0);

            // Fix rows margins (header, left & bottom of the last row)
            dgUsers.Margin = new Thickness(thickness, 0, 0, thickness);
            dgUsers.Width = SystemParameters.PrimaryScreenWidth - thickness;
            double gridHeight = 82 * SystemParameters.PrimaryScreenHeight / 100 - (thickness /* for header */);
            double rowHeight = 13.94 * SystemParameters.PrimaryScreenHeight / 100 / 2;

            // Fix the start of the row which doesn't have a thickness margin at the top 
            if ((dgUsers.Items.Count + 1) * (rowHeight + thickness) > gridHeight)
            { // +1 date view has a bug adding one more than actual count of items
                // With the 1920x1080 figures, a row plus its border is 81.276, so 10 or more users
                // overflow. Then howManyFullRows = floor(879.6 / 81.276) = 10, and rowHeight
                // becomes (879.6 - 21) / 10 = 85.86, stretching whole rows to fill the height.
                var howManyFullRows = Math.Floor(gridHeight / (rowHeight + thickness));
                rowHeight = gridHeight - ((thickness * 3.5));
                rowHeight /= howManyFullRows;
            }

            dgUsers.MinRowHeight = rowHeight;
            // The column header takes the same height as the rows.
            dgUsers.ColumnHeaderHeight = dgUsers.MinRowHeight;
            dgUsers.FontSize = DASettings.StatusBoardFontSize;

            // Cells draw a white border only on their top and right, each one thickness wide.
            Style cellStyle = new Style();
            cellStyle.TargetType = typeof(DataGridCell);
            Setter setter = new Setter(Control.BorderThicknessProperty, cellThickness );
            cellStyle.Setters.Add(setter);
            cellStyle.Setters.Add(new Setter(Control.BorderBrushProperty, System.Windows.Media.Brushes.White));

            // Text in both columns wraps, is inset by cellMargin on the left and right, and is
            // centred vertically; both columns share these style objects, which are rebuilt on
            // every load.
            Style elementStyle = new Style();
            elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.WrapWithOverflow));
            elementStyle.Setters.Add(new Setter(MarginProperty, cellMargin));
            elementStyle.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));

            colFirstName.CellStyle = cellStyle;
            colLastName.CellStyle = cellStyle;

            colFirstName.ElementStyle = elementStyle;
            colLastName.ElementStyle = elementStyle;
        }
        #endregion bwLoading

        private void btnStartRollCall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selection check comes first, so the empty roll call message only appears
                // once a user has been chosen.
                if (dgUsers.SelectedItems.Count == 0)
                {
                    AdvMessageBox.Show("Please select a user first.", "Info",
                        AdvMessageBoxIcon.Info);
                    return;
                }
                if (this.rcDetails.Count == 0)
                {
                    AdvMessageBox.Show("There is no user found in the roll call, please reconfigure it and reduce the filters.",
                    "Info", AdvMessageBoxIcon.Info);
                    return;
                }

                // Only the first selected item is used; an item of another type makes the click do
                // nothing.
                if (this.dgUsers.SelectedItems[0] is BDUsersStatuses userStatus)
                {
                    // The chained assignment gives the start and update stamps the same
                    // DateTime.Now value; the selected user is recorded as both creator and
                    // updater, and the saved header is flagged for sync.
                    this.rcHeader.StartDate = this.rcHeader.DateUpdated = DateTime.Now;
                    this.rcHeader.SyncRequired = true;
                    this.rcHeader.CreatedByUserSys = this.rcHeader.UpdatedByUserSys = userStatus.UserSys;
                    DACommon.CurrentObject.DALocal.ExecuteNonQuery(
                        DACommon.CurrentObject.DALocal.InsertUpdateRollCallHeadersQuery(this.rcHeader));
                    System.Diagnostics.Trace.WriteLine("OpenRollCall - Roll Call " + this.rcHeader.RollCallNumber + " (" + this.rcHeader.RollCallHeaderSys + ") started");

                    // The item name comes from the roll call entry at currentDetailsIndex,
                    // formatted by the header's sort order, not from the selected user.
                    var currentUserFullName = rcDetails[currentDetailsIndex].UserStatus.FormatFullName(this.rcHeader.SortOrderMode);
                    // The next view is parented to this control's parent arguments when they are
                    // present, otherwise to its own arguments.
                    LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.RollCallDataControlEventArgs(Views.ContactInfo, ControlEventArgs.ParentControlEventArgs ?? ControlEventArgs)
                    { Header = this.rcHeader, Details = this.rcDetails, CurrentDetailsIndex = this.currentDetailsIndex, ItemName = currentUserFullName });
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs on each Loaded event; a load that is already running is not restarted, only queued
        /// through loadAgain.
        /// </summary>
        private void UserListUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadUsers();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handling the boundary feedback stops the window from being shifted when a touch pan
        /// reaches the end of the list.
        /// </summary>
        private void dgUsers_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void dgUsers_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            Control_ManipulationDelta(sender, e);
        }

        private void dgUsers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Without this check, a double-click with nothing selected would show the "select
                // a user" message from the button handler.
                if (dgUsers.SelectedItems.Count > 0)
                {
                    btnStartRollCall_Click(this, new RoutedEventArgs());
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }
    }
}
