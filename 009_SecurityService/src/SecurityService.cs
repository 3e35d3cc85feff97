using System;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;
using Utilizr.Logging;

namespace SecurityService
{
    /// <summary>
    /// The service program: with run-service it is the worker that hosts the IPC servers for its protected parent;
    /// otherwise it runs as the monitor service.
    /// </summary>
    public static class SecurityService
    {
        internal const string LOG_CAT = "security_service";

        public static void Main(string[] args)
        {
            if (ServiceSwitches.Instance.RunService)
                SecurityServiceImpl.RunService(args);
            else
                ServiceBase.Run(new SecurityServiceMonitor());
        }

        /// <summary>
        /// The early-launch anti-malware (ELAM) driver is what lets Windows start the protected parent as an
        /// antimalware service. Logs whether one is registered (a driver service in the "Early-Launch" group); the
        /// worker goes on either way.
        /// </summary>
        internal static void ValidateElam()
        {
            try
            {
                using (var services = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services"))
                {
                    var elam = services?.GetSubKeyNames().Where(name =>
                    {
                        using (var service = services.OpenSubKey(name))
                            return "Early-Launch".Equals(service?.GetValue("Group"));
                    }).ToList();
                    if (elam?.Count > 0)
                        Log.Info(LOG_CAT, "ELAM driver registered: " + string.Join(", ", elam));
                    else
                        Log.Warning(LOG_CAT, "No ELAM driver is registered");
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LOG_CAT, ex, "ELAM check failed");
            }
        }
    }
}
