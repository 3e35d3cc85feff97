// Stand-in for Utilizr.Windows.Processes (the maker's process helpers over Win32 process handles), over Process.
using System;
using System.Diagnostics;
using Utilizr.Logging;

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
        /// arguments, as CreateProcess reads a command line, and tells whether it started. There are no user tokens or
        /// creation flags here: the program runs as this process's user.
        /// </summary>
        public static bool LaunchProcess(string commandLine, IntPtr userToken, uint creationFlags, bool waitForExit)
        {
            commandLine = commandLine.TrimStart();
            var end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) + 1 : commandLine.IndexOf(' ');
            if (end <= 0)
                end = commandLine.Length;
            try
            {
                using (var process = Process.Start(new ProcessStartInfo(commandLine.Substring(0, end).Trim('"'), commandLine.Substring(end).Trim()) { UseShellExecute = false }))
                {
                    if (waitForExit)
                        process.WaitForExit();
                }
                return true;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Log.Exception("processes", ex, commandLine);
                return false;
            }
        }
    }
}
