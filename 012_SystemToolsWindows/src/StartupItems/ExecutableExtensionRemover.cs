using System;
using System.Collections.Generic;

namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// Executable and shortcut extensions, and comparing program names without them.
    /// </summary>
    public static class ExecutableExtensionRemover
    {
        public static IEnumerable<string> FileExtensions => throw new NotImplementedException();

        public static bool NamesMatchWithoutExecutableExtension(string name, string other) => throw new NotImplementedException();
    }
}
