// Stand-in for Utilizr.Windows.Win32 (the maker's kernel32/shlwapi/wininet declarations): the calls the parts make,
// done in managed code over System.IO; file "handles" are keys into a table of open streams.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Utilizr.Windows
{
    public static class Win32
    {
        public const uint GENERIC_READ = 0x80000000;
        public const uint FILE_SHARE_READ = 0x1;
        public const uint FILE_SHARE_WRITE = 0x2;
        public const uint OPEN_EXISTING = 3;
        public const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        public const uint FILE_ATTRIBUTE_RECALL_ON_OPEN = 0x40000;
        public const uint FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS = 0x400000;
        public const int INTERNET_COOKIE_HTTPONLY = 0x2000;

        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private static readonly Dictionary<int, FileStream> _handles = new Dictionary<int, FileStream>();
        private static int _nextHandle;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATAW
        {
            public uint dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
        }

        public enum GET_FILEEX_INFO_LEVELS
        {
            GetFileExInfoStandard
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WIN32_FILE_ATTRIBUTE_DATA
        {
            public FILETIME ftCreationTime;
        }

        /// <summary>
        /// The creation time of a file or folder; false when it does not exist.
        /// </summary>
        public static bool GetFileAttributesEx(string path, GET_FILEEX_INFO_LEVELS level, out WIN32_FILE_ATTRIBUTE_DATA data)
        {
            data = default;
            try
            {
                data.ftCreationTime = FileSystem.FileSystem.OpenPath(path, out _).ftCreationTime;
                return true;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Like Windows, files to move or delete at the next start are kept as pairs (source, target; an empty target
        /// deletes) in the PendingFileRenameOperations value of the Session Manager key.
        /// </summary>
        public static bool MoveOnRestart(string source, string target)
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
                {
                    var pending = new List<string>(key.GetValue("PendingFileRenameOperations") as string[] ?? new string[0]) { source, target ?? "" };
                    key.SetValue("PendingFileRenameOperations", pending.ToArray(), Microsoft.Win32.RegistryValueKind.MultiString);
                    return true;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Security.SecurityException)
            {
                return false;
            }
        }

        public static bool DestroyOnRestart(string path) => MoveOnRestart(path, null);

        /// <summary>
        /// Non-zero when the file was deleted; 0 when it is missing, a folder, or can't be deleted.
        /// </summary>
        public static int DeleteFileW(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return 0;
                File.Delete(path);
                return 1;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Opens the file for reading (the only use the parts make of it); INVALID_HANDLE_VALUE when it can't.
        /// </summary>
        public static IntPtr CreateFileW(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile)
        {
            try
            {
                var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, (FileShare)shareMode);
                lock (_handles)
                {
                    _handles[++_nextHandle] = stream;
                    return new IntPtr(_nextHandle);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return INVALID_HANDLE_VALUE;
            }
        }

        public static int ReadFile(IntPtr file, IntPtr buffer, uint bytesToRead, ref uint bytesRead, IntPtr overlapped)
        {
            FileStream stream;
            lock (_handles)
            {
                if (!_handles.TryGetValue(file.ToInt32(), out stream))
                    return 0;
            }
            var data = new byte[bytesToRead];
            var total = 0;
            int read;
            while (total < data.Length && (read = stream.Read(data, total, data.Length - total)) > 0)
                total += read;
            Marshal.Copy(data, 0, buffer, total);
            bytesRead = (uint)total;
            return 1;
        }

        public static bool CloseHandle(IntPtr handle)
        {
            lock (_handles)
            {
                if (!_handles.TryGetValue(handle.ToInt32(), out var stream))
                    return false;
                _handles.Remove(handle.ToInt32());
                stream.Dispose();
                return true;
            }
        }

        /// <summary>
        /// A plain string comes back as it is; an indirect "@..." resource string can't be resolved here (E_FAIL).
        /// </summary>
        public static int SHLoadIndirectString(string source, StringBuilder outBuf, uint outBufSize, IntPtr reserved)
        {
            if (source == null || source.StartsWith("@"))
                return E_FAIL;
            outBuf.Clear().Append(source.Length < outBufSize ? source : source.Substring(0, (int)outBufSize - 1));
            return S_OK;
        }

        /// <summary>
        /// WinINET's cookie store is a Windows host; here it holds no cookies, so every lookup finds none.
        /// </summary>
        public static bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData, ref int size, int flags, IntPtr reserved)
        {
            return false;
        }

        public static bool InternetSetCookieEx(string url, string cookieName, string cookieData, int flags, IntPtr reserved)
        {
            return false;
        }
    }
}
