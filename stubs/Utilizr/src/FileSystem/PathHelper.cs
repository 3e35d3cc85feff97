// Stand-in for Utilizr.FileSystem.PathHelper (the maker's path helpers and path extensions).
using System.IO;
using System.Linq;

namespace Utilizr.FileSystem
{
    public static class PathHelper
    {
        public static string Combine(string path1, string path2, params string[] more)
        {
            return Path.Combine(new[] { path1, path2 }.Concat(more).ToArray());
        }

        public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        public static string GetFileName(string path) => Path.GetFileName(path);

        /// <summary>
        /// The full path in the long-path form Windows calls take (\\?\C:\...); elsewhere the plain full path.
        /// </summary>
        public static string UncFullPath(this string path)
        {
            var full = Path.GetFullPath(path);
            return Path.DirectorySeparatorChar == '\\' && !full.StartsWith(@"\\") ? @"\\?\" + full : full;
        }

        public static bool FileExists(this string path) => File.Exists(path);

        public static bool DirectoryExists(this string path) => Directory.Exists(path);
    }
}
