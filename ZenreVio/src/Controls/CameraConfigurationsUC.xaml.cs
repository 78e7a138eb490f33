/*
 * Shows the available cameras and two camera switches, and writes the user's choices back to
 * DAEIOBoard.DASettings. When the Loaded handler runs, LoadData fills the combo box from
 * CameraHelper and copies the two stored flags onto the switches. After that, the selection
 * handler writes the chosen list position to DefaultCamera, and the switch handler writes each
 * switch's value to its matching setting.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZenreVio.Controls
{
    public partial class CameraConfigurationsUC : BaseControl
    {
        public CameraConfigurationsUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the XAML is built before the event args are
        /// stored.
        /// </summary>
        public CameraConfigurationsUC(ControlsEventArgs.ControlEventArgs e)
         : this()
        {
            ControlEventArgs = e;
        }

        private void CameraConfigurationsUC_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadData();
            }
            catch (Exception ex)
            {
                // A failure anywhere in LoadData is shown to the user in a message box instead of
                // escaping the Loaded event.
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void LoadData()
        {
            PopulateCameraDropdown();
            BtnRememberLastCamera.Value = DAEIOBoard.DASettings.RememberLastUsed;
            BtnShowCameraToggleInPip.Value = DAEIOBoard.DASettings.ShowCameraToggleInPip;
        }

        private void PopulateCameraDropdown()
        {
            // Clearing first keeps a repeated load from adding every camera twice.
            CBAvailableCameras.Items.Clear();
            List<string> cameras = Classes.CameraHelper.GetAvailableCameras();
            for (int i = 0; i < cameras.Count; i++) 
            {
                CBAvailableCameras.Items.Add(cameras[i]);

                // DefaultCamera is a list position, not a name. If it is negative or not below the
                // camera count, no entry gets selected.
                if(i == DAEIOBoard.DASettings.DefaultCamera)
                {
                    CBAvailableCameras.SelectedIndex = i;   
                }
            }
        }

        private void SelectedCameraChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;

            // Skips changes raised before the combo box is loaded, and the -1 that an empty or
            // cleared list reports, so neither overwrites the stored DefaultCamera.
            if(!comboBox.IsLoaded || comboBox.SelectedIndex == -1)
            {
                return;
            }

            DAEIOBoard.DASettings.DefaultCamera = comboBox.SelectedIndex;
        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        { 
            SwitchButton button = (SwitchButton)sender;

            // The switch is identified by its XAML Name. A switch with any other name changes
            // nothing.
            if (button.Name == "BtnRememberLastCamera")
            {
                DAEIOBoard.DASettings.RememberLastUsed = button.Value;
            }
            else if (button.Name == "BtnShowCameraToggleInPip")
            {
                DAEIOBoard.DASettings.ShowCameraToggleInPip = button.Value;
            }
        }
    }
}
