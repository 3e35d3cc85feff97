using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.Applications
{
    /// <summary>
    /// Uninstalls the chosen programs one after another: runs each one's uninstall command, waits for it, and counts
    /// the program removed when the command succeeded and its uninstall entry is gone from the registry.
    /// </summary>
    public class UninstallHelper
    {
        public static string LogCat => nameof(UninstallHelper);

        private readonly List<ApplicationsEventArgs> _programs;

        public UninstallHelper(IEnumerable<ApplicationsEventArgs> programs)
        {
            _programs = programs?.ToList() ?? new List<ApplicationsEventArgs>();
        }

        /// <summary>
        /// Whitelisted programs are skipped. With stopOnFailure the first program that stays installed ends the run;
        /// timeoutMs limits the wait for each uninstaller (0: no limit). The user's SID finds their registry entries.
        /// </summary>
        public void StartUninstalling(Action<ApplicationsEventArgs> starting, Action<ApplicationsEventArgs> uninstalled, bool stopOnFailure, string userSID, int timeoutMs)
        {
            foreach (var program in _programs.Where(p => !p.IsWhitelisted))
            {
                starting?.Invoke(program);
                program.HasUninstalledSuccessfully = Uninstall(program, userSID, timeoutMs);
                program.IsPendingUninstall = false;
                uninstalled?.Invoke(program);
                if (stopOnFailure && !program.HasUninstalledSuccessfully)
                    return;
            }
        }

        /// <summary>
        /// Starts the worker program (a file in the program's folder) as administrator with the arguments and waits up
        /// to timeoutMs for it to end; workerName names it in the log. Started is false when it could not be started.
        /// </summary>
        public static ElevatedWorkerInfo StartElevatedWorker(int timeoutMs, string workerName, string arguments, string workerFileName)
        {
            var info = new ElevatedWorkerInfo();
            try
            {
                var path = Path.Combine(AppInfo.AppDirectory, workerFileName);
                Log.Info(LogCat, "Starting {0}: {1} {2}", workerName, path, arguments);
                using (var process = Process.Start(new ProcessStartInfo(path, arguments ?? string.Empty) { UseShellExecute = true, Verb = "runas" }))
                {
                    info.Started = process != null;
                    info.TimeoutOnWaitForExit = process != null && !process.WaitForExit(timeoutMs);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "{0} did not start", workerName);
            }
            return info;
        }

        private static bool Uninstall(ApplicationsEventArgs program, string userSID, int timeoutMs)
        {
            try
            {
                program.GenerateUninstallCommand(out var exe, out var args);
                if (string.IsNullOrEmpty(exe))
                {
                    exe = program.UninstallStringOptimal.Trim('"');
                    args = string.Empty;
                }
                Log.Info(LogCat, "Uninstalling {0}: {1} {2}", program.DisplayName, exe, args);
                using (var process = Process.Start(new ProcessStartInfo(exe.Trim('"'), args) { UseShellExecute = false }))
                {
                    if (!process.WaitForExit(timeoutMs > 0 ? timeoutMs : -1))
                    {
                        Log.Warning(LogCat, "{0}'s uninstaller did not finish in {1} ms", program.DisplayName, timeoutMs);
                        return false;
                    }
                    if (process.ExitCode != 0)
                    {
                        Log.Warning(LogCat, "{0}'s uninstaller exited with {1}", program.DisplayName, process.ExitCode);
                        return false;
                    }
                }
                if (string.IsNullOrEmpty(program.RegistryPath))
                    return true;
                using (var key = RegistryHelper.GetKeyFromPath(program.RegistryPath, program.Use32BitRegView, userSID))
                    return key == null;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Uninstalling {0} failed", program.DisplayName);
                return false;
            }
        }
    }

    /// <summary>
    /// Whether the elevated worker started, and whether the wait for its end timed out.
    /// </summary>
    public class ElevatedWorkerInfo
    {
        public bool Started { get; set; }
        public bool TimeoutOnWaitForExit { get; set; }
    }
}
