/*
 * Shows one button per group, with a leading "All" button, and opens the status board users list
 * for the group that is clicked. When the control is Loaded, a BackgroundWorker runs the groups
 * query off the UI thread. Its completion handler rebuilds the grid, adding one fixed-height row
 * per button above the grid's last row. Each button keeps its GroupSys in Tag. A click turns that
 * value into EBOfflineData.StatusBoardByGroup, or null for "All", and then asks LoadForm to show
 * the users list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.ControlsEventArgs;
using HelperLibrary;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for StatusBoardGroupListUC.xaml
    /// </summary>
    public partial class StatusBoardGroupListUC : BaseControl
    {
        /// <summary>
        /// Runs the groups query in the background; it is disposed when another user control is
        /// shown.
        /// </summary>
        readonly BackgroundWorker bwLoading;
        /// <summary>
        /// Height of each button row, set to 10% of MainWindow.UserControlHeight; for example, a
        /// height of 600 gives 60-pixel rows and 36-point button text.
        /// </summary>
        double rowHeight;

        /// <summary>
        /// Holds the list from the last completed load, or null if the result was not a
        /// List&lt;BDGroup&gt;.
        /// </summary>
        List<BDGroup> groups = new List<BDGroup>();
        public StatusBoardGroupListUC()
        {
            InitializeComponent();

            bwLoading = new BackgroundWorker();
            bwLoading.DoWork += bwLoading_DoWork;
            bwLoading.RunWorkerCompleted += bwLoading_RunWorkerCompleted;
            MainGrid.Width = SystemParameters.PrimaryScreenWidth;
            // Row height is computed once here, so later changes to MainWindow.UserControlHeight
            // do not resize existing or new rows.
            rowHeight = 0.1 * MainWindow.UserControlHeight;
        }

        public StatusBoardGroupListUC(ControlEventArgs e) : this()
        {
            ControlEventArgs = e;
        }

        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);
            bwLoading.Dispose();
        }

        void bwLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so it must not touch UI elements; the list reaches the
            // completion handler through e.Result.
            e.Result = DACommon.CurrentObject.DALocal.LoadSQL<BDGroup>(DACommon.CurrentObject.DALocal.GetGroupsQuery());
        }

        void bwLoading_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    // Loaded can run the load again after an earlier one completed, so the rows
                    // of the earlier load are removed, keeping only the trailing "*" row.
                    MainGrid.Children.Clear();
                    MainGrid.RowDefinitions.RemoveRange(0, MainGrid.RowDefinitions.Count - 1);
                    int tabIndex = 0;
                    // The "as" cast yields null for an unexpected result type, and the null check
                    // below then leaves only the "All" row.
                    groups = e.Result as List<BDGroup>;
                    MainGrid.Dispatcher.Invoke(() =>
                    {
                        // The "All" row is a made-up group with GroupSys 0, which btn_Click reads
                        // as "no group filter"; it always takes TabIndex 0.
                        BDGroup group = new BDGroup();
                        group.GroupSys = 0;
                        group.Name = "All";
                        CreateRow(group, tabIndex++);
                    }
                    );

                    if (groups != null)
                    {
                        foreach (var item in groups)
                        {
                            // Invoke runs the lambda synchronously, so tabIndex increases in list
                            // order, giving 1, 2, 3… after "All".
                            MainGrid.Dispatcher.Invoke(() =>
                            {
                                BDGroup group = item;
                                CreateRow(group, tabIndex++);
                            }
                            );
                        }
                    }
                }
                else
                {
                    // A failed query shows the error and leaves the rows from any earlier load in
                    // place.
                    AdvMessageBox.Show(e.Error, "Error", AdvMessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        private void CreateRow(BDGroup group, int tabIndex)
        {
            RowDefinition rd = new RowDefinition();
            rd.Height = new GridLength(rowHeight, GridUnitType.Pixel);
            // Inserting before the last definition keeps the trailing row last; the new row's
            // index is therefore Count - 2. For example, a grid with one row definition gets 2
            // definitions, and the button goes in row 0.
            MainGrid.RowDefinitions.Insert(MainGrid.RowDefinitions.Count - 1, rd);
            int row = MainGrid.RowDefinitions.Count - 2;

            UIElement groupButton = CreateGroupButton(group, tabIndex);
            Grid.SetRow(groupButton, row);
            MainGrid.Children.Add(groupButton);
        }

        private UIElement CreateGroupButton(BDGroup group, int tabIndex)
        {
            Button btn = new Button
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Functions.ConvertToColor("#D9DCE8")),
            };
            btn.Click += btn_Click;
            btn.Margin = new Thickness(40, 4, 40, 4);
            btn.Content = group.Name;
            btn.FontSize = 0.6 * rowHeight;
            btn.Name = "btn" + group.GroupSys.ToString();
            // btn_Click reads the group's key back from Tag; Name is only derived from the same
            // key.
            btn.Tag = group.GroupSys;
            btn.IsTabStop = true;
            btn.TabIndex = tabIndex;
            return btn;
        }

        void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                // Filter values from an earlier board view are dropped whenever a group is chosen,
                // including "All".
                EBOfflineData.StatusBoardFilterValues.Clear();
                int sys = Convert.ToInt32(btn.Tag);
                // Only a positive key selects a group; 0 from the "All" row, or any non-positive
                // key, clears the selection.
                if (sys > 0)
                {
                    EBOfflineData.StatusBoardByGroup = new BDItem<int>() { Sys = sys, Name = btn.Content.ToString() };
                }
                else
                {
                    EBOfflineData.StatusBoardByGroup = null;
                }
                // GroupName is the button's caption, so the "All" row passes the text "All".
                LoadForm.LoadContainAreaUC(new StatusBoardControlEventArgs(Views.StatusBoardUsersList, ControlEventArgs) { GroupName = Convert.ToString(btn.Content) });
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void StatusBoardGroupListUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // RunWorkerAsync throws while the worker is busy, so a repeated Loaded event
                // during a load is ignored.
                if (!bwLoading.IsBusy)
                {
                    bwLoading.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void ScrollViewer_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            Control_ManipulationDelta(sender, e);
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the feedback handled stops the window from being dragged when touch
            // scrolling reaches the end.
            e.Handled = true;
        }
    }
}
