// Stand-in for the maker's string extensions (Utilizr).
using System;
using System.Globalization;
using System.Linq;

namespace Utilizr
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNotNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);

        /// <summary>
        /// The version the text starts with ("1.2.3 beta" gives 1.2.3), or null when it holds none.
        /// </summary>
        public static Version ToVersionSafe(this string value)
        {
            var digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()).Trim('.');
            if (!digits.Contains('.'))
                digits += ".0";
            return Version.TryParse(digits, out var version) ? version : null;
        }

        /// <summary>
        /// The text reversed by user-perceived characters, so combining marks stay with their letter.
        /// </summary>
        public static string ReverseGraphemeClusters(this string value)
        {
            var clusters = StringInfo.GetTextElementEnumerator(value);
            var parts = new System.Collections.Generic.List<string>();
            while (clusters.MoveNext())
                parts.Add(clusters.GetTextElement());
            parts.Reverse();
            return string.Concat(parts);
        }
    }
}
