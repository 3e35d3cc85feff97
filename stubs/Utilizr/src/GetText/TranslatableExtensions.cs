// Stand-in for the maker's GetText string extensions: a text that is shown as it is, never translated.
namespace GetText
{
    public static class TranslatableExtensions
    {
        public static ITranslatable WrapAsTranslatable(this string text) => new Wrapped(text);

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
