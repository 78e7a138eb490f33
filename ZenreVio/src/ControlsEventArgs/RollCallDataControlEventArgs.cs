/*
 * Arguments that carry a roll-call header, its detail rows and an index; the view and optional
 * parent arguments go to the base class.
 */
using System.Collections.Generic;
using DAEIOBoard.BasicData;
using DAEIOBoard;
using static DAEIOBoard.BasicData.BDMultiLanguage;
using System.Windows;
using System.Windows.Controls;
using ZenreVio.Controls;

namespace ZenreVio.ControlsEventArgs
{
    public class RollCallDataControlEventArgs : ControlEventArgs
    {
        #region Constructors
        public RollCallDataControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {
            // Details starts as an empty list, so it is null only if a caller assigns null.
            Details = new List<BDRollCallDetails>();
        }
        #endregion
        #region Properties

        public BDRollCallHeaders Header { get; set; }
        public List<BDRollCallDetails> Details { get; set; }

        public int CurrentDetailsIndex { get; set; } 


        #endregion
        #region Overridables

        #endregion
    }
}
