using System;
using System.Globalization;

namespace TellaLor.Core
{
    public static class StringExtensions 
    {
        public static DateTime ToDateTime(this string self, DateTime defaultValue)
        {
            // Parsing uses the invariant culture; a non-empty unparseable string throws rather
            // than returning the default.
            return string.IsNullOrEmpty(self) ? defaultValue : Convert.ToDateTime(self, CultureInfo.InvariantCulture);
        }

        public static bool Contains(this string baseString, string textToSearch, StringComparison comparisonMode)
        {
            // Throws if either string is null.
            return !(baseString.IndexOf(textToSearch, comparisonMode) == -1);
        }

        /// <summary>
        ///     Converts the string representation of a value to a typed value.
        /// </summary>
        /// <typeparam name="T">The Type to convert value to.</typeparam>
        /// <param name="value">A string containing the value to convert.</param>
        /// <param name="defaultValue">A default typed value when conversion fails.</param>
        /// <returns>An object of Type T that is equivalent to the value.</returns>
        public static T ToTypeValue<T>(this string value, T defaultValue)
        {
            try
            {
                // Null input returns the default without throwing; any parse failure also returns
                // the default.
                if (value == null) { return defaultValue; }

                object result = null;

                if (defaultValue is double)
                    result = Double.Parse(value);
                if (defaultValue is float)
                    result = float.Parse(value);

                if (defaultValue is DateTime)
                    result = DateTime.Parse(value);

                if (defaultValue is bool || defaultValue is Boolean)
                    result = Boolean.Parse(value);

                if (defaultValue is Int16)
                    result = Int16.Parse(value);
                if (defaultValue is Int32 || defaultValue is int)
                    result = Int32.Parse(value);
                if (defaultValue is Int64)
                    result = Int64.Parse(value);

                if (defaultValue is Single)
                    result = Single.Parse(value);

                if (defaultValue is Guid)
                    result = Guid.Parse(value);

                // Types not listed fall through to the raw string, and the cast then fails for
                // non-string T, returning the default.
                if (result == null)
                    result = value;

                return (T)result;
            }
            catch
            {
                //catch any exception and return default value
                return defaultValue;
            }
        }
    }
}
