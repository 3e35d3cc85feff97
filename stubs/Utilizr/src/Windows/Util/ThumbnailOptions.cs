// Stand-in for Utilizr.Windows.Util.ThumbnailOptions (the maker's shell-thumbnail flags).
namespace Utilizr.Windows.Util
{
    public enum ThumbnailOptions
    {
        None = 0,
    }
}
