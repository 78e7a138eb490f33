/*
 * Builds a touch screen with a leading "None" button and one button per group, from which the user
 * picks the group of the default roll call profile. The groups are loaded by a background worker
 * started when the control loads. When it completes, back on the UI thread, each group becomes a
 * new grid row holding a button whose Tag carries its GroupSys. Clicking a button stores that
 * group in EBOfflineData.DefaultRollCallProfileValues, with None stored as null, and goes back one
 * breadcrumb level.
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
    /// Lists "None" and the groups for the roll-call profile's Group row; the profile's current
    /// group is shown in the switch buttons' on colour.
    /// </summary>
    public partial class RollCallMiniViewFilterGroupUC : BaseControl
    {
        /// <summary>
        /// Loads the group list off the UI thread; it is disposed once another screen is shown.
        /// </summary>
        readonly BackgroundWorker bwLoading;
        double rowHeight;

        public RollCallMiniViewFilterGroupUC()
        {
            InitializeComponent();

            bwLoading = new BackgroundWorker();
            bwLoading.DoWork += bwLoading_DoWork;
            bwLoading.RunWorkerCompleted += bwLoading_RunWorkerCompleted;
            MainGrid.Width = SystemParameters.PrimaryScreenWidth;
            // Each button row is a tenth of the height a screen can use; for example, 800 gives
            // 80-pixel rows and, below, 48-pixel button text.
            rowHeight = 0.1 * MainWindow.UserControlHeight;
        }

        public RollCallMiniViewFilterGroupUC(ControlEventArgs e) : this()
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
            e.Result = DACommon.CurrentObject.DALocal.LoadSQL<BDGroup>(DACommon.CurrentObject.DALocal.GetGroupsQuery());
        }

        void bwLoading_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    // Tab order follows row order, starting at 0 with None.
                    int tabIndex = 0;
                    // GroupSys 0 marks the "None" entry.
                    CreateRow(new BDGroup() { GroupSys = 0, Name = "None" }, tabIndex++);
                    var groups = e.Result as List<BDGroup>;
                    if (groups != null)
                    {
                        foreach (var item in groups)
                        {
                            CreateRow(item, tabIndex++);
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
                Trace.WriteLine(ex.ToStringRecursive());
            }
        }

        private void CreateRow(BDGroup group, int tabIndex)
        {
            RowDefinition rd = new RowDefinition();
            rd.Height = new GridLength(rowHeight, GridUnitType.Pixel);
            // Inserting before the last row keeps that row at the end, so MainGrid must already
            // hold at least one row; with one row present, the new row takes index 0 and the old
            // one moves to 1.
            MainGrid.RowDefinitions.Insert(MainGrid.RowDefinitions.Count - 1, rd);

            // A profile with no group (null) compares as 0, so None is the highlighted button
            // then.
            Button btn = new Button
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Functions.ConvertToColor(
                    group.GroupSys == (EBOfflineData.DefaultRollCallProfileValues.GroupSys ?? 0) ? "#159AED" : "#D9DCE8")),
            };
            btn.Click += btn_Click;
            btn.Margin = new Thickness(40, 4, 40, 4);
            btn.Content = group.Name;
            btn.FontSize = 0.6 * rowHeight;
            btn.Tag = group.GroupSys;
            btn.IsTabStop = true;
            btn.TabIndex = tabIndex;
            // Count - 2 is the row just inserted, since the original last row now sits at Count -
            // 1.
            Grid.SetRow(btn, MainGrid.RowDefinitions.Count - 2);
            MainGrid.Children.Add(btn);
        }

        void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // None's Tag of 0, like any value not above 0, clears the profile's group.
                int sys = Convert.ToInt32(((Button)sender).Tag);
                EBOfflineData.DefaultRollCallProfileValues.GroupSys = sys > 0 ? sys : null;
                MainWindow.BackBreadCrumb();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void RollCallMiniViewFilterGroupUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The guard avoids starting a second run while one is still loading, which
                // BackgroundWorker would refuse with an exception.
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
            // Marking the feedback handled keeps WPF from shifting the window when a touch scroll
            // reaches its end.
            e.Handled = true;
        }
    }
}
