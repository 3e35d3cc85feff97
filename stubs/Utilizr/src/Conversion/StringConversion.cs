// Stand-in for the maker's string helpers in Utilizr.Conversion (the namespace its callers import for In).
using System;

namespace Utilizr.Conversion
{
    public static class StringConversion
    {
        public static bool In(this string value, params string[] values) => Array.IndexOf(values, value) >= 0;

        /// <summary>
        /// Whether the value is among these.
        /// </summary>
        public static bool In(this string[] values, string value) => Array.IndexOf(values, value) >= 0;
    }
}
