using System;
using System.Globalization;

namespace HelperLibrary
{
    public static class AdvConvert
    {
        /// <summary>Converts a database number to bool: non-zero is true.</summary>
        public static bool ToBoolean(object value)
        {
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
    }
}
