using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZenreVio.Classes;

namespace ZenreVio
{
    public static class WpfExtensions
    {
        /// <summary>
        /// The colour of a solid brush; any other brush, or none, gives transparent black.
        /// </summary>
        public static Color GetColor(this Brush brush)
        {
            return brush is SolidColorBrush solid ? solid.Color : default(Color);
        }

        /// <summary>
        /// "#RRGGBB", the form colour codes are stored in; the alpha is left out.
        /// </summary>
        public static string ToHexColor(this Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// The first element below parent in the visual tree whose Uid is uid, searched depth
        /// first; null when there is none.
        /// </summary>
        public static UIElement FindUid(this DependencyObject parent, string uid)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is UIElement element && element.Uid == uid)
                    return element;

                var found = child.FindUid(uid);
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>
        /// Sizes the rows of a bound grid. MiniView and RowHeightAndFont keep every row at the
        /// grid's RowHeight (never below MinRowHeight); RowHeightAndFont also lowers the font
        /// size until one line fits in a row. FullView lets each row take its content's height.
        /// With updateLayout the grid is laid out at once so the new sizes show.
        /// </summary>
        public static void AdjustGridRowsHeight(this DataGrid grid, GridRowsHeightOptions option, bool updateLayout = true)
        {
            if (option == GridRowsHeightOptions.FullView)
            {
                grid.RowHeight = double.NaN;
            }
            else
            {
                // The negated test also catches an unset (NaN) row height.
                if (grid.MinRowHeight > 0 && !(grid.RowHeight >= grid.MinRowHeight))
                    grid.RowHeight = grid.MinRowHeight;

                // One line of text is FontSize * LineSpacing high.
                if (option == GridRowsHeightOptions.RowHeightAndFont && grid.RowHeight > 0)
                {
                    double maxFontSize = grid.RowHeight / grid.FontFamily.LineSpacing;
                    if (grid.FontSize > maxFontSize)
                        grid.FontSize = maxFontSize;
                }
            }

            if (updateLayout)
                grid.UpdateLayout();
        }
    }
}
