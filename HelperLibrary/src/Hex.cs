using System.Text;

namespace HelperLibrary
{
    public static class Hex
    {
        /// <summary>
        /// Returns the bytes as upper-case hex digits, two per byte, with no separators. Null gives
        /// an empty string.
        /// </summary>
        public static string EncodeHexString(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
