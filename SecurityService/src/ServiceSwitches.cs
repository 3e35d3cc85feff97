/*
 * Reads the process arguments once into a lazily created singleton of switch values. Each flag is
 * true when its exact switch word appears in the arguments returned by GetArgs. RunServiceParentID
 * takes the value attached to "run-service.parent-id". Properties with public setters can be
 * changed by other code after parsing.
 */
using System;
using Utilizr.Conversion;
using Utilizr.Util;

namespace SecurityService
{
    public class ServiceSwitches : SwitchesBase
    {
        private static ServiceSwitches _instance;
        /// <summary>
        /// The instance is built on first access and reused after that, so the arguments are parsed
        /// only once.
        /// </summary>
        public static ServiceSwitches Instance => _instance ?? (_instance = new ServiceSwitches());

        public bool PerformInstall { get; private set; }
        public bool PerformUninstall { get; private set; }

        public bool PerformUninstallForInstall { get; private set; }
        public bool NoClientStartupDelay { get; private set; }
        public bool OpenAppInForeground { get; private set; }
        public bool RunService { get; private set; }
        public int RunServiceParentID { get; set; }

        public bool PostUpdate { get; private set; }
        public bool PostUpdateUserInitiated { get; set; }

        public bool Restarted { get; set; }

        public bool RelaunchPostUpdate { get; set; }
        public bool RelaunchPostUpdateUserInitiated { get; set; }

        public bool DisableKillswitch { get; set; }

        private ServiceSwitches()
        {
            var args = GetArgs();
            this.PerformInstall = "install".In(args);
            this.PerformUninstall = "uninstall".In(args);
            this.PerformUninstallForInstall = "uninstall-for-install".In(args);
            this.NoClientStartupDelay = "no-client-startup-delay".In(args);
            this.OpenAppInForeground = "open-app-in-foreground".In(args);

            this.RunService = "run-service".In(args);
            // Convert.ToInt32 throws if the extracted value is not numeric, which makes the
            // singleton's construction fail.
            this.RunServiceParentID = Convert.ToInt32(this.ExtractValueFromArg("run-service.parent-id", args));

            this.PostUpdate = "post-update".In(args);
            this.PostUpdateUserInitiated = "post-update-user-initiated".In(args);

            this.Restarted = "restarted".In(args);

            this.RelaunchPostUpdate = "relaunch-post-update".In(args);
            this.RelaunchPostUpdateUserInitiated = "relaunch-post-update-user-initiated".In(args);

            this.DisableKillswitch = "disable-killswitch".In(args);
        }
    }
}
