// Stand-in for Utilizr.Windows.ProcessHelper (the maker's WMI process queries), over System.Diagnostics.Process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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
        /// The executable of the running process pid, or null when it has ended or can't be read.
        /// </summary>
        public static string GetProcessFullPath(int pid)
        {
            try
            {
                return Processes.GetProcessFilename(Process.GetProcessById(pid));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static WMIProcessInfo GetRunningParentProcess() => GetRunningParentProcess(Process.GetCurrentProcess().Id);

        /// <summary>
        /// The process that started the process pid (its parent id read from /proc/&lt;pid&gt;/stat), or null when
        /// there is none or it has ended.
        /// </summary>
        public static WMIProcessInfo GetRunningParentProcess(int pid)
        {
            try
            {
                var stat = File.ReadAllText($"/proc/{pid}/stat");
                var parentId = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
                if (parentId <= 0)
                    return null;
                var parent = Process.GetProcessById(parentId);
                return new WMIProcessInfo { Process = parent, ExecutablePath = Processes.GetProcessFilename(parent) };
            }
            catch (Exception)
            {
                return null;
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
