// Stand-in for Utilizr.FileSystem.PathHelper (the maker's path helpers and path extensions).
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32.SafeHandles;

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

        public static string UncFullPath(string path, string relativeTo)
        {
            return (relativeTo == null ? path : Path.Combine(relativeTo, path)).UncFullPath();
        }

        /// <summary>
        /// The long-path form where a Windows path needs it (MAX_PATH and over), else the path as it is.
        /// </summary>
        public static string UncFullPathIfNeeded(string path)
        {
            return Path.DirectorySeparatorChar == '\\' && path.Length >= 260 ? path.UncFullPath() : path;
        }

        /// <summary>
        /// The path without the long-path prefix (\\?\C:\... gives C:\..., \\?\UNC\server\... gives \\server\...).
        /// </summary>
        public static string RemoveUncFullPath(string path)
        {
            if (path == null || !path.StartsWith(@"\\?\"))
                return path;
            return path.StartsWith(@"\\?\UNC\") ? @"\\" + path.Substring(8) : path.Substring(4);
        }

        public static string GetPathRoot(string path) => Path.GetPathRoot(path);

        public static bool IsUncPath(string path) => path.StartsWith(@"\\");

        public static void CreateDirectory(string path) => Directory.CreateDirectory(path);

        /// <summary>
        /// A handle to a new (or emptied) file open for reading and writing; it closes when disposed.
        /// </summary>
        public static SafeFileHandle GetCreateFileForWrite(string path)
        {
            var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            // The handle returned is its only owner: the stream, which holds on to its own handle object, is set aside
            // and neither of them ever closes it.
            GC.SuppressFinalize(stream);
            GC.SuppressFinalize(stream.SafeFileHandle);
            return new SafeFileHandle(stream.SafeFileHandle.DangerousGetHandle(), true);
        }

        /// <summary>
        /// The path itself when nothing is there, else the first free "name (n).ext" beside it.
        /// </summary>
        public static string DistinctlyNumberedFileName(string path)
        {
            var numbered = path;
            for (var n = 1; File.Exists(numbered) || Directory.Exists(numbered); n++)
                numbered = Path.Combine(Path.GetDirectoryName(path), $"{Path.GetFileNameWithoutExtension(path)} ({n}){Path.GetExtension(path)}");
            return numbered;
        }

        /// <summary>
        /// The absolute path re-rooted under the folder, its drive as a subfolder (C:\a\b in D:\x gives D:\x\C\a\b).
        /// </summary>
        public static string AbsolutePathToSubdirectory(string folder, string path)
        {
            return Path.Combine(folder, path.Replace(":", "").TrimStart('\\', '/'));
        }

        /// <summary>
        /// The roots of the network drives in use; false when there are none.
        /// </summary>
        public static bool GetMappedNetworkDrivePaths(ref string[] paths)
        {
            paths = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Network).Select(d => d.Name).ToArray();
            return paths.Length > 0;
        }

        public static bool FileExists(this string path) => File.Exists(path);

        public static bool DirectoryExists(this string path) => Directory.Exists(path);
    }
}
