// Stand-in for Utilizr.Windows.LockedFileHelper (the maker's closer of other processes' handles to a file): no
// managed call reaches another process's handles, and files here are not locked against deletion, so none is closed.
namespace Utilizr.Windows
{
    public static class LockedFileHelper
    {
        public static void CloseHandlesForFile(string path)
        {
        }
    }
}
