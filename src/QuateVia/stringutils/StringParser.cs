using System;
using System.Globalization;

namespace QuateVia.stringutils
{
    /// <summary>
    /// Reads numbers and lists from the text of level and settings files. Numbers use the
    /// invariant culture; text that is not a number gives the default value.
    /// </summary>
    public static class StringParser
    {
        public static int GetInt(string text, int defaultValue = 0)
        {
            int value;
            if (text != null && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public static long GetLong(string text, long defaultValue = 0)
        {
            long value;
            if (text != null && long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Splits a comma-separated list and trims each part; "a, b ,c" gives a, b and c. Empty
        /// text gives no parts.
        /// </summary>
        public static string[] SplitString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new string[0];
            }
            string[] parts = text.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = parts[i].Trim();
            }
            return parts;
        }
    }
}
