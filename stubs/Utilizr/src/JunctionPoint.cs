// Stand-in for Utilizr.JunctionPoint (the maker's NTFS junction helpers), over System.IO.
using System.IO;

namespace Utilizr
{
    public static class JunctionPoint
    {
        /// <summary>
        /// Whether the folder is a link to another place (a reparse point).
        /// </summary>
        public static bool Exists(string path)
        {
            return Directory.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
        }
    }
}
