/*
 * Routes navigation requests to the main window's content area. LoadContainAreaUC maps the
 * requested view to a new control and first lets the control on screen veto the change. For some
 * views it also resets shared offline status board state, then hands the control to LoadControl,
 * which updates the menu bar, content and breadcrumb in that order. The roll call profile, keypad
 * and keyboard helpers build a specialised event argument and feed it back through
 * LoadContainAreaUC, so those screen changes take the same veto and breadcrumb path. The
 * FaceMuster view instead toggles a separate window held in a static field and leaves the content
 * area as it is.
 */
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.Controls;
using ZenreVio.ControlsEventArgs;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Controls;
using static DAEIOBoard.DACommon;

namespace ZenreVio
{
    public class LoadForm
    {
        /// <summary>
        /// Face muster window kept between calls, so a later FaceMuster request can close the
        /// window it opened instead of opening a second one.
        /// </summary>
        private static MusterPip _musterPip;

        /// <summary>
        /// Shows the view named by e.View. A null argument, a veto from the current control, or a
        /// view that yields no control leaves the content area unchanged.
        /// </summary>
        public static void LoadContainAreaUC(ControlEventArgs e)
        {
            if (e == null)
                return;

            // The side menu is hidden before the veto check, so it stays hidden even when the
            // current control cancels the navigation.
            MainWindow.GetInstance.baseUserControl1.ShowHideSideMenu(false);
            BaseControl ctrl = null;

            #region Before Showing New BaseUserControl Event

            // The view being left is captured before anything changes, because the
            // StatusBoardUsersList case uses it to tell whether the user arrives from one of the
            // board lists.
            var currentEventArg = MainWindow.CurrentControlEventArgs;
            var currentCtrl = MainWindow.GetInstance.CurrentBaseControl;
            var beforeShowingArgs = new BeforeShowingNewControlEventArgs { NewControlEventArgs = e };

            if (currentCtrl != null)
            {
                currentCtrl.BeforeShowingNewUserControl(beforeShowingArgs);

                // A Cancel set by the current control stops the switch here, before any shared
                // filter or grouping state is cleared.
                if (beforeShowingArgs.Cancel)
                    return;
            }

            #endregion Before Showing New BaseUserControl Event

            switch (e.View)
            {
                #region MainOption

                case Views.MainOptions:
                    ctrl = GetMainOptionUserControl(e);
                    break;

                #endregion MainOption

                #region Status Board

                case Views.StatusBoard:
                    // Opening a board list clears the shared filter values, so the new list starts
                    // unfiltered.
                    EBOfflineData.StatusBoardFilterValues.Clear();
                    ctrl = new StatusBoardListByUC(e);
                    break;

                case Views.StatusBoardGroupList:
                    EBOfflineData.StatusBoardFilterValues.Clear();
                    ctrl = new StatusBoardGroupListUC(e);
                    break;

                case Views.StatusBoardUsersList:

                    // Arriving from StatusBoard or StatusBoardGroupList clears the filters and
                    // resets the status board breadcrumb items with false before the unconditional
                    // reset with true. Arriving from any other view, for example
                    // StatusBoardFilter, keeps the filter values the user chose.
                    if (currentEventArg != null)
                    {
                        if (currentEventArg.View == Views.StatusBoard || currentEventArg.View == Views.StatusBoardGroupList)
                        {
                            EBOfflineData.StatusBoardFilterValues.Clear();
                            e.BreadCrumbSettings.ResetStatusBoardItems(false);
                        }
                    }

                    e.BreadCrumbSettings.ResetStatusBoardItems(true);

                    ctrl = new StatusBoardUC(e);
                    break;
                case Views.StatusBoardFilter:
                    ctrl = new StatusBoardFilterUC(e);
                    break;

                #endregion Status Board

                #region RollCall List

                case Views.RollCall:
                    EBOfflineData.StatusBoardFilterValues.Clear();
                    // Roll call also drops the shared group selection, so a later status board
                    // starts without a group.
                    EBOfflineData.StatusBoardByGroup = null;
                    ctrl = new RollCallUC(e);
                    break;

                // Two controls are loaded in turn. The main options screen is added with its
                // breadcrumb first, then the lock screen returned here goes through the final
                // LoadControl on top of it.
                case Views.LockMustering:
                    ctrl = GetMainOptionUserControl(e);
                    LoadControl(ctrl);
                    ctrl = ShowLockScreen();
                    break;

                case Views.NewRollCall:
                    ctrl = new RollCallConfigsListUC(e);
                    break;

                case Views.NewRollCallConfig:
                    ctrl = new NewRollCallUC(e);
                    break;

                case Views.RollCallList:
                    ctrl = new RollCallListUC(e);
                    break;

                case Views.RollCallListFilter:
                    ctrl = new RollCallListFilterUC(e);
                    break;

                case Views.OpenRollCall:
                    ctrl = new OpenRollCallUC(e);
                    break;

                case Views.ContactInfo:
                    ctrl = new RollCallProfileUC(e);
                    break;

                case Views.Settings:
                    EBOfflineData.StatusBoardByGroup = null;
                    ctrl = new SettingsTiledUC(e);
                    break;

                case Views.Search:
                    EBOfflineData.StatusBoardByGroup = null;
                    ctrl = new SearchUC(e);
                    break;

                case Views.StatusBoardBySearch:
                    ctrl = new StatusBoardUC(e);
                    break;

                case Views.StatusBoardByRollCallMiniViewSearch:
                    ctrl = new StatusBoardUC(e);
                    break;

                case Views.SortBy:
                    ctrl = new SortByFilterUC(e);
                    break;

                case Views.FilterList:
                    ctrl = new FilterListUC(e);
                    break;

                case Views.UserList:
                    ctrl = new UserListUC(e);
                    break;

                #endregion RollCall List

                case Views.CommSettings:
                    ctrl = new CommsSettingsUC(e);
                    break;

                case Views.CommSettingsOption:
                    ctrl = new CommsOptionsUC(e);
                    break;

                case Views.CommSettingsBaud:
                    ctrl = new CommsBaudsUC(e);
                    break;

                case Views.CommSettingsPort:
                    ctrl = new CommsPortsUC(e);
                    break;

                case Views.RollCallProfiles:
                    ctrl = new RollCallConfigsListUC(e);
                    break;

                case Views.RollCallConfigDetails:
                    ctrl = new RollCallConfigDetailsUC(e);
                    break;

                case Views.RollCallMiniView:
                    ctrl = new RollCallMiniViewUC(e);
                    break;

                case Views.RollCallMiniViewFontColor:
                    ctrl = new ColorPickerUC(e);
                    break;

                case Views.RollCallMiniViewFilterGroup:
                    ctrl = new RollCallMiniViewFilterGroupUC(e);
                    break;

                case Views.Keypad:
                    ctrl = new InputKeypadUC(e);
                    break;

                case Views.Keyboard:
                    ctrl = new InputKeyboardUC(e);
                    break;

                case Views.Activation:
                    ctrl = new ActivationFormUC(e);
                    break;
                case Views.InputSettings:
                    ctrl = new InputSettingsUC(e);
                    break;
                case Views.InputConfigurations:
                    ctrl = new InputConfigurationsUC(e);
                    break;
                case Views.HardwareSettings:
                    ctrl = new HardwareSettingsUC(e);
                    break;
                case Views.ConnectionSettings:
                    ctrl = new Controls.Settings.ConnectionSetting(e);
                    break;
                case Views.SystemSettings:
                    ctrl = new Controls.Settings.SystemSetting(e);
                    break;

                case Views.ActionSetting:
                    ctrl = new InputSettingsUC(e);
                    break;

                case Views.MusterConfigSetting:
                    ctrl = new Controls.Settings.MusterConfigSetting(e);
                    break;
                case Views.StatusBoardSettings:
                    ctrl = new Controls.Settings.StatusBoardSetting(e);
                    break;
                // Acts as a toggle: it opens a new window when none exists or the last one is no
                // longer visible, and otherwise closes it. ctrl stays null, so the content area
                // and breadcrumb are untouched.
                case Views.FaceMuster:

                    if (_musterPip == null || !_musterPip.IsVisible)
                    {
                        _musterPip = new MusterPip();
                        _musterPip.Show();
                    }
                    else
                    {
                        _musterPip.Close();
                    }
                    break;
                case Views.FaceRegistration:
                    ctrl = new Controls.Facial.FaceRegistrationUC(e);
                    break;
            }
            // Views with no case in the switch leave ctrl null, which LoadControl ignores.
            LoadControl(ctrl);
        }

        /// <summary>
        /// Shared by MainOptions and LockMustering. Going back to the main options discards status
        /// board filters and grouping.
        /// </summary>
        private static BaseControl GetMainOptionUserControl(ControlEventArgs e)
        {
            EBOfflineData.StatusBoardFilterValues.Clear();
            EBOfflineData.StatusBoardByGroup = null;

            return new MainOptionsUC(e);
        }

        /// <summary>
        /// The menu bar is set from the new control's arguments before the control is added, and
        /// breadcrumb items are added before the breadcrumb is redrawn. A null control changes
        /// nothing.
        /// </summary>
        private static void LoadControl(BaseControl ctrl)
        {
            if (ctrl == null)
                return;

            var oldControlEventArgs = MainWindow.CurrentControlEventArgs;
            // Records the new and previous event arguments in the trace output, which helps follow
            // a sequence of screen changes.
            System.Diagnostics.Trace.WriteLine(string.Format("[LoadForm]: NEW: <{0}>, OLD: <{1}>", ctrl.ControlEventArgs, oldControlEventArgs));

            MainWindow.ShowHideMenuBar(ctrl.ControlEventArgs);
            MainWindow.AddControl(ctrl);
            MainWindow.AddBreadCrumbItems(ctrl.ControlEventArgs);
            MainWindow.RefreshBreadCrumb();
        }

        /// <summary>
        /// The lock screen gets fresh MainOptions arguments rather than the caller's, so its menu
        /// bar and breadcrumb follow the main options screen.
        /// </summary>
        private static BaseControl ShowLockScreen()
        {
            return new LockMusteringUC(new ControlEventArgs(Views.MainOptions));
        }

        /// <summary>
        /// Nothing is shown when the contact has no roll call profile header, no roll call details
        /// row or no user status row.
        /// </summary>
        public static void OpenRollCallProfile(int contactSys, BaseControl baseControl)
        {
            // The header lookup comes first, so a contact without a profile returns before any
            // database query runs.
            var header = Functions.OpenRollCallProfile(contactSys);
            if (header == null)
                return;

            // Only the first active roll call details row for the contact is used, and any further
            // rows are ignored.
            var detail = DAEIOBoard.DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallDetails>(
                            DAEIOBoard.DACommon.CurrentObject.DALocal.GetRollCallDetailsQuery(
                                contactSys: contactSys, activeRollCallOnly: true)).FirstOrDefault();

            var userStatus = DAEIOBoard.DACommon.CurrentObject.DALocal.LoadSQL<BDUsersStatuses>(
                            DAEIOBoard.DACommon.CurrentObject.DALocal.GetUsersStatusesQuery(
                                contactSys: contactSys)).FirstOrDefault();
            if (detail == null || userStatus == null)
                return;
            // The status is attached to the detail row, so the profile view receives both through
            // the single Details entry.
            detail.UserStatus = userStatus;

            // baseControl's arguments become the parent of the new view's arguments, so
            // baseControl has to be non-null here.
            LoadContainAreaUC(new RollCallDataControlEventArgs(Views.ContactInfo, baseControl.ControlEventArgs)
            {
                Header = header,
                ItemName = userStatus.FormatFullName(header.SortOrderMode),
                Details = { detail }
            });
        }

        /// <summary>
        /// A null text box shows nothing. Otherwise its current text is passed on as the starting
        /// value, with a default minimum of 1 and no maximum.
        /// </summary>
        public static void ShowKeypad(ControlEventArgs currentControlEventArgs, string itemName, InputKeypadControlCallback callback, TextBox txt, int? minValue = 1, int? maxValue = null)
        {
            if (txt == null)
                return;

            ShowKeypad(currentControlEventArgs, itemName, callback, txt.Text, minValue, maxValue);
        }

        public static void ShowKeypad(ControlEventArgs currentControlEventArgs, string itemName, InputKeypadControlCallback callback, string initialValue = "", int? minValue = 1, int? maxValue = null)
        {
            // Text that parses as an integer, for example "42", becomes the starting value 42. An
            // empty, null or non-numeric string such as "4a" gives no starting value.
            if (int.TryParse(initialValue ?? "", out int value))
            {
                ShowKeypad(currentControlEventArgs, itemName, callback, value, minValue, maxValue);
                return;
            }

            // The cast to int? selects the integer overload. Without it the call would be
            // ambiguous between the overloads.
            ShowKeypad(currentControlEventArgs, itemName, callback, (int?)null, minValue, maxValue);
        }

        public static void ShowKeypad(ControlEventArgs currentControlEventArgs, string itemName, InputKeypadControlCallback callback, int? initialValue = null, int? minValue = 1, int? maxValue = null)
        {
            // With the touch screen keyboard setting off, no keypad appears and the callback is
            // never invoked. The caller's field then keeps its value.
            if (!DASettings.EnableTouchScreenKeyboard)
                return;

            var eventArg = new InputKeypadControlEventArgs(Views.Keypad, currentControlEventArgs)
            {
                MinValue = minValue,
                MaxValue = maxValue,
                Callback = callback,
                InitialValue = initialValue,
            };
            // ItemName is only set when a non-blank name is given. Otherwise the value the event
            // argument already holds is left in place.
            if (!string.IsNullOrWhiteSpace(itemName))
                eventArg.ItemName = itemName;
            
            LoadContainAreaUC(eventArg);
        }

        public static void ShowKeyboard(ControlEventArgs currentControlEventArgs, string itemName, InputKeyboardControlCallback callback, TextBox txt, bool required = false)
        {
            if (txt == null)
                return;
            ShowKeyboard(currentControlEventArgs, itemName, callback, txt.Text, required);
        }

        public static void ShowKeyboard(ControlEventArgs currentControlEventArgs, string itemName, InputKeyboardControlCallback callback, PasswordBox txt, bool required = false)
        {
            if (txt == null)
                return;
            // The password box overload passes the Password text and sets the password flag to
            // true.
            ShowKeyboard(currentControlEventArgs, itemName, callback, txt.Password, required, true);
        }

        public static void ShowKeyboard(ControlEventArgs currentControlEventArgs, string itemName, InputKeyboardControlCallback callback, string initialValue = "", bool required = false, bool password = false)
        {
            // The same touch screen setting gates the keyboard, so with it off the callback is
            // never invoked.
            if (!DASettings.EnableTouchScreenKeyboard)
                return;

            var eventArg = new InputKeyboardControlEventArgs(Views.Keyboard, currentControlEventArgs)
            {
                Callback = callback,
                InitialValue = initialValue,
                Password = password,
                Required = required,
            };
            if (!string.IsNullOrWhiteSpace(itemName))
                eventArg.ItemName = itemName;
            
            // The keyboard view goes through the normal navigation path, so the current screen can
            // still veto it.
            LoadContainAreaUC(eventArg);
        }
    }
}
