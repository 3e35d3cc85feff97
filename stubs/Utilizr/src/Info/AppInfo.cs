// Stand-in for Utilizr.Info.AppInfo (the maker's application folders helper).
using System;
using System.IO;
using System.Reflection;

namespace Utilizr.Info
{
    public enum AppInfoRoot
    {
        AppDataLocal,
    }

    public static class AppInfo
    {
        private static readonly Assembly _entry = Assembly.GetEntryAssembly();

        public static string AppName { get; set; } = _entry?.GetName().Name ?? "Security";

        public static AppInfoRoot DirectoryRoot { get; set; } = AppInfoRoot.AppDataLocal;

        /// <summary>
        /// The entry assembly's folder; a host without one (a test runner) gives its base directory.
        /// </summary>
        public static string AppDirectory => _entry != null ? Path.GetDirectoryName(_entry.Location) : AppDomain.CurrentDomain.BaseDirectory;

        public static string DirectoryRootPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppName);

        public static string DataDirectory => Path.Combine(DirectoryRootPath, "Data");

        public static string LogDirectory => Path.Combine(DirectoryRootPath, "Logs");

        public static string UpdatesDirectory => Path.Combine(DirectoryRootPath, "Updates");
    }
}
