using System;
using System.IO;
using Utilizr.Logging;

namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// Enables or disables a startup program kept as a file in a startup folder: disabling moves the file into the
    /// output folder, enabling moves it back.
    /// </summary>
    public static class FileStartupProgram
    {
        public static bool Enable(StartupProgramEventArgs item, StartupProgramData data, string outputDirectory)
        {
            return Move(Path.Combine(outputDirectory, Path.GetFileName(data.Data)), data.Data);
        }

        public static bool Disable(StartupProgramEventArgs item, StartupProgramData data, string outputDirectory)
        {
            return Move(data.Data, Path.Combine(outputDirectory, Path.GetFileName(data.Data)));
        }

        private static bool Move(string from, string to)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                if (File.Exists(to))
                    File.Delete(to);
                File.Move(from, to);
                return true;
            }
            catch (Exception e)
            {
                Log.Exception(StartupProgramManagement.LogCat, e);
                return false;
            }
        }
    }
}
