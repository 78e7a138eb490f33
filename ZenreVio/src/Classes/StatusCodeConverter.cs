using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DAEIOBoard.BasicData;

namespace ZenreVio.Classes
{
    /// <summary>
    /// Turns a hex colour code, with or without '#' (for example "7DC242"), into a brush for a
    /// grid cell. Bound to a whole status row, it uses the row's ColorCode. An empty code leaves
    /// the cell's own brush.
    /// </summary>
    public class StatusCodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BDUsersStatuses user)
                value = user.ColorCode;

            var colorCode = value as string;
            if (string.IsNullOrWhiteSpace(colorCode))
                return DependencyProperty.UnsetValue;

            return new SolidColorBrush(Functions.ConvertToColor(colorCode.Trim()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
