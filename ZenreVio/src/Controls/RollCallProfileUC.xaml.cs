/*
 * A WPF screen that shows one person's roll-call profile and lets the operator mark them present,
 * not present or skipped. It works in two modes. Opened from a user status, it loads that
 * contact's single active roll-call detail. Opened with roll-call data, it receives a header, a
 * detail list and a start index, and walks forward through that list. Each mark is saved to the
 * local database and may start a sync before the next entry is shown; when the list runs out, the
 * screen navigates back through the breadcrumbs. The person's Face ID state is fetched in the
 * background and reaches the bound properties through PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.ControlsEventArgs;
using ZenreVio.Services.Facial.Safr;
using ZenreVio.Services.Facial.Safr.Models;
using Microsoft.Win32;
using GlobalLibrary;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for RollCallProfileUC.xaml
    /// </summary>
    public partial class RollCallProfileUC : BaseControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Header of the roll call being worked through; it stays null when the screen is opened
        /// from a user status.
        /// </summary>
        BDRollCallHeaders rcHeader;
        /// <summary>
        /// Details being walked; _currentDetailsIndex points into this list and may run one past
        /// its end, which means the list is finished.
        /// </summary>
        List<BDRollCallDetails> rcDetails = new List<BDRollCallDetails>();
        int currentDetailsIndex = 0;
        /// <summary>
        /// The person on screen; the Face ID lookup compares against this to drop results for
        /// someone who is no longer shown.
        /// </summary>
        private BDUsersStatuses _currentUser;
        private Person _personFaceInfo;
        /// <summary>
        /// Backs the three computed Face ID properties below; it is reset to false for each person
        /// until their lookup completes.
        /// </summary>
        private bool _hasFaceId = false;
        private string _iconPathPrefix = @"/ZenreVio;component/Images/Facial/face-id-icon-";
        public event PropertyChangedEventHandler PropertyChanged;

        public string FaceRegStatus => !_hasFaceId ? "Unregsitered" : "Registered";

        public string FaceRegStatusIconBlack => _iconPathPrefix + (_hasFaceId ? "black-check.png" : "black.png");

        public string FaceRegStatusIconWhite => _iconPathPrefix + (_hasFaceId ? "white-check.png" : "white.png");

        public RollCallProfileUC()
        {
            this.InitializeComponent();
            // Binding the control to itself lets bindings resolve against FaceRegStatus and the
            // icon properties on this instance.
            this.DataContext = this;

        }

        public RollCallProfileUC(ControlEventArgs e) : this()
        {
            // The camera window stays open on this screen (MusterPip.CloseIfUserMovedToOtherScreen).
            e.BreadCrumbSettings.CameraIconVisible = true;
            this.ControlEventArgs = e;
            // The handler runs once straight away and is then subscribed; OnShowingNewUserControl
            // removes the subscription.
            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
         
            if (e is UserStatusControlEventArgs userStatusEventArgs)
            {
                txtName.Text = userStatusEventArgs.ItemName;
                // FirstOrDefault yields null when the contact is in no active roll call, so the
                // list holds one null entry and the profile shows "NOT IN ROLL CALL".
                rcDetails.Add(DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallDetails>
                    (DACommon.CurrentObject.DALocal.GetRollCallDetailsQuery(contactSys: userStatusEventArgs.User.ContactSys, activeRollCallOnly: true)).FirstOrDefault());
                this.LoadRollCallDetails(userStatusEventArgs.User, rcDetails[currentDetailsIndex]);
            }
            else if (e is RollCallDataControlEventArgs data)
            {
                this.rcHeader = data.Header;
                this.rcDetails = data.Details;
                this.currentDetailsIndex = data.CurrentDetailsIndex;
                this.txtName.Text = data.ItemName;
                LoadRollCallDetails();
            }
        }

        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            // SystemEvents is static, so leaving the handler attached would keep this control
            // referenced after it leaves the screen.
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Starting at the current index, this moves forward past details that already have a
        /// Timestamp (already marked), unless the list has a single entry. For example, with
        /// [marked, marked, unmarked] and index 0, it recurses to index 2 and shows the third
        /// person. If every remaining entry is marked, the index reaches Count and the screen goes
        /// back.
        /// </summary>
        private void LoadRollCallDetails()
        {
            if (currentDetailsIndex >= 0 && currentDetailsIndex < rcDetails.Count)
            {
                if (rcDetails[currentDetailsIndex].Timestamp == null || rcDetails.Count == 1)
                {
                    LoadRollCallDetails(rcDetails[currentDetailsIndex].UserStatus, rcDetails[currentDetailsIndex]);
                }
                else
                {
                    currentDetailsIndex++;
                    LoadRollCallDetails();
                }
            }
            else
            {
                // Coming from the mini-view search goes back three breadcrumbs instead of one.
                if (this.ControlEventArgs.ParentControlEventArgs != null && this.ControlEventArgs.ParentControlEventArgs.View == Views.StatusBoardByRollCallMiniViewSearch)
                {
                    MainWindow.BackBreadCrumb(3);
                }
                else
                {
                    MainWindow.BackBreadCrumb(1);
                }
            }
        }
        /// <summary>
        /// Fills every field for one person; rcDetail being null is the "not in roll call" case.
        /// _currentUser is set before anything else so that a Face ID lookup still running for the
        /// previous person is ignored.
        /// </summary>
        private void LoadRollCallDetails(BDUsersStatuses user, BDRollCallDetails rcDetail = null)
        {
            if (user == null)
                return;
            _currentUser = user;


            List<BDCustomColumns> customColumns = GetCustomColumns();

            BitmapImage bmp = null;
            Trace.WriteLine("RollCallProfile - Loading profile: " + user.ContactSys);

            // The view is reset to a loading state first, so nothing from the previous person
            // stays visible while this one loads.
            viewerProfileInfo.ScrollToTop();
            lblLoading.Visibility = Visibility.Visible;
            imgProfile.Visibility = Visibility.Hidden;
            lblNoImage.Visibility = Visibility.Hidden;
            txtGroupNameLocationName.Text = String.Empty;

            if (!String.IsNullOrWhiteSpace(user.ContactPictureLocation))
            {
                bmp = Functions.GetPersonImage(user.ContactPictureLocation);
                if (bmp == null)
                {
                    MainWindow.GetInstance.SetTextMessage("Could not load user's image, please try again later.", System.Windows.Media.Colors.Yellow);
                }
            }

            if (bmp != null)
            {
                imgProfile.Source = bmp;
                // The image width is kept between a fifth and a quarter of the primary screen; on
                // a 1920-pixel-wide screen that is 384 to 480.
                imgProfile.MinWidth = System.Windows.SystemParameters.PrimaryScreenWidth / 5;
                imgProfile.MaxWidth = System.Windows.SystemParameters.PrimaryScreenWidth / 4;

                // A remote image that is still downloading keeps the loading label until one of
                // the two handlers swaps the visibility.
                if (bmp.IsDownloading)
                {
                    bmp.DownloadCompleted += bmp_DownloadCompleted;
                    bmp.DownloadFailed += bmp_DownloadFailed;
                }
                else
                {
                    lblLoading.Visibility = Visibility.Hidden;
                    imgProfile.Visibility = Visibility.Visible;
                }
            }
            else
            {
                lblLoading.Visibility = Visibility.Hidden;
                lblNoImage.Visibility = Visibility.Visible;
            }

            // Without a header (user-status mode), the enum's default sort order formats the name.
            txtName.Text = user.FormatFullName(rcHeader?.SortOrderMode ?? default(UserNameSortOrderModes));
            // The breadcrumb reads ItemName, so it is refreshed right after.
            this.ControlEventArgs.ItemName = txtName.Text ?? "";
            MainWindow.RefreshBreadCrumb();

            System.Windows.Media.SolidColorBrush color;
            // Three outcomes: no detail gives NOT IN ROLL CALL, a null RollCallValue gives
            // UNKNOWN, and otherwise the status text decides between PRESENT and NOT PRESENT.
            if (rcDetail == null)
            {
                color = new System.Windows.Media.SolidColorBrush(GlobalData.UnKnownColor);
                txtMarked.Text = "NOT IN ROLL CALL";
            }
            else
            {
                if (rcDetail.RollCallValue != null)
                {

                    bool isPresent = rcDetail.RollCallStatusText == "PRESENT";

                    color = new System.Windows.Media.SolidColorBrush(isPresent ? GlobalData.PresentColor : GlobalData.NotPresentColor);
                    txtMarked.Text = isPresent ? "PRESENT" : "NOT PRESENT";
                }
                else
                {
                    color = new System.Windows.Media.SolidColorBrush(GlobalData.UnKnownColor);
                    txtMarked.Text = "UNKNOWN";
                }
            }
            circleMarked.Fill = txtMarked.Foreground = color;
            lblMarked.Background = System.Windows.Media.Brushes.White;

            // Builds "groups (location)"; for example "Alpha" and "HQ" give "Alpha (HQ)", and with
            // no groups it is just "HQ". The tooltip is set again below so it carries the appended
            // text.
            txtGroupNameLocationName.Text = user.GroupList ?? "";
            txtGroupNameLocationName.ToolTip = txtGroupNameLocationName.Text;

            if (!string.IsNullOrEmpty(user.OrganizationLocationName))
            {
                if (!string.IsNullOrEmpty(txtGroupNameLocationName.Text))
                {
                    txtGroupNameLocationName.Text += $" ({user.OrganizationLocationName})";
                }
                else
                {
                    txtGroupNameLocationName.Text = user.OrganizationLocationName;
                }
            }
            txtGroupNameLocationName.ToolTip = txtGroupNameLocationName.Text;


            txtStatus.Text = user.Status.ToUpper();
            if (user.DateUpdated.HasValue)
            {

                txtUpdateTime.Text = "- Updated " +
                    Functions.GetFormattedDateTime(user.DateUpdated.Value);
            }
            txtEmail.Text = user.EmailAddress ?? string.Empty;
            txtPhone.Text = Functions.FormatPhoneNumber(customColumns, CustomColumnMappedColumn.GeneralField1, user.Phone) ?? string.Empty;
            txtCell.Text = Functions.FormatPhoneNumber(customColumns, CustomColumnMappedColumn.Cell, user.Cell) ?? string.Empty;

            // The resolved name is written back onto the user object; a LocationSys of zero or
            // less, or no matching row, gives "Unknown".
            if (user.LocationSys > 0)
            {
                var location = DACommon.CurrentObject.DALocal.LoadSQL<BDLocation>
                        (DACommon.CurrentObject.DALocal.GetLocationsQuery(user.LocationSys)).FirstOrDefault();
                user.LocationName = location != null ? location.ToString() : "Unknown";
            }
            else
            {
                user.LocationName = "Unknown";
            }

            txtPrimaryLocation.Text = user.OrganizationLocationName ?? string.Empty;
            txtStatusLocation.Text = user.LocationName ?? "Unknown";
            txtComment.Text = user.Comment ?? string.Empty;
            // Runs last; its result arrives later, on the UI thread.
            LoadBiometricsInfo(user);
        }


        private void bmp_DownloadCompleted(object sender, EventArgs e)
        {
            try
            {
                lblLoading.Visibility = Visibility.Hidden;
                imgProfile.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void bmp_DownloadFailed(object sender, System.Windows.Media.ExceptionEventArgs e)
        {
            lblLoading.Visibility = Visibility.Hidden;
            lblNoImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Marking the feedback as handled stops WPF from shifting the window when touch panning
        /// reaches the end of the scroll area.
        /// </summary>
        private void viewerProfileInfo_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void viewerProfileInfo_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            this.Control_ManipulationDelta(sender, e);
        }

        /// <summary>
        /// Each column whose DataTypeFormatSys is positive gets its matching format attached, or
        /// null when none matches; the phone formatting uses these formats.
        /// </summary>
        private static List<BDCustomColumns> GetCustomColumns()
        {
            List<BDCustomColumns> customColumns = DACommon.CurrentObject.DALocal.LoadSQL<BDCustomColumns>(DACommon.CurrentObject.DALocal.GetCustomColumnsQuery());
            List<BDDataTypeFormats> dataTypes = DACommon.CurrentObject.DALocal.LoadSQL<BDDataTypeFormats>(DACommon.CurrentObject.DALocal.GetDataTypeFormatsQuery());
            foreach (var item in customColumns)
            {
                if (item.DataTypeFormatSys > 0)
                {
                    item.DataTypeFormat = dataTypes.FirstOrDefault(x => x.DataTypeFormatSys == item.DataTypeFormatSys);
                }
            }
            return customColumns;
        }

        /// <summary>
        /// true marks present, false marks not present and null is a skip. In user-status mode the
        /// contact and value are first handed to Functions.OpenRollCallProfile. The current detail
        /// is then stamped, flagged for sync and saved, and the screen either loads the default
        /// roll-call view or advances to the next entry.
        /// </summary>
        private void SetRollCallValue(bool? rollCallValue = null)
        {

            if (!(ControlEventArgs is RollCallDataControlEventArgs))
            {
                Functions.OpenRollCallProfile(_currentUser.ContactSys, null, true, rollCallValue: rollCallValue);
            }

            BDRollCallDetails currentDetail = null;
            if (currentDetailsIndex >= 0 && currentDetailsIndex < rcDetails.Count)
            {
                currentDetail = rcDetails[currentDetailsIndex];
            }

            if (currentDetail != null)
            {
                currentDetail.RollCallValue = rollCallValue;
                // A skip clears the Timestamp; a set Timestamp is what makes LoadRollCallDetails
                // pass over the entry later.
                currentDetail.Timestamp = rollCallValue == null ? null : DateTime.Now;
                currentDetail.SyncRequired = true;
                currentDetail.DateUpdated = DateTime.Now;
                DACommon.CurrentObject.DALocal.ExecuteNonQuery(
                 DACommon.CurrentObject.DALocal.InsertUpdateRollCallDetailsQuery(currentDetail), false);
                // Only a present mark calls the group update.
                if (rollCallValue.HasValue && rollCallValue.Value)
                {
                    Functions.UpdateUserGroupAccordingToDefaultRollCallView(currentDetail.ContactSys);
                }

                // The sync call is not awaited, so navigation continues while it runs.
                if (DASettings.EnableAutoSynch)
                {
                    DACommon.CurrentObject.SyncEngine.SynchronizeAsync(SyncEngineRunMode.ScheduledAutoSync);


                }
            }


            // From the mini-view search, marking leads to the default roll-call view when one is
            // configured and found; otherwise the screen stays as it is.
            if (this.ControlEventArgs.View == Views.StatusBoardByRollCallMiniViewSearch)
            {
                if (DASettings.DefaultRollCallProfile != null)
                {
                    var view = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallViews>
                        (DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(DASettings.DefaultRollCallProfile)).FirstOrDefault();

                    if (view != null)
                    {

                        LoadForm.LoadContainAreaUC(new RollCallViewControlEventArgs(Views.RollCallMiniView, this.ControlEventArgs)
                        {
                            ItemName = view.RollCallViewName,
                            RollCallView = view,
                        });
                    }

                }
            }
            else
            {
                if (rcDetails != null)
                {
                    // The index advances even after a skip, so the skipped entry is not shown
                    // again in this pass.
                    currentDetailsIndex++;
                    LoadRollCallDetails();
                }
                else
                {
                    MainWindow.BackBreadCrumb(1);
                }
            }

        }

        private void btnPresent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetRollCallValue(true);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnNotPresent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetRollCallValue(false);
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetRollCallValue();
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Leaves without saving anything.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.BackBreadCrumb(1);
        }

        /// <summary>
        /// Without a facial recognition integration, the biometrics rows collapse to zero height
        /// and the top button is hidden, and no lookup is made.
        /// </summary>
        private void LoadBiometricsInfo(BDUsersStatuses user)
        {
            if (DASettings.FacialRecognitionIntegration == null)
            {
                BiometricsHeader.Height = BiometricsRow.Height = new GridLength(0);
                BtnBiometricTop.Visibility = Visibility.Hidden;
                return;
            }

            // The previous person's face info is dropped, so it is never shown or passed on for
            // this person.
            this._personFaceInfo = null;
            _hasFaceId = false;

            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += new DoWorkEventHandler(delegate (object sender, DoWorkEventArgs e)
            {
                // DoWork runs off the UI thread, so blocking on Result does not freeze the screen.
                // An exception here reaches the completion handler as e.Error.
                var result = Task.Run(async () =>
                {
                    SafrApi safrApi = new SafrApi();

                    return await safrApi.GetPersonByContactSys(user.ContactSys);
                });
                e.Result = result.Result;
            });
            // BackgroundWorker raises this on the thread that started it, here the UI thread, so
            // the fields and notifications below are set there.
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                // A lookup for an earlier person can end after the next person is shown; its
                // result is dropped.
                if (user != _currentUser)
                    return;

                if (e.Error != null)
                {
                    MainWindow.GetInstance.SetTextMessage("Could not load Face ID status, please try again later.", System.Windows.Media.Colors.Yellow);
                }
                else
                {
                    this._personFaceInfo = (Person)e.Result;
                    _hasFaceId = _personFaceInfo?.HasFaceId ?? false;
                }

                // Raised on failure too, so the bindings re-read the reset state and show the
                // person as unregistered.
                NotifyPropertyChanged("FaceRegStatus");
                NotifyPropertyChanged("FaceRegStatusIconBlack");
                NotifyPropertyChanged("FaceRegStatusIconWhite");
            });
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// FaceInfo may still be null if the lookup has not finished or failed; the index lets the
        /// registration screen know where this person is in the list.
        /// </summary>
        private void GoToFaceRegistration(object sender, RoutedEventArgs e)
        {
            LoadForm.LoadContainAreaUC(new UserFaceRegControlEventArgs(Views.FaceRegistration, this.ControlEventArgs)
            {
                ItemName = "Face Registration",
                User = this._currentUser,
                FaceInfo = this._personFaceInfo,
                CurrentUserIndexInList = currentDetailsIndex
            });
        }

        #region === Helpers ===
        /// <summary>
        /// The Face ID properties are computed getters with no setters, so callers pass their names
        /// explicitly instead of relying on CallerMemberName.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
