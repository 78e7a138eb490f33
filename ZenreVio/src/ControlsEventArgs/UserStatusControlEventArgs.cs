/*
 * Arguments that carry one BDUsersStatuses entry for the target view; the base class takes the
 * view and optional parent arguments.
 */
using GlobalLibrary;
using DAEIOBoard;
using static DAEIOBoard.BasicData.BDMultiLanguage;
using System.Windows;
using System.Windows.Controls;
using ZenreVio.Controls;
using static System.Windows.MessageBoxResult;
using static System.Windows.MessageBoxImage;
using DAEIOBoard.BasicData;

namespace ZenreVio.ControlsEventArgs
{
    public class UserStatusControlEventArgs : ControlEventArgs
    {
        #region Constructors
        public UserStatusControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {
        }
        #endregion
        #region Properties


        /// <summary>
        /// Null until set, since the constructor does not create it.
        /// </summary>
        public BDUsersStatuses User { get; set; }
        #endregion
        #region Overridables

        #endregion
    }
}
