// Stand-in for Utilizr.Windows.Processes (the maker's process helpers over Win32 process handles), over Process.
using System;
using System.Diagnostics;

namespace Utilizr.Windows
{
    public static class Processes
    {
        /// <summary>
        /// The process's executable, or null where it can't be read.
        /// </summary>
        public static string GetProcessFilename(Process process)
        {
            try
            {
                return process.MainModule?.FileName;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return null;
            }
        }

        public static void WaitForExit(Process process) => process.WaitForExit();

        /// <summary>
        /// Starts the command line's program (its first word, or the quoted text at its start) with the rest as its
        /// arguments, as CreateProcess reads a command line. There are no user tokens or creation flags here: the
        /// program runs as this process's user. A program that can't start throws Win32Exception.
        /// </summary>
        public static void LaunchProcess(string commandLine, IntPtr userToken, uint creationFlags, bool waitForExit)
        {
            commandLine = commandLine.TrimStart();
            var end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) + 1 : commandLine.IndexOf(' ');
            if (end <= 0)
                end = commandLine.Length;
            var file = commandLine.Substring(0, end).Trim('"');
            using (var process = Process.Start(new ProcessStartInfo(file, commandLine.Substring(end).Trim()) { UseShellExecute = false }))
            {
                if (waitForExit)
                    process.WaitForExit();
            }
        }
    }
}
