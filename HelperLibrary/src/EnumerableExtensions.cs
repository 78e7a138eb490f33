/*
 * Joins a sequence of strings with a separator between them, giving an empty string for a null
 * sequence.
 */
using System.Collections.Generic;

namespace HelperLibrary
{
    public static class EnumerableExtensions
    {
        /// <summary>Joins the strings with the separator between them.</summary>
        public static string ToString(this IEnumerable<string> items, string separator)
        {
            if (items == null)
            {
                return string.Empty;
            }

            // Null items join as empty text, so {"a", null, "b"} with "," gives "a,,b".
            return string.Join(separator, items);
        }
    }
}
