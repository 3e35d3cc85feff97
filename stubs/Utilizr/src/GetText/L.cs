// Stand-in for GetText.L (the maker's translation library): the current UI language.
using System;
using System.Globalization;

namespace GetText
{
    public static class L
    {
#pragma warning disable CS0067 // raised by the language switch, which no part in the build calls yet
        public static event EventHandler LocaleChanged;
#pragma warning restore CS0067

        /// <summary>
        /// A two-letter language code.
        /// </summary>
        public static string CurrentLanguage { get; } = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
    }
}
