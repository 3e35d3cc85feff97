// Stand-in for GetText.L (the maker's gettext-style translation entry point). No translation catalogues ship, so the
// translation of a text is its English; texts are built on each read, so their arguments stay current.
using System;
using System.Globalization;

namespace GetText
{
    public static class L
    {
        /// <summary>
        /// Never raised: with no catalogues the language never changes.
        /// </summary>
        public static event EventHandler LocaleChanged { add { } remove { } }

        /// <summary>
        /// A two-letter language code.
        /// </summary>
        public static string CurrentLanguage { get; } = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public static LArgsInfo args(params object[] values) => new LArgsInfo(values);

        /// <summary>
        /// Marks a text for translation and gives it back.
        /// </summary>
        public static string _m(string text) => text;

        public static ITranslatable _i(string text, Func<LArgsInfo> args = null) => new Text(() => text, args);

        /// <summary>
        /// The singular text when the count is 1, else the plural.
        /// </summary>
        public static ITranslatable _ip(string singular, string plural, Func<long> count, Func<LArgsInfo> args = null)
        {
            return new Text(() => count() == 1 ? singular : plural, args);
        }

        private sealed class Text : ITranslatable
        {
            private readonly Func<string> _format;
            private readonly Func<LArgsInfo> _args;

            public Text(Func<string> format, Func<LArgsInfo> args)
            {
                _format = format;
                _args = args;
            }

            public string English
            {
                get
                {
                    var args = _args?.Invoke()?.Args;
                    return args == null || args.Length == 0 ? _format() : string.Format(_format(), args);
                }
            }

            public string Translation => English;

            public override string ToString() => Translation;
        }
    }
}
