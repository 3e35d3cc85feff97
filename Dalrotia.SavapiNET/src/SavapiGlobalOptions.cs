namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Prepare SAVAPI global modification. Must be called only once and before
    /// <see cref="SavapiInitProperties"/> any initiation is performed.
    /// </summary>
    public class SavapiGlobalOptions
    {
        /// <summary>
        /// Specify the OnAccess file extensions list.
        /// </summary>
        public string OnAccessExtensionsList
        {
            set { Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_EXTENSIONS_LIST, value)); }
        }

        /// <summary>
        /// Specify the OnAccess files to be excepted.
        /// </summary>
        public string OnAccessExceptedFiles
        {
            set { Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_EXCEPTED_FILES, value)); }
        }

        /// <summary>
        /// Specify the OnAccess processes to be excepted.
        /// </summary>
        public string OnAccessExceptedProcesses
        {
            set { Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_EXCEPTED_PROCESSES, value)); }
        }

        /// <summary>
        /// Enable scanning of files at every file change.
        /// </summary>
        public bool OnAccessScanAtFileChanges
        {
            // Boolean options are sent as the true and false strings the native side expects.
            set { Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_SCAN_AT_FILE_CHANGES, value ? Strings.True : Strings.False)); }
        }

        /// <summary>
        /// Enable scanning on network drives.
        /// </summary>
        public bool OnAccessScanNetworkDrives
        {
            set { Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_SCAN_NETWORK_DRIVES, value ? Strings.True : Strings.False)); }
        }

        /// <summary>
        /// Enable scanning of the network drive cache.
        /// </summary>
        public bool OnAccessCacheScanNetworkDrives
        {
            set { Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_CACHE_SCAN_NETWORK_DRIVES, value ? Strings.True : Strings.False)); }
        }

        /// <summary>
        /// Sets the global on access file scanning timeout.
        /// </summary>
        public uint OnAccessScanTimeout
        {
            // Numeric options are sent as decimal strings.
            set { Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_SCAN_TIMEOUT, value.ToString())); }
        }

        /// <summary>
        /// Sets the global blackout timeout. This value must be the same for this instance as well as
        /// the instance with witch the object should share file access statistics. This will always
        /// apply to the OnAccess scanner as OnDemand scans don't require blackout intervals. It will be
        /// used when <see cref="FalsePositiveControlEnabled"/> option is enabled.
        /// </summary>
        public uint FpcBlackoutTimeout
        {
            set { Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_FPC_BLACKOUT_TIMEOUT, value.ToString())); }
        }

        /// <summary>
        /// Sets maximum number of blackout retries. This value must be the same for this instance as
        /// well as the instance with witch the object should share file access statistics.This will always
        /// apply to the OnAccess scanner as OnDemand scans don't require blackout intervals. It will be
        /// used when <see cref="FalsePositiveControlEnabled"/> option is enabled.
        /// </summary>
        public uint FpcBlackoutRetries
        {
            set { Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_FPC_BLACKOUT_RETRIES, value.ToString())); }
        }

        /// <summary>
        /// Sets the time to live a cache entry holding a malware response each OnAccess instance.
        /// When the time to live has elapsed the cached response will be invalid even when the malware is contained in the cache hash. <b>If it is set to 0 (default)
        /// the cache entry will be valid forever.</b>
        /// </summary>
        public uint OnAccessMalwareResponseTtl
        {
            // Zero is sent as "0", which makes cached entries valid with no expiry.
            set { Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_OA_MALWARE_RESPONSE_TTL, value.ToString())); }
        }


        /// <summary>
        /// Sets the HTTP proxy, if any, that should be used for SAVAPI requests.
        /// An empty string removes the configured proxy.
        /// </summary>
        public string Proxy
        {
            // An empty string removes the proxy.
            set { Savapi.CheckResult(NativeMethods.SAVAPI_global_set(GlobalOptions.SAVAPI_OPTION_G_PROXY, value)); }
        }
    }
}
