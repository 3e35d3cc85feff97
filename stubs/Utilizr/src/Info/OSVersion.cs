// Stand-in for Utilizr.Info.OSVersion (the maker's Windows versions, in release order).
namespace Utilizr.Info
{
    public enum OSVersion
    {
        /// <summary>
        /// Not Windows, or a Windows before Vista.
        /// </summary>
        Unknown,
        VISTA
    }
}
