/*
 * Shows the summary of one roll call and the actions that can be taken on it. A BackgroundWorker
 * reads the active roll call view count, the header, its details and the user statuses from the
 * local database, attaches the statuses to the details and sorts them by name. Its completion
 * handler then fills the summary on the UI thread. Reloads come from the constructor, from sync
 * completion while this control is the last breadcrumb item, and from Clear, and a loadAgain flag
 * merges requests that arrive during a load. The buttons start or resume the roll call, list its
 * people, or clear, reconfigure, delete or complete it, mostly by navigating through LoadForm.
 */
using DAEIOBoard;
using DAEIOBoard.BasicData;
using ZenreVio.ControlsEventArgs;
using GlobalLibrary;
using HelperLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace ZenreVio.Controls
{
  /// <summary>
  /// Interaction logic for OpenRollCallUC.xaml
  /// </summary>
  public partial class OpenRollCallUC : BaseControl
  {
    #region Fields

    /// <summary>
    /// Runs bwLoading_DoWork off the UI thread; it is disposed in OnShowingNewUserControl when
    /// another control replaces this one.
    /// </summary>
    private readonly BackgroundWorker bwLoading;
    /// <summary>
    /// Set by LoadRollCall while the worker is busy; the DoWork loop repeats while it is true, and
    /// RunWorkerCompleted restarts the worker if it was set after the loop's last check.
    /// </summary>
    private bool loadAgain;
    /// <summary>
    /// Null after a load when no header matches, which makes LoadRollCallInfo navigate to the main
    /// options.
    /// </summary>
    private BDRollCallHeaders? rcHeader;
    private List<BDRollCallDetails> rcDetails = new();
    /// <summary>
    /// Taken from the event args, then overwritten with the loaded header's key in
    /// LoadRollCallInfo.
    /// </summary>
    private Guid? rollcallHeaderSys;
    /// <summary>
    /// Count of active roll call views, used by Reconfigure to choose the view to open.
    /// </summary>
    private int rcProfilesCount;

    #endregion Fields 

    #region Constructors

    public OpenRollCallUC()
    {
      InitializeComponent();
      //---
      bwLoading = new();
      bwLoading!.DoWork += bwLoading_DoWork;
      bwLoading!.RunWorkerCompleted += bwLoading_RunWorkerCompleted;

      // The event keeps this handler attached until OnShowingNewUserControl removes it.
      DACommon.CurrentObject!.SyncEngine!.SynchronizationCompleted += SyncEngine_SynchronizationCompleted;
    }

    #endregion Constructors 

    #region Methods

    /// <summary>
    /// Reloads only when this control's args are the last breadcrumb item, meaning it is the one on
    /// display; the load is queued through the Dispatcher so it starts on the UI thread, and
    /// exceptions are only traced.
    /// </summary>
    private void SyncEngine_SynchronizationCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
      try
      {
        var lastItem = MainWindow.BreadCrumbItems.LastOrDefault();
        if (ControlEventArgs == lastItem)
        {
          Dispatcher!.BeginInvoke(() =>
          {
            // If a load is already running, LoadRollCall sets loadAgain so the sync result is
            // loaded after it.
            LoadRollCall();
          });
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex.ToStringRecursive());
      }
    }
    /// <summary>
    /// Only RollCallHeaderControlEventArgs start a load; other args leave rollcallHeaderSys null.
    /// The font size is 5% of the control height, so a height of 600 gives 30.
    /// </summary>
    public OpenRollCallUC(ControlsEventArgs.ControlEventArgs e) : this()
    {
      ControlEventArgs = e;
      var headerEventArgs = e as RollCallHeaderControlEventArgs;
      if (headerEventArgs != null)
      {
        rollcallHeaderSys = headerEventArgs.RollCallHeaderSys;
        LoadRollCall();
      }
      txtSummary.FontSize = btnRollCall.FontSize = btnListPeople.FontSize = btnClear.FontSize = btnReConfigure.FontSize = btnDelete.FontSize =
        btnMarkComplete.FontSize = 0.05 * MainWindow.UserControlHeight;
    }

    /// <inheritdoc />
    public override void OnShowingNewUserControl(ControlsEventArgs.ControlEventArgs newUserControlEventArgs)
    {
      base.OnShowingNewUserControl(newUserControlEventArgs);
      DACommon.CurrentObject!.SyncEngine!.SynchronizationCompleted -= SyncEngine_SynchronizationCompleted;
      bwLoading.Dispose();
    }

    /// <summary>
    /// Runs on the worker thread and writes the fields that the completion handler later reads on
    /// the UI thread.
    /// </summary>
    private void bwLoading_DoWork(object? sender, DoWorkEventArgs e)
    {
      do
      {
        // Cleared at the start of every pass, so a request made during the pass causes exactly one
        // more pass.
        loadAgain = false;
        rcProfilesCount = (DACommon.CurrentObject!.DALocal!.LoadSQL<BDRollCallViews>(DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(null, active: true))).Count;

        rcHeader = DACommon.CurrentObject!.DALocal!.LoadSQL<BDRollCallHeaders>(DACommon.CurrentObject.DALocal.GetRollCallHeadersQuery(rollcallHeaderSys, currentValue: true)).FirstOrDefault();
        // The null arguments leave those filters open, so only the header key narrows the details.
        rcDetails = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallDetails>(DACommon.CurrentObject!.DALocal!.GetRollCallDetailsQuery(null, rollcallHeaderSys, null, true));

        //---
        var usList = DACommon.CurrentObject!.DALocal!.LoadSQL<BDUsersStatuses>(
          DACommon.CurrentObject!.DALocal!.GetUsersStatusesQuery(
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, rollcallHeaderSys, null, null, null
            ));
        // Each status is attached to the first detail with the same ContactSys; statuses with no
        // match are dropped, and details without a status keep a null UserStatus.
        foreach (var item in usList)
        {
          var rc = rcDetails.FirstOrDefault(x => x.ContactSys == item.ContactSys);
          if (rc != null) rc.UserStatus = item;
        }

        // A missing status sorts as an empty string, so it comes first. For Ann Smith and Bob
        // Adams, FirstNameLastName gives Ann then Bob; any other mode, or a null header, sorts by
        // last name and gives Bob then Ann.
        if (rcHeader != null && rcHeader.SortOrderMode == UserNameSortOrderModes.FirstNameLastName)
          rcDetails = rcDetails.OrderBy(x => x.UserStatus != null ? x.UserStatus.FirstName : "").ThenBy(x => x.UserStatus != null ? x.UserStatus.LastName : "").ToList();
        else
          rcDetails = rcDetails.OrderBy(x => x.UserStatus != null ? x.UserStatus.LastName : "").ThenBy(x => x.UserStatus != null ? x.UserStatus.FirstName : "").ToList();
      } while (loadAgain);
    }

    /// <summary>
    /// A load error is shown to the user instead of the summary being filled.
    /// </summary>
    private void bwLoading_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
      try
      {
        if (e.Error is null) LoadRollCallInfo();
        else AdvMessageBox.Show(e.Error, "Error");
      }
      catch (Exception ex)
      {
        AdvMessageBox.Show(ex, "Error");
      }

      // A request made after DoWork last read loadAgain, but before the worker stopped being busy,
      // only set the flag; it is started here, where IsBusy is already false.
      if (loadAgain) LoadRollCall();
    }

    /// <summary>
    /// The single entry point for reloads; it never starts a second run while one is in progress.
    /// </summary>
    private void LoadRollCall()
    {
      if (bwLoading.IsBusy)
        loadAgain = true;
      else
        bwLoading.RunWorkerAsync();
    }
    private void LoadRollCallInfo()
    {
      if (rcHeader != null)
      {
        // A detail counts as unmarked by its status's value when a status is attached, otherwise
        // by its own value. For three details, where one status has a value, one detail has no
        // status or value, and one status lacks a value, the result is 2.
        var unmarkedCount = rcDetails.Count(x => (x.UserStatus is null ? !x.RollCallValue.HasValue : !x.UserStatus.RollCallValue.HasValue));
        rollcallHeaderSys = rcHeader.RollCallHeaderSys;
        Trace.WriteLine("Loading Roll Call Summary - #" + rcHeader.RollCallNumber + " HeaderSys: " + rollcallHeaderSys);
        btnRollCall.Content = rcHeader.StartDate.HasValue ? "Resume Roll Call" : "Start Roll Call";
        txtSummary.Text = Functions.GenerateRollCallSummary(rcHeader, rcDetails);
        // Hides the roll call row (height 0) once every detail is marked.
        RollCallRow.Height = unmarkedCount == 0 ? new(0) : new(1, GridUnitType.Star);
      }
      else
      {
        // With no header, it leaves for the main options, but only if this control is still on
        // display.
        var lastItem = MainWindow.BreadCrumbItems.LastOrDefault();
        if (ControlEventArgs == lastItem)
          LoadForm.LoadContainAreaUC(new ControlEventArgs(Views.MainOptions));
      }
    }

    private void ScrollViewer_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
    {
      // Marking the event handled stops the window from moving when a touch pan reaches the end of
      // the scroll range.
      e.Handled = true;
    }

    private void ScrollViewer_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
    {
      Control_ManipulationDelta(sender, e);
    }

    #endregion Methods 

    private void OpenRollCallUC_Loaded(object sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// Opens the contact view at the first detail whose own RollCallValue is unset; the UserStatus
    /// value is not checked here. With values [set, null, null] it starts at index 1, and if all
    /// are set it stays at 0.
    /// </summary>
    private void btnRollCall_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        int startIndex = 0;
        if (rcDetails.Count == 0)
        {
          AdvMessageBox.Show("There is no user found in the roll call, please reconfigure it and reduce the filters.", "Info", AdvMessageBoxIcon.Info);
          return;
        }
        // If the roll call has not started and the setting asks for a prompt, the user list opens
        // instead, and the header is not stamped as started.
        if (!rcHeader!.StartDate.HasValue && DASettings.PromptUserOnRollCallStartUp)
        {
          LoadForm.LoadContainAreaUC(new RollCallDataControlEventArgs(Views.UserList, ControlEventArgs) { Header = rcHeader, Details = rcDetails });
          return;
        }
        for (int i = 0; i < rcDetails.Count; i++)
        {
          if (!rcDetails[i].RollCallValue.HasValue)
          {
            startIndex = i;
            break;
          }
        }
        if (rcHeader.StartDate.HasValue)
          Trace.WriteLine("OpenRollCall - Roll Call " + rcHeader.RollCallNumber + " (" + rollcallHeaderSys + ") resumed");
        else
        {
          // Stamps the start locally and flags it for sync, so a later synchronization carries the
          // change; later clicks then take the resume branch.
          rcHeader.StartDate = rcHeader.DateUpdated = DateTime.Now;
          rcHeader.SyncRequired = true;
          if (rcHeader.UpdatedByUserSys <= 0) rcHeader.UpdatedByUserSys = DASettings.UserSys;
          DACommon.CurrentObject!.DALocal!.ExecuteNonQuery(DACommon.CurrentObject.DALocal.InsertUpdateRollCallHeadersQuery(rcHeader), false);
          Trace.WriteLine("OpenRollCall - Roll Call " + rcHeader.RollCallNumber + " (" + rollcallHeaderSys + ") started");
        }

        var fullName = rcDetails[startIndex].UserStatus.FormatFullName(rcHeader.SortOrderMode);
        LoadForm.LoadContainAreaUC(new RollCallDataControlEventArgs(Views.ContactInfo, ControlEventArgs) { Header = rcHeader, Details = rcDetails, CurrentDetailsIndex = startIndex, ItemName = fullName });
      }
      catch (Exception ex)
      {
        AdvMessageBox.Show(ex, "Error");
      }
    }

    private void btnListPeople_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Clears the saved list filters so the list opens unfiltered.
        EBOfflineData.RollCallUsersListFilterValues.Clear();
        LoadForm.LoadContainAreaUC(new RollCallHeaderControlEventArgs(Views.RollCallList, ControlEventArgs)
        {
          RollCallHeaderSys = rcHeader!.RollCallHeaderSys,
        });
      }
      catch (Exception ex)
      {
        AdvMessageBox.Show(ex, "Error");
      }
    }

    private void btnClear_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var msgWin = new MessageWindow("Are you sure you want to clear the present or not present selections for this roll call?");
        if (msgWin.ShowDialog() == true)
        {
          // Clears the selections, then reloads so the summary and the roll call row reflect the
          // cleared values.
          Functions.ClearRollCalls(new[] { rcHeader! });
          LoadRollCall();
        }
      }
      catch (Exception ex)
      {
        AdvMessageBox.Show(ex, "Error");
      }
    }

    private void btnReConfigure_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var msgWin = new MessageWindow("Are you sure you want to reconfigure this roll call?\n(This action can change people or their order in roll call)");
        if (msgWin.ShowDialog() == true)
        {
          // With no active roll call views the config view opens, otherwise the new roll call
          // view; both get "RECONFIGURE" as the item name.
          EBOfflineData.CustomRollCallProfileValues.Clear();
          if (rcProfilesCount == 0)
          {
            LoadForm.LoadContainAreaUC(new RollCallHeaderControlEventArgs(Views.NewRollCallConfig, ControlEventArgs)
            {
              RollCallHeaderSys = rcHeader!.RollCallHeaderSys,
              ItemName = "RECONFIGURE"
            });
          }
          else
          {
            LoadForm.LoadContainAreaUC(new RollCallHeaderControlEventArgs(Views.NewRollCall, ControlEventArgs)
            {
              RollCallHeaderSys = rcHeader!.RollCallHeaderSys,
              ItemName = "RECONFIGURE"
            });
          }
        }
      }
      catch (Exception ex)
      {
        AdvMessageBox.Show(ex, "Error");
      }
    }

    private void btnDelete_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var msgWin = new MessageWindow("Are you sure you want to delete this roll call?\n(This action cannot be undone)");
        if (msgWin.ShowDialog() == true)
        {
          // After the delete, the app goes back one breadcrumb, because this control's roll call
          // no longer exists.
          Functions.DeleteRollCalls(new[] { rcHeader! });
          MainWindow.BackBreadCrumb();
        }
      }
      catch (Exception ex)
      {
        AdvMessageBox.Show(ex, "Error");
      }
    }

    private void btnMarkComplete_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Both counts stay 0 when rcDetails is null. The warning prefix appears only when there
        // are details and none of them is marked: with 4 details and 4 unmarked it appears, and
        // with 0 details it does not.
        int allCount = 0;
        int unmarkedCount = 0;
        if (rcDetails != null)
        {
          allCount = rcDetails.Count;
          unmarkedCount = rcDetails.Count(x => (x.UserStatus is null ? !x.RollCallValue.HasValue : !x.UserStatus.RollCallValue.HasValue));
        }
        var msgWin = new MessageWindow((allCount > 0 && allCount == unmarkedCount ? "You did not mark any user to present or not present. " : "") +
          "Are you sure you want to mark this roll call as complete?\n(This action cannot be undone)");
        if (msgWin.ShowDialog() == true)
        {
          Functions.MarkRollCallsAsComplete(new[] { rcHeader! });
          MainWindow.BackBreadCrumb();
        }
      }
      catch (Exception ex)
      {
        AdvMessageBox.Show(ex, "Error");
      }
    }
  }
}
