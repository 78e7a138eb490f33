/*
 * Handles two buttons that set the name sort order in the shared
 * EBOfflineData.CustomRollCallProfileValues and then call MainWindow.BackBreadCrumb(1); any
 * exception is shown through AdvMessageBox instead of propagating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GlobalLibrary;
using HelperLibrary;

namespace ZenreVio.Controls
{
    public partial class SortByFilterUC : BaseControl
    {
        public SortByFilterUC()
        {
            InitializeComponent();
        }

        public SortByFilterUC(ControlsEventArgs.ControlEventArgs e)
            : this()
        {
            ControlEventArgs = e;
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EBOfflineData.CustomRollCallProfileValues.SortOrder = UserNameSortOrderModes.FirstNameLastName;
                // The sort order is stored before this call, so the value is already set even if
                // BackBreadCrumb throws.
                MainWindow.BackBreadCrumb(1);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EBOfflineData.CustomRollCallProfileValues.SortOrder = UserNameSortOrderModes.LastNameFirstName;
                MainWindow.BackBreadCrumb(1);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }
    }
}
