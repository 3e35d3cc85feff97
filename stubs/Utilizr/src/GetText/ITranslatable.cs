// Stand-in for GetText.ITranslatable (the maker's translatable text): the English text and the current language's.
namespace GetText
{
    public interface ITranslatable
    {
        string English { get; }
        string Translation { get; }
    }
}
