/*
 * Offers two routes into the status board. "All" clears any group selection and opens the users
 * list directly. "Group By" opens the group list control, whose buttons then choose a group.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for StatusBoardListByUC.xaml
    /// </summary>
    public partial class StatusBoardListByUC : BaseControl
    {
        public StatusBoardListByUC()
        {
            InitializeComponent();
        }

        public StatusBoardListByUC(ControlEventArgs e)
            : this()
        {
            ControlEventArgs = e;
        }

        private void btnALL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Null means no group filter; unlike the group list's "All" row, this route
                // neither clears StatusBoardFilterValues nor sets GroupName.
                EBOfflineData.StatusBoardByGroup = null;
                LoadForm.LoadContainAreaUC(new StatusBoardControlEventArgs(Views.StatusBoardUsersList, ControlEventArgs));
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnGroupBy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The current ControlEventArgs goes along with the group list view, so that
                // control receives this control's arguments.
                LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.StatusBoardGroupList, ControlEventArgs));
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }
    }
}
