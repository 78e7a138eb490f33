using System.Text;

namespace DAEIOBoard.BasicData
{
    /// <summary>Display text for the names the program uses as text keys.</summary>
    public static class BDMultiLanguage
    {
        /// <summary>
        /// Turns a name such as an enum member name into display text by putting a space before
        /// each capital that starts a new word. Example: "StatusType" gives "Status Type" and
        /// "RollCallStatus" gives "Roll Call Status". A run of capitals stays together.
        /// </summary>
        public static string GetText(this string key)
        {
            if (string.IsNullOrEmpty(key))
                return key;

            var sb = new StringBuilder(key.Length + 8);
            for (int i = 0; i < key.Length; i++)
            {
                char c = key[i];
                if (i > 0 && char.IsUpper(c) &&
                    (char.IsLower(key[i - 1]) || (i + 1 < key.Length && char.IsLower(key[i + 1]) && char.IsUpper(key[i - 1]))))
                {
                    sb.Append(' ');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
