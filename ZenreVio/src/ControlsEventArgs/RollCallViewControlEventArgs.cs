/*
 * Arguments that carry one BDRollCallViews object; the view and optional parent arguments go to
 * the base constructor.
 */
using ZenreVio.Controls;
using HelperLibrary;

namespace ZenreVio.ControlsEventArgs
{
    public class RollCallViewControlEventArgs : ControlEventArgs
    {
        #region Constructors
        public RollCallViewControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {

        }
        #endregion
        #region Properties

        public DAEIOBoard.BasicData.BDRollCallViews RollCallView { get; set; }
        #endregion
        #region Overridables

        #endregion
    }
}
