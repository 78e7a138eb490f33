/*
 * Arguments that carry a summary string, alongside the view and optional parent arguments that the
 * base constructor receives.
 */
using GlobalLibrary;
using DAEIOBoard;
using static DAEIOBoard.BasicData.BDMultiLanguage;
using System.Windows;
using System.Windows.Controls;
using ZenreVio.Controls;
using static System.Windows.MessageBoxResult;
using static System.Windows.MessageBoxImage;

namespace ZenreVio.ControlsEventArgs
{
    public class RollCallSummaryControlEventArgs : ControlEventArgs
    {
        #region Constructors
        public RollCallSummaryControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {
        }
        #endregion
        #region Properties


        /// <summary>
        /// Null until a caller sets it; nothing here builds or checks the text.
        /// </summary>
        public string Summary { get; set; }
        #endregion
        #region Overridables

        #endregion
    }
}
