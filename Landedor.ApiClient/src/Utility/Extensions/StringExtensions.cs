using System;
using System.Globalization;

namespace Landedor.ApiClient.Utility.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Extension for Strings to convert to DateTime objects. Returns a passed in default date time if it was unable to parse the string.
        /// </summary>
        /// <param name="self"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(this string self, DateTime defaultValue)
        {
            // Null or empty yields the default, but a non-empty string that is not a date makes
            // Convert.ToDateTime throw rather than returning the default.
            if (!string.IsNullOrEmpty(self))
            {
                // Invariant culture keeps parsing the same on every device locale.
                return Convert.ToDateTime(self, CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }

        /// <summary>
        /// Lets callers pick the comparison, such as ignoring case; a null baseString throws, and
        /// an empty textToSearch always matches.
        /// </summary>
        public static bool Contains(this string baseString, string textToSearch, StringComparison comparisonMode)
        {
            return baseString.IndexOf(textToSearch, comparisonMode) != -1;
        }
    }
}
