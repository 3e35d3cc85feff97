// Stand-in for Utilizr.Info.Platform (the maker's platform helpers): which OS the program runs on.
using System;
using System.IO;

namespace Utilizr.Info
{
    /// <summary>
    /// A .NET Framework desktop program runs on Windows, or under Mono on Linux or macOS; never on a phone or tablet.
    /// </summary>
    public static class Platform
    {
        public static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static bool IsMac => Environment.OSVersion.Platform == PlatformID.MacOSX
            || (Environment.OSVersion.Platform == PlatformID.Unix && Directory.Exists("/System/Library/CoreServices"));

        public static bool IsAndroid => false;

        public static bool IsIOS => false;

        public static bool IsAndroidTablet => false;

        public static bool IsIOSTablet => false;
    }
}
