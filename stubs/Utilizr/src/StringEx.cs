// Stand-in for Utilizr.StringEx (the maker's string helpers).
using System;
using System.Text;
using Utilizr.Crypto;

namespace Utilizr
{
    public static class StringEx
    {
        public static bool IsNullOrEmpty(string text) => string.IsNullOrEmpty(text);

        public static bool IsNotNullOrEmpty(string text) => !string.IsNullOrEmpty(text);

        public static string format(string format, params object[] args) => string.Format(format, args);

        /// <summary>
        /// The text with its %NAME% environment variables replaced by their values.
        /// </summary>
        public static string ExpandVars(this string text) => Environment.ExpandEnvironmentVariables(text);

        /// <summary>
        /// SHA-256 of the UTF-8 text, as lower-case hex.
        /// </summary>
        public static string HashSHA256(string text) => Hash.SHA256(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// The name a path ends in (its file's or folder's own name), whichever separator it uses.
        /// </summary>
        public static string GetFirstName(string value)
        {
            var name = value.TrimEnd('\\', '/');
            return name.Substring(name.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }
    }
}
