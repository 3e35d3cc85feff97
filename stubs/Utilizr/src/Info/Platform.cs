// Stand-in for Utilizr.Info.Platform (the maker's OS checks), from Environment and RuntimeInformation.
using System;
using System.Runtime.InteropServices;

namespace Utilizr.Info
{
    public static class Platform
    {
        public static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static bool IsMac => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

        public static bool Is64BitOS => Environment.Is64BitOperatingSystem;

        public static bool Is64BitProcess => Environment.Is64BitProcess;

        public static bool IsXPOrLower => IsWindows && Environment.OSVersion.Version < new Version(6, 0);

        public static bool IsVistaAndHigher => IsWindows && Environment.OSVersion.Version >= new Version(6, 0);

        public static bool IsWin8AndHigher => IsWindows && Environment.OSVersion.Version >= new Version(6, 2);

        public static bool IsWin10AndHigher => IsWindows && Environment.OSVersion.Version >= new Version(10, 0);
    }
}
