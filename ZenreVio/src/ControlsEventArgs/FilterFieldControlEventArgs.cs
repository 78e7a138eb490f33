/*
 * Arguments for a filter-field view, whose caption comes from the selected filter field when one
 * is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DAEIOBoard.BasicData;
using DAEIOBoard;
using static DAEIOBoard.BasicData.BDMultiLanguage;
using ZenreVio.Controls;
using GlobalLibrary;
using HelperLibrary;

//Helper
using static System.Windows.MessageBoxResult;
using static System.Windows.MessageBoxImage;
using System.Media;

namespace ZenreVio.ControlsEventArgs
{
    public class FilterFieldControlEventArgs : ControlEventArgs
    {


        #region Constructors

        public FilterFieldControlEventArgs(Views view, ControlEventArgs parentControlEventArgs = null) : base(view, parentControlEventArgs)
        {


        }

        #endregion

        #region Properties

        public FilterFields FilterField { get; set; }


        #endregion

        #region Overridables

        public override string ItemName
        {
            // When FilterField is not None, the enum name is passed through GetText and
            // upper-cased; otherwise the stored base caption is used.
            get => FilterField != FilterFields.None ? FilterField.ToString().GetText().ToUpper() : base.ItemName;
            // A stored caption shows only while FilterField is None.
            set => base.ItemName = value;
        }
        #endregion
    }
}
