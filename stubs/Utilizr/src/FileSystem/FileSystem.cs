// Stand-in for Utilizr.FileSystem.FileSystem (the maker's FindFirstFile-based file helpers), over System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static Utilizr.Windows.Win32;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Utilizr.FileSystem
{
    public static class FileSystem
    {
        /// <summary>
        /// The find data of one file or folder; throws when it does not exist. No native handle is opened here, so the
        /// handle given back is IntPtr.Zero.
        /// </summary>
        public static WIN32_FIND_DATAW OpenPath(string path, out IntPtr handle)
        {
            handle = IntPtr.Zero;
            FileSystemInfo info = new FileInfo(path);
            if (!info.Exists)
                info = new DirectoryInfo(path);
            if (!info.Exists)
                throw new FileNotFoundException("No such file or folder", path);

            var size = info is FileInfo file ? file.Length : 0;
            return new WIN32_FIND_DATAW
            {
                dwFileAttributes = (uint)info.Attributes,
                ftCreationTime = ToFileTime(info.CreationTimeUtc),
                ftLastWriteTime = ToFileTime(info.LastWriteTimeUtc),
                nFileSizeHigh = (uint)(size >> 32),
                nFileSizeLow = (uint)(size & 0xFFFFFFFF),
                cFileName = info.Name,
            };
        }

        public static void OpenPathFinished(IntPtr handle)
        {
        }

        public static long GetSize(WIN32_FIND_DATAW data) => ((long)data.nFileSizeHigh << 32) | data.nFileSizeLow;

        public static string GetExtension(WIN32_FIND_DATAW data) => Path.GetExtension(data.cFileName);

        public static DateTime ToDateTime(FILETIME time, DateTimeKind kind)
        {
            var utc = DateTime.FromFileTimeUtc(((long)(uint)time.dwHighDateTime << 32) | (uint)time.dwLowDateTime);
            return kind == DateTimeKind.Local ? utc.ToLocalTime() : utc;
        }

        public static int ToUnixTimestamp(FILETIME time) => Conversion.DateTimeExtensions.ToUnixTimestamp(ToDateTime(time, DateTimeKind.Utc));

        public static FileAttributes ToFileAttributes(uint attributes) => (FileAttributes)attributes;

        public static IEnumerable<string> GetChildFolders(string directory, bool recursive = false)
        {
            return Directory.GetDirectories(directory, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        public static IEnumerable<string> GetChildFiles(string directory, bool recursive = false)
        {
            return Directory.GetFiles(directory, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Counts the files in the whole tree below the folder and their bytes.
        /// </summary>
        public static void CalculateChildren(string directory, out long itemCount, out long byteCount)
        {
            var files = new DirectoryInfo(directory).GetFiles("*", SearchOption.AllDirectories);
            itemCount = files.Length;
            byteCount = files.Sum(f => f.Length);
        }

        private static FILETIME ToFileTime(DateTime utc)
        {
            var value = utc.ToFileTimeUtc();
            return new FILETIME { dwHighDateTime = (int)(value >> 32), dwLowDateTime = (int)(value & 0xFFFFFFFF) };
        }
    }
}
