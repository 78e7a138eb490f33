using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DAEIOBoard;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Top bar: the menu button of the settings screens, one button for each breadcrumb item,
    /// and the tools each screen turns on through its BreadCrumbSettings.
    /// </summary>
    public partial class BreadCrumbControl : UserControl
    {
        public BreadCrumbControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The main window's own breadcrumb list, first screen first.
        /// </summary>
        public List<ControlEventArgs> BreadCrumbItems { get; set; }

        /// <summary>
        /// Redraws the items. The list is handed in again each time, so the source is reset to
        /// read the current items and names.
        /// </summary>
        public void LoadBreadCrumb()
        {
            breadCrumbItems.ItemsSource = null;
            breadCrumbItems.ItemsSource = BreadCrumbItems;
        }

        /// <summary>
        /// Shows the breadcrumb and the tools that the screen's settings ask for; the check boxes
        /// show the current values of what they switch.
        /// </summary>
        public void ShowHideBreadCrumbItems(ControlEventArgs e)
        {
            var settings = e.BreadCrumbSettings;

            breadCrumbItems.Visibility = ToVisibility(settings.BreadCrumbVisible);
            btnSearch.Visibility = ToVisibility(settings.SearchVisible);
            chkMiniView.Visibility = ToVisibility(settings.FullMiniViewVisible);
            btnFilter.Visibility = ToVisibility(settings.FilterVisible);
            btnRefresh.Visibility = ToVisibility(settings.RefreshVisible);
            chkHideMustered.Visibility = ToVisibility(settings.MusterCheckBoxesVisible);
            chkGroupByMustered.Visibility = ToVisibility(settings.MusterCheckBoxesVisible);
            chkStatusColor.Visibility = ToVisibility(settings.StatusCheckBoxVisible);
            // The camera window musters by face or by barcode, so the icon needs one of them on.
            btnCamera.Visibility = ToVisibility(settings.CameraIconVisible &&
                (DASettings.FacialRecognitionIntegration != null || DASettings.BarcodeSetting != null));

            chkMiniView.IsChecked = MainWindow.ShowMiniView;
            chkHideMustered.IsChecked = DASettings.RollCallHideMustered;
            chkGroupByMustered.IsChecked = DASettings.RollCallGroupByMustered;
            chkStatusColor.IsChecked = DASettings.ShowStatusColor;
        }

        /// <summary>
        /// The menu button, which opens the settings side menu, is shown on the admin views only.
        /// </summary>
        public void ShowHideMenuBar(bool isAdminView)
        {
            btnMenu.Visibility = ToVisibility(isAdminView);
        }

        public void UpdateCameraIcon(bool isCameraWindowOpen)
        {
            btnCamera.IsChecked = isCameraWindowOpen;
        }

        private static Visibility ToVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// An earlier item goes back to that screen; the last item is the current screen and does
        /// nothing.
        /// </summary>
        private void BreadCrumbItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = ((FrameworkElement)sender).DataContext as ControlEventArgs;
                int index = BreadCrumbItems.IndexOf(item);
                int level = BreadCrumbItems.Count - 1 - index;
                if (index >= 0 && level > 0)
                {
                    MainWindow.BackBreadCrumb(level);
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.GetInstance.baseUserControl1.ShowHideSideMenu();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.Search, MainWindow.CurrentControlEventArgs));
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// The roll call list opens its own filter with the summary it left in HelperInfo, and the
        /// roll call mini view opens it as "Find Person/People"; any other screen opens the status
        /// board filter.
        /// </summary>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var current = MainWindow.CurrentControlEventArgs;
                if (current.View == Views.RollCallList || current.View == Views.RollCallMiniView)
                {
                    LoadForm.LoadContainAreaUC(new RollCallSummaryControlEventArgs(Views.RollCallListFilter, current) { Summary = current.HelperInfo });
                }
                else
                {
                    LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.StatusBoardFilter, current));
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Same as F5: starts a sync, after which the open board reloads.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DACommon.CurrentObject.SyncEngine.SynchronizeAsync();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void chkMiniView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow.ShowMiniView = chkMiniView.IsChecked == true;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void chkHideMustered_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DASettings.RollCallHideMustered = chkHideMustered.IsChecked == true;
                MainWindow.GetInstance.RefreshRollCallMiniView();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void chkGroupByMustered_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DASettings.RollCallGroupByMustered = chkGroupByMustered.IsChecked == true;
                MainWindow.GetInstance.RefreshRollCallMiniView();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// The status board applies the status colours when it is built, so the current screen
        /// is opened again.
        /// </summary>
        private void chkStatusColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DASettings.ShowStatusColor = chkStatusColor.IsChecked == true;
                LoadForm.LoadContainAreaUC(MainWindow.CurrentControlEventArgs);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Opens the face muster window, or closes it when it is open. The window clears the icon
        /// when it closes.
        /// </summary>
        private void btnCamera_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.FaceMuster, MainWindow.CurrentControlEventArgs));
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }
    }
}
