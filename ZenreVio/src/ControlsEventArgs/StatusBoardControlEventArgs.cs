using System;
using GlobalLibrary;
using DAEIOBoard;
using static DAEIOBoard.BasicData.BDMultiLanguage;
using System.Windows;
using System.Windows.Controls;
using ZenreVio.Controls;
using static System.Windows.MessageBoxResult;
using static System.Windows.MessageBoxImage;
using static ZenreVio.EBOfflineData;

namespace ZenreVio.ControlsEventArgs
{
    /// <summary>
    /// Navigation data for the status board, whose caption shows the active group or filter state.
    /// </summary>
    public class StatusBoardControlEventArgs : ControlEventArgs
    {
        #region Constructors
        public StatusBoardControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {
        
        }
        #endregion
        #region Properties


        public string GroupName { get; set; }
        #endregion
        #region Overridables

        /// <summary>
        /// Priority order: a named group wins, then any active filter, then the base caption.
        /// </summary>
        public override string ItemName 
        { 
            get
            {
                if (!string.IsNullOrWhiteSpace(GroupName))
                {
                    return GroupName.ToUpper();
                }
                else if (StatusBoardFilterValues.HasFilters)
                { 
                    return "FILTER APPLIED";
                }
                else
                {
                    return base.ItemName;
                }
            }
            set
            {
                // MainWindow.AddBreadCrumbItems writes the shown caption back in upper case. The
                // group and filter captions are worked out on each read, so only the plain
                // caption is kept; a stored "FILTER APPLIED" would outlast a cleared filter.
                if (string.IsNullOrWhiteSpace(GroupName) && !StatusBoardFilterValues.HasFilters)
                    base.ItemName = value;
            }

        }
        #endregion
    }
}
