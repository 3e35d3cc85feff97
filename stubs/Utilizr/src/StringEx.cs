// Stand-in for Utilizr.StringEx (the maker's string helpers).
using System;

namespace Utilizr
{
    public static class StringEx
    {
        public static bool IsNullOrEmpty(string value) => string.IsNullOrEmpty(value);

        public static bool IsNotNullOrEmpty(string value) => !string.IsNullOrEmpty(value);

        public static string GetFirstName(string value)
        {
            throw new NotImplementedException();
        }
    }
}
