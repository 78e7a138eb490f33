/*
 * Arguments that carry a roll-call profile id; RollCallHeaderControlEventArgs derives from this
 * class to add a header id.
 */
using System;
using DAEIOBoard.BasicData;
using DAEIOBoard;
using static DAEIOBoard.BasicData.BDMultiLanguage;
using System.Windows;
using System.Windows.Controls;
using ZenreVio.Controls;

namespace ZenreVio.ControlsEventArgs
{
    public class RollCallProfileControlEventArgs : ControlEventArgs
    {
        #region Constructors
        public RollCallProfileControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {


        }
        #endregion
        #region Properties

        /// <summary>
        /// A nullable Guid, so the profile may be left unset.
        /// </summary>
        public Guid? RollCallProfileSys { get; set; }


        #endregion
        #region Overridables

        #endregion
    }
}
