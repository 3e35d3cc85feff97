using System;
using System.Collections;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using Branding.Desktop;
using Engine.Win;
using Microsoft.Win32;
using Utilizr;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.VPN;

namespace SecurityService
{
    /// <summary>
    /// The service program: disable-killswitch turns the VPN killswitch off; install, uninstall and uninstall-for-install
    /// register or remove the service; with run-service it is the worker that hosts the IPC servers for its protected
    /// parent; otherwise it runs as the monitor service.
    /// </summary>
    public static class SecurityService
    {
        internal const string LOG_CAT = "security_service";

        public static void Main(string[] args)
        {
            // The program's data folder, which the GUI keeps the sign-in and settings in; the worker keeps its own log.
            AppInfo.AppName = Loadable<Config>.Instance.BrandName;
            LogC.FileName = nameof(SecurityService);
            var switches = ServiceSwitches.Instance;
            if (switches.DisableKillswitch)
                Killswitch.Disable();
            else if (switches.PerformInstall || switches.PerformUninstall || switches.PerformUninstallForInstall)
                Install(switches.PerformInstall);
            else if (switches.RunService)
                SecurityServiceImpl.RunService(args);
            else
                ServiceBase.Run(new SecurityServiceMonitor());
        }

        /// <summary>
        /// Registers this program with the service manager as the service ServiceUtil watches, or removes it, through
        /// the framework's installers; a failed install is rolled back.
        /// </summary>
        private static void Install(bool install)
        {
            var installer = new TransactedInstaller { Context = new InstallContext(null, new[] { "/assemblypath=" + typeof(SecurityService).Assembly.Location }) };
            installer.Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            installer.Installers.Add(new ServiceInstaller { ServiceName = GlobalIdentifiers.SERVICE_NAME, StartType = ServiceStartMode.Automatic });
            if (install)
                installer.Install(new Hashtable());
            else
                installer.Uninstall(null);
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
