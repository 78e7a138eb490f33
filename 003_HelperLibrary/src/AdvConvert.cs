using System;
using System.Globalization;

namespace HelperLibrary
{
    public static class AdvConvert
    {
        /// <summary>
        /// Converts a database value to bool. Besides bool and numbers (non-zero is true), text
        /// such as "True", "false", "1" or "0" is read. Null and DBNull give false.
        /// </summary>
        public static bool ToBoolean(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return false;
            }

            string text = value as string;
            if (text != null)
            {
                text = text.Trim();
                bool b;
                if (bool.TryParse(text, out b))
                {
                    return b;
                }
                decimal d;
                if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                {
                    return d != 0;
                }
            }

            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
    }
}
