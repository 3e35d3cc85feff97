// Stand-in for the maker's GetText extensions: a text that is shown as it is, never translated; texts joined into one.
using System.Collections.Generic;
using System.Linq;

namespace GetText
{
    public static class TranslatableExtensions
    {
        public static ITranslatable WrapAsTranslatable(this string text) => new Wrapped(text);

        /// <summary>
        /// The texts joined by the separator, read anew each time.
        /// </summary>
        public static ITranslatable Merge(this IEnumerable<ITranslatable> texts, string separator)
        {
            return L._i("{0}", () => L.args(string.Join(separator, texts.Select(t => t.Translation))));
        }

        private sealed class Wrapped : ITranslatable
        {
            public Wrapped(string text)
            {
                English = text;
            }

            public string English { get; }

            public string Translation => English;

            public override string ToString() => English;
        }
    }
}
