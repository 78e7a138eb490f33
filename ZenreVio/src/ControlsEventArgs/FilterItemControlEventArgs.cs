/*
 * Arguments for a filter-item view; they carry the chosen FilterItem and use its name as the
 * caption.
 */
using DAEIOBoard.BasicData;
using DAEIOBoard;
using static DAEIOBoard.BasicData.BDMultiLanguage;
using System.Windows;
using System.Windows.Controls;
using GlobalLibrary;
using ZenreVio.Classes;

namespace ZenreVio.ControlsEventArgs
{
    internal class FilterItemControlEventArgs : ControlEventArgs
    {


        #region Constructors

        public FilterItemControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {


        }

        #endregion

        #region Properties
        public FilterItem FilterItem { get; set; }

        #endregion

        #region Overridables

        public override string ItemName
        {
            // Falls back to the base caption when either the item or its name is null; only then
            // does the setter's value show.
            get => FilterItem != null && FilterItem.Name != null ? FilterItem.Name.ToString() : base.ItemName;
            set => base.ItemName = value;
        }
        #endregion
    }
}
