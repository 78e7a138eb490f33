/*
 * Shows the mustering lock screen. Loading it sets the shared InputLocked flag in DASettings and
 * decides, from the same settings, whether events pass through and which lock message appears. The
 * admin PIN button opens the Activation view, passing this control's arguments as parent.
 */
#region Using

using System;
using System.Windows;

using DASettings = DAEIOBoard.DASettings;

#endregion

namespace ZenreVio.Controls
{
    public partial class LockMusteringUC
    {
        #region Fields

        protected bool IsDataLoaded { get; set; }
        #endregion

        public LockMusteringUC()
        {
            InitializeComponent();
        }

        public LockMusteringUC(ControlsEventArgs.ControlEventArgs e)
            : this()
        {
            ControlEventArgs = e;

            // Hides the breadcrumb while the lock screen is shown.
            e.BreadCrumbSettings.BreadCrumbVisible = false;
        }

        private void LockMusteringUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadData();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        public void LoadData()
        {
            IsDataLoaded = false;

            // Sets the shared lock flag each time data loads, not only on first load.
            DASettings.InputLocked = true;

            //-----DisableMechanism
            passthruEvents.IsHitTestVisible = DASettings.InputDisableMustering;
            // The configured lock message replaces the markup text only when it is enabled;
            // otherwise the existing text stays and the message is hidden.
            lockMessage.Text = DASettings.InputEnableLockMessage
                                ? DASettings.InputLockMessage
                                : lockMessage.Text;
            lockMessage.Visibility = DASettings.InputEnableLockMessage
                                        ? Visibility.Visible
                                        : Visibility.Hidden;
        }

        private void btnAdminPIN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Errors during navigation are shown in a message box, leaving the lock screen in
                // place.
                LoadForm.LoadContainAreaUC(new ControlsEventArgs.ControlEventArgs(Views.Activation, ControlEventArgs));
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }
    }
}
