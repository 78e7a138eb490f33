/*
 * Shows either a button to start a roll call or a button to reopen the latest active one,
 * depending on what a background load finds in the local data store. A BackgroundWorker reads the
 * count of active roll-call views, the newest active header and that header's current details into
 * fields without blocking the UI thread. Its completion handler then turns those fields into
 * button visibility and a progress caption. The load runs when the control is loaded, and again
 * after each sync, but only while this control is the last breadcrumb item.
 * OnShowingNewUserControl detaches the sync handler and disposes the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Interaction logic for RollCallUC.xaml
    /// </summary>
    public partial class RollCallUC : BaseControl
    {
        #region VARIABLES

        /// <summary>
        /// Every start is guarded by IsBusy, because RunWorkerAsync throws if the worker is still
        /// running.
        /// </summary>
        private readonly System.ComponentModel.BackgroundWorker bwLoading;

        /// <summary>
        /// Newest active header, or null when there is none; null selects the New button and makes
        /// btnLast_Click do nothing.
        /// </summary>
        DAEIOBoard.BasicData.BDRollCallHeaders rcHeader;

        /// <summary>
        /// When this is zero, New opens the roll-call configuration view instead of the new roll
        /// call view.
        /// </summary>
        int rcProfilesCount;

        /// <summary>
        /// Replaced by the loaded list when a header exists, and left empty by DoWork otherwise.
        /// </summary>
        private List<DAEIOBoard.BasicData.BDRollCallDetails> rcDetails = new List<DAEIOBoard.BasicData.BDRollCallDetails>();

        #endregion VARIABLES

        #region INIT

        public RollCallUC()
        {
            this.InitializeComponent();

            this.bwLoading = new System.ComponentModel.BackgroundWorker();
            this.bwLoading.DoWork += new System.ComponentModel.DoWorkEventHandler(bwLoading_DoWork);
            this.bwLoading.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bwLoading_RunWorkerCompleted);

            // The sync engine is shared and outlives this control, so this subscription must be
            // removed in OnShowingNewUserControl or reloads would keep firing for a control no
            // longer shown.
            DAEIOBoard.DACommon.CurrentObject.SyncEngine.SynchronizationCompleted += SyncEngine_SynchronizationCompleted;

            // Font scales with screen height: 0.0574 × 1080 px gives about 62.
            this.btnNew.FontSize = 0.0574 * System.Windows.SystemParameters.PrimaryScreenHeight;
            this.btnLast.FontSize = 0.0574 * System.Windows.SystemParameters.PrimaryScreenHeight;
        }

        public RollCallUC(ZenreVio.ControlsEventArgs.ControlEventArgs e)
            : this()
        {
            this.ControlEventArgs = e;
        }

        private void SyncEngine_SynchronizationCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Reference comparison: reloading only when this control's args are the last
                // breadcrumb item limits it to the control currently shown. BeginInvoke makes the
                // IsBusy check and the start happen on the control's dispatcher thread.
                if (this.ControlEventArgs == MainWindow.BreadCrumbItems.LastOrDefault())
                {
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        if (!bwLoading.IsBusy)
                        {
                            bwLoading.RunWorkerAsync();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
        }

        public override void OnShowingNewUserControl(ZenreVio.ControlsEventArgs.ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);

            DAEIOBoard.DACommon.CurrentObject.SyncEngine.SynchronizationCompleted -= SyncEngine_SynchronizationCompleted;

            this.bwLoading.Dispose();
        }

        #endregion INIT

        #region LOADING

        private void bwLoading_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Clearing first means a run that finds no header leaves an empty list rather than the
            // previous header's details.
            this.rcDetails.Clear();

            this.rcProfilesCount = DAEIOBoard.DACommon.CurrentObject.DALocal.LoadSQL<DAEIOBoard.BasicData.BDRollCallViews>(DAEIOBoard.DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(active: true)).Count;

            // Top 1 by DateCreated descending yields the newest active header; FirstOrDefault
            // gives null when none exist.
            this.rcHeader = DAEIOBoard.DACommon.CurrentObject.DALocal.LoadSQL<DAEIOBoard.BasicData.BDRollCallHeaders>(DAEIOBoard.DACommon.CurrentObject.DALocal.GetLastActiveRollCallHeadersQuery(top: 1, orderBy: "DateCreated DESC")).FirstOrDefault();
            if (this.rcHeader != null)
            {
                rcDetails = DAEIOBoard.DACommon.CurrentObject.DALocal.LoadSQL<DAEIOBoard.BasicData.BDRollCallDetails>(
                    DAEIOBoard.DACommon.CurrentObject.DALocal.GetRollCallDetailsQuery(rollCallHeaderSys: this.rcHeader.RollCallHeaderSys, currentValue: true, sortClause: "DisplayOrder"));
            }
        }

        private void bwLoading_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // An exception thrown in DoWork arrives here as e.Error and is shown to the user.
                // The fields may already be partly updated.
                if (e.Error == null)
                {
                    LoadLastRollCall();
                }
                else
                {
                    AdvMessageBox.Show(e.Error, "Error", AdvMessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void LoadLastRollCall()
        {
            try
            {
                if (this.rcHeader != null)
                {
                    this.btnNew.Visibility = System.Windows.Visibility.Hidden;
                    this.btnLast.Visibility = System.Windows.Visibility.Visible;

                    string startText = "Not Started";
                    if (this.rcHeader.StartDate.HasValue)
                    {
                        startText = "Started " + this.rcHeader.StartDate.Value.ToString(GlobalLibrary.Global.DateTimeEBFormat);
                    }

                    this.btnLastText.Text = string.Format("LAST — {0}", startText);
                    if (rcDetails.Count > 0)
                    {
                        // With 10 details of which 7 have a RollCallValue, the caption reads "LAST
                        // — Started <date>, 7/10"; with no details no fraction is added.
                        this.btnLastText.Text += ", " + rcDetails.Count(x => x.RollCallValue.HasValue).ToString() + "/" + rcDetails.Count.ToString();
                    }
                }
                else
                {
                    this.btnNew.Visibility = System.Windows.Visibility.Visible;
                    this.btnLast.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        #endregion LOADING

        #region EVENTS

        private void RollCallUC_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!bwLoading.IsBusy)
                {
                    bwLoading.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnNew_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Uses btnLast's visibility as the marker for an existing active roll call, so the
                // check reflects the last completed load.
                if (this.btnLast.Visibility != System.Windows.Visibility.Visible)
                {
                    // Shared custom profile values from an earlier flow are cleared before either
                    // new-roll-call view opens.
                    EBOfflineData.CustomRollCallProfileValues.Clear();

                    if (rcProfilesCount == 0)
                    {
                        LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.RollCallHeaderControlEventArgs(Views.NewRollCallConfig, this.ControlEventArgs) { ItemName = "NEW" });
                    }
                    else
                    {
                        LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.ControlEventArgs(Views.NewRollCall, this.ControlEventArgs));
                    }
                }
                else
                {
                    AdvMessageBox.Show("Only one active roll call is allowed.", "Info", AdvMessageBoxIcon.Info);
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void btnLast_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.rcHeader != null)
                {
                    // Opens the summary of the loaded header, passing its key and a label built
                    // from its roll call number.
                    LoadForm.LoadContainAreaUC(new ZenreVio.ControlsEventArgs.RollCallHeaderControlEventArgs(Views.OpenRollCall, this.ControlEventArgs) { RollCallHeaderSys = this.rcHeader.RollCallHeaderSys, ItemName = string.Format("SUMMARY ({0})", this.rcHeader.RollCallNumber) });
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                base.OnKeyUp(e);

                // Keys already handled by the base are left alone. Keys other than Enter return
                // without setting Handled, so they keep routing.
                if (e.Handled) return;

                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    // Enter triggers whichever of the two buttons LoadLastRollCall made visible.
                    if (this.btnNew.Visibility == System.Windows.Visibility.Visible) { this.btnNew_Click(this, new System.Windows.RoutedEventArgs()); }
                    else { this.btnLast_Click(this, new System.Windows.RoutedEventArgs()); }
                }
                else { return; }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
        }

        #endregion EVENTS
    }
}
