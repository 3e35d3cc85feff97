using System;

namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// Enables or disables a startup program kept as a file in a startup folder.
    /// </summary>
    public static class FileStartupProgram
    {
        public static bool Enable(StartupProgramEventArgs item, StartupProgramData data, string outputDirectory) => throw new NotImplementedException();

        public static bool Disable(StartupProgramEventArgs item, StartupProgramData data, string outputDirectory) => throw new NotImplementedException();
    }
}
