// Stand-in for GetText.L (the maker's gettext-style translation entry point). No translation catalogues ship, so the
// translation of a text is its English; texts are built on each read, so their arguments stay current. A text is an
// L: it can be made with `new L(...)`, is an ITranslatable, and reads as a string where a string is wanted.
// Placeholders are positional ("{0}") or named ("{count}", "{count, plural, one {file} other {files}}"); named ones
// take the arguments in the order their names first appear.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace GetText
{
    public class L : ITranslatable
    {
        private static readonly Regex Named = new Regex(@"(?<!\{)\{([A-Za-z_]\w*)(?:,\s*plural,\s*one\s*\{([^{}]*)\}\s*other\s*\{([^{}]*)\})?\}");

        private readonly Func<string> _format;
        private readonly Func<LArgsInfo> _args;

        private L(Func<string> format, Func<LArgsInfo> args)
        {
            _format = format;
            _args = args;
        }

        public L(string text) : this(() => text, null) { }

        public L(string text, params object[] args) : this(() => text, () => new LArgsInfo(args)) { }

        /// <summary>
        /// A text with one named placeholder, whose value is the first of the arguments.
        /// </summary>
        public L(string text, string name, Func<LArgsInfo> args) : this(() => text, args) { }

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

        public static ITranslatable _i(string text, Func<LArgsInfo> args = null) => new L(() => text, args);

        /// <summary>
        /// The singular text when the count is 1, else the plural.
        /// </summary>
        public static ITranslatable _ip(string singular, string plural, Func<long> count, Func<LArgsInfo> args = null) => _(singular, plural, count, args);

        public static L _(string text, params object[] args) => new L(text, args);

        public static L _(string text, Func<LArgsInfo> args) => new L(() => text, args);

        public static L _(string singular, string plural, Func<long> count, Func<LArgsInfo> args = null)
        {
            return new L(() => count() == 1 ? singular : plural, args);
        }

        /// <summary>
        /// The singular or plural text for the count, formatted with the arguments.
        /// </summary>
        public static string _p(string singular, string plural, long count, params object[] args) => _(count == 1 ? singular : plural, args);

        public string English
        {
            get
            {
                var args = _args?.Invoke()?.Args;
                return args == null || args.Length == 0 ? _format() : Format(_format(), args);
            }
        }

        public string Translation => English;

        public override string ToString() => Translation;

        public static implicit operator string(L text) => text?.Translation;

        /// <summary>
        /// Turns named placeholders into positional ones (a plural one into its text for the count), then formats.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            var names = new List<string>();
            var positional = Named.Replace(format, m =>
            {
                if (!names.Contains(m.Groups[1].Value))
                    names.Add(m.Groups[1].Value);
                var index = names.IndexOf(m.Groups[1].Value);
                if (!m.Groups[2].Success)
                    return "{" + index + "}";
                return index < args.Length && Convert.ToDecimal(args[index], CultureInfo.InvariantCulture) == 1 ? m.Groups[2].Value : m.Groups[3].Value;
            });
            return string.Format(positional, args);
        }
    }
}
