// Stand-in for Utilizr.Info.Platform (the maker's platform helpers): which OS the program runs on.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Utilizr.Info
{
    /// <summary>
    /// A .NET Framework desktop program runs on Windows, or under Mono on Linux or macOS; never on a phone or tablet.
    /// </summary>
    public static class Platform
    {
        public static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static bool IsMac => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

        public static bool IsAndroid => false;

        public static bool IsIOS => false;

        public static bool IsAndroidTablet => false;

        public static bool IsIOSTablet => false;

        public static OSVersion OSVersion => IsVistaAndHigher ? OSVersion.VISTA : OSVersion.Unknown;

        public static bool Is64BitOS => Environment.Is64BitOperatingSystem;

        public static bool Is64BitProcess => Environment.Is64BitProcess;

        public static bool IsXPOrLower => IsWindows && Environment.OSVersion.Version < new Version(6, 0);

        public static bool IsVistaAndHigher => IsWindows && Environment.OSVersion.Version >= new Version(6, 0);

        public static bool IsWin7OrHigher => IsWindows && Environment.OSVersion.Version >= new Version(6, 1);

        /// <summary>
        /// Windows 8 or 8.1 (6.2, 6.3).
        /// </summary>
        public static bool IsWin8Variant => IsWindows && Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2;

        public static bool IsWin8AndHigher => IsWindows && Environment.OSVersion.Version >= new Version(6, 2);

        public static bool IsWin10AndHigher => IsWindows && Environment.OSVersion.Version >= new Version(10, 0);

        /// <summary>
        /// Windows 10 October 2018 Update (RS5, build 17763) or later.
        /// </summary>
        public static bool IsRS5OrHigher => IsWindows && Environment.OSVersion.Version >= new Version(10, 0, 17763);

        public static string OSVersionHuman => RuntimeInformation.OSDescription;

        /// <summary>
        /// The .NET Framework versions the registry lists as set up (none where the registry doesn't).
        /// </summary>
        public static string[] DotNetFrameworksInstalled
        {
            get
            {
                using (var ndp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
                    return ndp?.GetSubKeyNames().Where(name => name.StartsWith("v")).ToArray() ?? new string[0];
            }
        }
    }
}
