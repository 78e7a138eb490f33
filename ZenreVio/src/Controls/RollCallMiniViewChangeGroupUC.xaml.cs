/*
 * Small page that sets the roll-call profile's change-group default. The ON and OFF buttons each
 * store true or false in EBOfflineData.DefaultRollCallProfileValues.ChangeGroup and then return
 * one breadcrumb. Any error is shown in a message box and does not end the application.
 */
using System;
using System.Windows;
using DAEIOBoard;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio.Controls
{
    public partial class RollCallMiniViewChangeGroupUC : BaseControl
    {

        public RollCallMiniViewChangeGroupUC()
        {
            InitializeComponent();
        }

        public RollCallMiniViewChangeGroupUC(ControlEventArgs e) : this()
        {
            this.ControlEventArgs = e;
        }

        private void btnON_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The value is stored before navigating back, so the earlier page sees it.
                EBOfflineData.DefaultRollCallProfileValues.ChangeGroup = true;
                MainWindow.BackBreadCrumb();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void btnOFF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EBOfflineData.DefaultRollCallProfileValues.ChangeGroup = false;
                MainWindow.BackBreadCrumb();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }
    }
}
