/*
 * Adds a roll-call header id to the profile arguments, so one object carries both the profile Guid
 * and the header Guid for the target view.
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
    public class RollCallHeaderControlEventArgs : RollCallProfileControlEventArgs
    {
        #region Constructors
        public RollCallHeaderControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {


        }
        #endregion
        #region Properties

        /// <summary>
        /// Nullable, like the inherited profile id, so either may be left unset.
        /// </summary>
        public Guid? RollCallHeaderSys { get; set; }


        #endregion
        #region Overridables

        #endregion
    }
}
