using Branding.Desktop;
using Utilizr;

namespace Engine.Win
{
    /// <summary>
    /// Names shared by the program's processes: the service's name, the keys of an error report, registry paths.
    /// </summary>
    public static class GlobalIdentifiers
    {
        /// <summary>
        /// The service that hosts the engine; the monitor service watches it.
        /// </summary>
        public static string SERVICE_NAME => Loadable<Config>.Instance.BrandName + "Service";

        public static class ErrorLogReport
        {
            public const string OS_VERSION = "OS Version";
            public const string FRIENDLY_OS_VERSION = "Friendly OS Version";
            public const string IS_64_BIT_OS = "Is 64-bit OS";
            public const string IS_64_BIT_OS__YES = "Yes";
            public const string IS_64_BIT_OS__NO = "No";
            public const string CULTURE = "Culture";
            public const string FRAMEWORKS_INSTALLED = "Frameworks Installed";
            public const string ENVIRONMENT_VERSION = "Environment Version";
            public const string RUNTIME_INFO = "Runtime Info";
            public const string ARGUMENTS = "Arguments";
            public const string IS_SERVICE = "Is Service";
            public const string IS_SERVICE__LIVE = "Live";
            public const string CONFLICTING_AVS = "Conflicting AVs";
            public const string RUNTIME = "Runtime";
        }

        public static class Hardening
        {
            public const string WINHELP_LOG_CAT = "winhelp";
            /// <summary>
            /// Where Windows keeps the state of its setup (ImageState).
            /// </summary>
            public const string SETUP_STATE_REGISTRY_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State";
        }

        public static class DalrotiaRegistration
        {
            /// <summary>
            /// The scan engine's registration, whose Actions value gives the cloud tier.
            /// </summary>
            public const string CLOUD_TIER_KEY_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Registration";
        }

        public static class Actions
        {
            public const string KEY = "Actions";
        }
    }
}
