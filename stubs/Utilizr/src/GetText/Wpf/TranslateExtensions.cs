// Stand-in for GetText.Wpf (the maker's GetText helpers for view models): a translatable text looked up from a view
// model, as L._i.
using System;

namespace GetText.Wpf
{
    public static class TranslateExtensions
    {
        public static ITranslatable _i(this object owner, string text, Func<LArgsInfo> args = null) => L._i(text, args);
    }
}
