// Stand-in for Utilizr.Windows.WindowsSystemErrorCodes (the maker's Win32 error code constants).
namespace Utilizr.Windows
{
    public static class WindowsSystemErrorCodes
    {
        public const int NO_MORE_ITEMS = 259;
    }
}
