using System;
using System.Text;

namespace ZenreVio.Classes
{
    public static class Base64EncodeDecodeHelper
    {
        /// <summary>
        /// The UTF-8 bytes of the text, Base64 encoded.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }
    }
}
