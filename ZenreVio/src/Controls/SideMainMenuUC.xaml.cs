/*
 * Slide-out side menu. Each menu button closes the menu and opens a settings view, with the
 * main-options and settings pages placed above it as parents; close-settings goes back to main
 * options. As in the tiled menu, only connection settings opens without a valid configuration. The
 * menu also exits the application and opens the kiosk, retrying once after an
 * EndpointNotFoundException and re-initializing the serial port listener when opening fails. The
 * kiosk button is shown only when DASettings.ShowOpenKioskButton is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ServiceModel;
using System.Diagnostics;
using DAEIOBoard;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio.Controls
{
   
    public partial class SideMainMenuUC : UserControl
    {
        public SideMainMenuUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any mouse press on the grid toggles the menu, so clicking beside the buttons hides it.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow.GetInstance.baseUserControl1.ShowHideSideMenu();
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button btn)
                {
                    MainWindow.GetInstance.baseUserControl1.ShowHideSideMenu();
                    var view = GetView(btn);
                    // Main options opens with no parent; every other view gets the chain Settings
                    // then MainOptions as parents, e.g. menuHardware opens HardwareSettings whose
                    // parent is Settings, whose parent is MainOptions.
                    var controlEvent = view == Views.MainOptions ? new ControlEventArgs(view, null) : new ControlEventArgs(view, new ControlEventArgs(Views.Settings, new ControlEventArgs(Views.MainOptions, null)));
                    if (view == Views.ConnectionSettings || MainWindow.HasValidConfigurations)
					{
						LoadForm.LoadContainAreaUC(controlEvent);
					}
					else
					{
						AdvMessageBox.Show("Application settings are not configured yet.", "ZenreVio", AdvMessageBoxIcon.Error);
					}
				}
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private Views GetView(Button button)
        {
            switch (button.Name)
            {
                case nameof(menuConnection):
                    return Views.ConnectionSettings;
                case nameof(menuSystem):
                    return Views.SystemSettings;
                case nameof(menuHardware):
                    return Views.HardwareSettings;
                case nameof(menuRollCall):
                    return Views.RollCallProfiles;
                case nameof(menuActions):
                    return Views.ActionSetting;
                case nameof(menuStatusBoard):
                    return Views.StatusBoardSettings;
                // Close-settings and any unnamed button both lead to main options.
                case nameof(btnCloseSettings):
                    return Views.MainOptions;
                default:
                    return Views.MainOptions;
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void btnOpenKiosk_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.GetInstance.baseUserControl1.ShowHideSideMenu();
            try
            {
                // The kiosk is opened first with false; only an EndpointNotFoundException leads to
                // a second attempt with true.
                MainWindow.GetInstance.InternalOpenKiosk(false);
            }
            catch (EndpointNotFoundException endpointException)
            {
                Trace.WriteLine(endpointException);
                try
                {
                    MainWindow.GetInstance.InternalOpenKiosk(true);

                }
                catch (Exception ex)
                {
                    AdvMessageBox.Show(ex);
                    // When the retry also fails, the serial port listener is set up again after
                    // the error is shown.
                    MainWindow.GetInstance.serialPortListener.Init();
                }
                
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
                MainWindow.GetInstance.serialPortListener.Init();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.ShowHideKioskButton();
        }

        public void ShowHideKioskButton()
        {
            // The button is collapsed when the setting is off, so it takes no space in the menu.
            btnOpenKiosk.Visibility = DASettings.ShowOpenKioskButton ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
