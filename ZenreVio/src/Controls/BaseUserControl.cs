/*
 * Acts as the shell that frames every page: header, content area, lock-screen overlay, breadcrumb,
 * side menu and footer status labels. Content assigned through SurfaceContent, which is the XAML
 * content property, is routed one of two ways. A lock control goes into the overlay; anything else
 * replaces the page, with the overlay shown while input is locked. Status setters mostly skip
 * writes that would not change anything. Breadcrumb, menu-bar and camera calls are passed on to
 * the child controls.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ZenreVio.ControlsEventArgs;
using Brushes = System.Windows.Media.Brushes;

namespace ZenreVio.Controls
{
    [ContentProperty("SurfaceContent")]
    public partial class BaseUserControl : UserControl
    {
        public BaseUserControl()
        {
            InitializeComponent();
            lblVersionNum.Text =
                $"© {DateTime.Today.Year} Sytaria | v {Assembly.GetExecutingAssembly().GetName().Version.ToString(4)}";
        }

        /// <summary>
        /// The overlay can be Visible with no children when input is locked but no lock control was
        /// added, so both conditions are checked.
        /// </summary>
        public bool IsLockScreenVisible => lockScreenArea.Visibility == Visibility.Visible && lockScreenArea.Children.Count > 0;

        public object SurfaceContent
        {
            get { return contentArea.Content; }
            set
            {
                // A lock control leaves the current page in contentArea untouched. Clearing first
                // keeps at most one lock control in the overlay.
                if (value is LockMusteringUC lockUc)
                {
                    lockScreenArea.Children.Clear();
                    lockScreenArea.Children.Add(lockUc);
                    lockScreenArea.Visibility = Visibility.Visible;
                    return;
                }
                // The overlay covers the new page whenever input is locked, except for an
                // ActivationFormUC flagged as an admin password form. Hidden keeps the overlay's
                // layout slot.
                Visibility visibility = DAEIOBoard.DASettings.InputLocked &&
                                        (!(value is ActivationFormUC activationFormUc) || !activationFormUc.IsAdminPassword)
                    ? Visibility.Visible
                    : Visibility.Hidden;
                lockScreenArea.Visibility = visibility;
                contentArea.Content = value;
                // This is an exact type match, so classes derived from MainOptionsUC take the
                // single-row branch. Only MainOptionsUC spans both rows 0 and 1.
                if (value.GetType() == typeof(MainOptionsUC))
                {
                    Grid.SetRow(contentArea, 0);
                    Grid.SetRowSpan(contentArea, 2);
                }
                else
                {
                    Grid.SetRow(contentArea, 1);
                    Grid.SetRowSpan(contentArea, 1);
                }
            }
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            double height = SystemParameters.WorkArea.Height;
            // The header takes 8% and the footer 6% of the work-area height; a 1040 px work area
            // gives 83.2 and 62.4.
            HeaderRow.Height = new GridLength(height*.08);
            FooterRow.Height = new GridLength(height*.06);
        }

        public void LoadBreadCrumb(System.Collections.Generic.List<ControlEventArgs> BreadCrumbItems)
        {
            // The items must be assigned before LoadBreadCrumb, which builds from them.
            breadCrumbControl.BreadCrumbItems = BreadCrumbItems;
            breadCrumbControl.LoadBreadCrumb();
        }

        public void SetMessageText(string message, Color? color)
        {
            // The first word is the text before the first space. A message with no space yields an
            // empty word, so a bare "Connected" falls into the plain-message branch.
            int spaceIndex = message.IndexOf(' ');
            string firstWord = spaceIndex < 0 ? string.Empty : message.Substring(0, spaceIndex);
            if (firstWord == "Connected")
            {
                lblConnect.Text = firstWord;
                lblConnect.Foreground = new SolidColorBrush(GlobalData.PresentColor);
                connectionSwatch.Fill = new SolidColorBrush(GlobalData.PresentColor);
                // The remainder keeps its leading space, so "Connected to relay" shows " to
                // relay".
                lblMessage.Text = message.Substring(message.IndexOf(' '));
            }
            else if (firstWord == "Disconnected")
            {
                lblConnect.Text = firstWord;
                lblConnect.Foreground = new SolidColorBrush(GlobalData.NotPresentColor);
                connectionSwatch.Fill = new SolidColorBrush(GlobalData.NotPresentColor);
                lblMessage.Text = message.Substring(message.IndexOf(' '));
            }
            else
            {
                // The label foreground is not reset here, but an empty label shows nothing anyway.
                lblConnect.Text = "";
                connectionSwatch.Fill = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#20282E"));
                lblMessage.Text = message;
            }
            // A null color keeps the current foreground, and a new brush is only created when the
            // color actually changes.
            if (color.HasValue && color.Value != lblMessage.Foreground.GetColor())
            {
                lblMessage.Foreground = new SolidColorBrush(color.Value);
            }
        }

        public void SetRefreshingInText(string text)
        {
            if (lblRefreshingIn.Text == text)
            {
                return;
            }
            lblRefreshingIn.Text = text;
        }

        public void ShowUpdatePendingText()
        {
            if (TopPanel.Visibility != Visibility.Visible)
            {
                TopPanel.Visibility = Visibility.Visible;
            }
        }

        public void HideUpdatePendingText()
        {
            if (TopPanel.Visibility == Visibility.Visible)
            {
                TopPanel.Visibility = Visibility.Collapsed;
            }
        }

        public bool UpdatePendingTextIsVisible()
        {
            return TopPanel.Visibility == Visibility.Visible;
        }

        public void SetUpdatePendingText(string text)
        {
            // Null or empty text is ignored, so this method cannot clear the label.
            if (string.IsNullOrEmpty(text) || lblUpdatePending.Text == text)
            {
                return;
            }

            lblUpdatePending.Text = text;
        }

        public string GetMessageText()
        {
            return lblMessage.Text;
        }

        public void ShowHideBreadCrumbItems(ControlEventArgs e)
        {
            breadCrumbControl.ShowHideBreadCrumbItems(e);
        }

        public void SetInputDeviceStatus(string statusMessage)
        {
            lblRelayDeviceStatus.Text = statusMessage;
        }

        public void ShowHideSideMenu()
        {
            // Both overloads refresh the kiosk button before changing visibility. This one toggles
            // between Visible and Collapsed.
            sideMenuUC.ShowHideKioskButton();
            sideMenuArea.Visibility = sideMenuArea.Visibility == Visibility.Visible
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        public void ShowHideSideMenu(bool showMenu)
        {
            sideMenuUC.ShowHideKioskButton();
            sideMenuArea.Visibility = showMenu
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public void ShowHideMenuBar(Views view)
        {
            // The menu bar shows or hides depending on whether the view counts as an admin view.
            breadCrumbControl.ShowHideMenuBar(ConsumerConfiguration.WebInputModuleExecutor.IsAdminViewActive(view));
        }

        public void UpdateCameraIcon(bool isCameraWindowOpen)
        {
            breadCrumbControl.UpdateCameraIcon(isCameraWindowOpen);
        }
    }
}
