using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// Executable and shortcut extensions, and comparing program names without them.
    /// </summary>
    public static class ExecutableExtensionRemover
    {
        public static IEnumerable<string> FileExtensions { get; } = new[] { ".exe", ".lnk", ".bat", ".cmd" };

        /// <summary>
        /// True when the names are the same, ignoring case and one executable or shortcut extension on either
        /// ("App" and "app.exe").
        /// </summary>
        public static bool NamesMatchWithoutExecutableExtension(string name, string other)
        {
            return string.Equals(Remove(name), Remove(other), StringComparison.OrdinalIgnoreCase);
        }

        private static string Remove(string name)
        {
            return FileExtensions.Any(e => e.Equals(Path.GetExtension(name), StringComparison.OrdinalIgnoreCase)) ? Path.GetFileNameWithoutExtension(name) : name;
        }
    }
}
