using System;
using System.Collections.Generic;
using System.Globalization;

namespace HelperLibrary
{
    /// <summary>
    /// A version number read from text such as "2.4.1.0", "2.4.1+3f2c1a" or "v2.4-beta".
    /// The leading dot-separated numbers are compared one by one; a missing number counts as 0,
    /// so "2.4" equals "2.4.0.0". Anything after the numbers is ignored.
    /// </summary>
    public class PVersion
    {
        private readonly int[] parts;

        public PVersion(string version)
        {
            Text = version;
            parts = Parse(version);
        }

        /// <summary>The text the version was read from.</summary>
        public string Text { get; private set; }

        private static int[] Parse(string version)
        {
            List<int> list = new List<int>();
            if (string.IsNullOrWhiteSpace(version))
            {
                return list.ToArray();
            }

            string s = version.Trim();
            int i = 0;
            // Skip a leading letter prefix such as "v".
            while (i < s.Length && !char.IsDigit(s[i]))
            {
                i++;
            }

            while (i < s.Length && char.IsDigit(s[i]))
            {
                int start = i;
                while (i < s.Length && char.IsDigit(s[i]))
                {
                    i++;
                }
                list.Add(int.Parse(s.Substring(start, i - start), NumberStyles.None, CultureInfo.InvariantCulture));

                if (i < s.Length - 1 && s[i] == '.' && char.IsDigit(s[i + 1]))
                {
                    i++;
                }
                else
                {
                    break;
                }
            }

            return list.ToArray();
        }

        private int CompareTo(PVersion other)
        {
            if (other is null)
            {
                return 1;
            }

            int n = Math.Max(parts.Length, other.parts.Length);
            for (int i = 0; i < n; i++)
            {
                int a = i < parts.Length ? parts[i] : 0;
                int b = i < other.parts.Length ? other.parts[i] : 0;
                if (a != b)
                {
                    return a < b ? -1 : 1;
                }
            }
            return 0;
        }

        /// <summary>A null version is lower than any version, so "v &lt; null" is false.</summary>
        public static bool operator <(PVersion left, PVersion right)
        {
            if (left is null)
            {
                return !(right is null);
            }
            return left.CompareTo(right) < 0;
        }

        public static bool operator >(PVersion left, PVersion right)
        {
            if (left is null)
            {
                return false;
            }
            return left.CompareTo(right) > 0;
        }

        public override string ToString()
        {
            return parts.Length == 0 ? (Text ?? string.Empty) : string.Join(".", parts);
        }
    }
}
