namespace Branding.Desktop
{
    /// <summary>
    /// The GUI's command-line switches, in the style of the service's ("run-service", "run-service.parent-id"): a
    /// flag is a word of its own, a value follows its name and '='.
    /// </summary>
    public partial class Config
    {
        public string ArgDebug { get; } = "debug";
        public string ArgAdminCheck { get; } = "admin-check";
        public string ArgTestLog { get; } = "test-log";
        public WscArgs ArgWSC { get; } = new WscArgs();
        public string ArgStartUp { get; } = "startup";
        public string ArgInstalled { get; } = "installed";
        public string ArgHidden { get; } = "hidden";
        public string ArgPostUpdate { get; } = "post-update";
        public string ArgPostRepairUpdate { get; } = "post-repair-update";
        public string ArgRepairBrokenClient { get; } = "repair-broken-client";
        public string ArgUninstallWorker { get; } = "uninstall-worker";
        public string ArgUninstallConfirm { get; } = "uninstall-confirm";
        public string ArgTrialUpgrade { get; } = "trial-upgrade";
        public string ArgPasswordExtension { get; } = "password-extension";
        public string ArgPasswordExtVaultOpen { get; } = "password-extension.vault-open";
        public string ArgPasswordExtVaultUnlock { get; } = "password-extension.vault-unlock";
        public string ArgPasswordExtSetPassword { get; } = "password-extension.set-password";

        /// <summary>
        /// Follows the lower-case brand name in the browser protocol's argument: "&lt;brand&gt;:///--addwhitelist/&lt;site&gt;".
        /// </summary>
        public string ArgWebShieldWhitelist { get; } = ":///--addwhitelist";

        /// <summary>
        /// Comma-separated paths.
        /// </summary>
        public string ArgCustomScanFolders { get; } = "custom-scan.folders";
        public string ArgCustomScanFoldersIgnore { get; } = "custom-scan.folders-ignore";
        public string ArgCustomScanFiles { get; } = "custom-scan.files";
        public string ArgCustomScanFilesIgnore { get; } = "custom-scan.files-ignore";
        public string ArgCustomScanShallow { get; } = "custom-scan.shallow";
        public string ArgCustomScanIncludeArchives { get; } = "custom-scan.include-archives";
        public string ArgInstallerPath { get; } = "installer-path";

        /// <summary>
        /// The switches that hand Windows Security Center's requests to the GUI.
        /// </summary>
        public class WscArgs
        {
            public string Enable { get; } = "wsc.enable";
            public string Update { get; } = "wsc.update";
            public string Renew { get; } = "wsc.renew";
        }
    }
}
