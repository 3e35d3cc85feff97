// Stand-in for Utilizr.Windows.ProcessHelper (the maker's WMI process queries), over System.Diagnostics.Process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Utilizr.Windows
{
    public static class ProcessHelper
    {
        /// <summary>
        /// The name the program's service runs under (its executable's name).
        /// </summary>
        public const string SERVICE_PROCESS_NAME = "SecurityService";

        /// <summary>
        /// The running processes of that name (as Process.ProcessName gives it).
        /// </summary>
        public static IEnumerable<WMIProcessInfo> GetRunningProcesses(string processName)
        {
            return GetRunningProcesses().Where(p => p.Process.ProcessName == processName).ToList();
        }

        /// <summary>
        /// The running processes; ExecutablePath is null where the process can't be read.
        /// </summary>
        public static IEnumerable<WMIProcessInfo> GetRunningProcesses()
        {
            foreach (var process in Process.GetProcesses())
            {
                string path = null;
                try
                {
                    path = process.MainModule?.FileName;
                }
                catch (Exception)
                {
                }
                yield return new WMIProcessInfo { Process = process, ExecutablePath = path };
            }
        }

        /// <summary>
        /// The processes started from the file.
        /// </summary>
        public static IEnumerable<WMIProcessInfo> GetRunningProcessesForFile(string path)
        {
            return GetRunningProcesses().Where(p => string.Equals(p.ExecutablePath, path, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Starts the program again with the given arguments and ends this process.
        /// </summary>
        public static void Relaunch(string[] args = null)
        {
            var arguments = string.Join(" ", (args ?? new string[0]).Select(a => "\"" + a + "\""));
            Process.Start(System.Reflection.Assembly.GetEntryAssembly().Location, arguments);
            Environment.Exit(0);
        }
    }
}
