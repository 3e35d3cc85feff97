namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// Names, paths, SQL and log texts of the Edge (Chromium) data reader.
    /// </summary>
    public static class GlobalConstants
    {
        public const string WindowsRegistryFileExplorerShellFolder = "Local AppData";
        /// <summary>
        /// Relative to the Local AppData shell folder named above.
        /// </summary>
        public const string MicrosoftEdgeResourceUserDataFolderPath = @"Microsoft\Edge\User Data";
        public const string MicrosoftEdgeRegistryValue = "Microsoft";
        public const string MicrosoftEdgeResourcePath = @"Edge\Application";
        public const string MicrosoftEdgeRegistryKeyPath = "MSEdgeHTM";
        public const string MicrosoftEdgeExecutable = "msedge";
        public const string MicrosoftEdgeAddonsGooglePath = "https://chrome.google.com/webstore/detail/";

        public const string MicrosoftEdgeEditorialProfileFolderName = "Default";
        /// <summary>
        /// The profile subfolder that holds the Cookies database.
        /// </summary>
        public const string MicrosoftEdgeEditorialCookieFolderName = "Network";
        public const string MicrosoftEdgeCookieDBFileName = "Cookies";
        public const string MicrosoftEdgeHistoryDBFileName = "History";
        public const string MicrosoftEdgeLoginsDBFileName = "Login Data";
        public const string MicrosoftEdgeCacheDataFolderName = @"Cache\Cache_Data";
        /// <summary>
        /// These paths start with the Default profile folder and are relative to the user data
        /// folder.
        /// </summary>
        public const string MicrosoftEdgeEditorialCachePath = @"Default\Cache\Cache_Data";
        public const string MicrosoftEdgeGPUFolderName = "GPUCache";
        public const string MicrosoftEdgeEditorialGPUPath = @"Default\GPUCache";
        public const string MicrosoftEdgeWebStoragePath = "WebStorage";
        /// <summary>
        /// The profile's JSON settings file. The property names below are read from it, from the
        /// extensions root down to each extension's settings, manifest name and state.
        /// </summary>
        public const string MicrosoftEdgeJSONSettingsFile = "Preferences";

        public const string ExtensionSearchRootProperty = "extensions";
        public const string ExtensionSearchMetaProperty = "settings";
        public const string MicrosoftEdgeNamePath = "manifest";
        public const string MicrosoftEdgeVariableNamePath = "name";
        public const string MicrosoftEdgeStatePath = "state";
        /// <summary>
        /// Both state values are read as disabled.
        /// </summary>
        public const int MicrosoftEdgeExtensionDisabledState = 0;
        public const int MicrosoftEdgeNonChromeExtensionDisabledState = 2;

        public const string MicrosoftEdgeSQLTableUrls = "urls";
        public const string MicrosoftEdgeSQLTableCookies = "cookies";
        public const string MicrosoftEdgeSQLTableDownloads = "downloads";
        public const string MicrosoftEdgeSQLTableLogins = "logins";
        public const string MicrosoftEdgeSQLColumnURL = "url";
        public const string MicrosoftEdgeSQLColumnVisitCount = "visit_count";
        public const string MicrosoftEdgeSQLColumnLastVisitTime = "last_visit_time";
        public const string MicrosoftEdgeSQLColumnHostKey = "host_key";
        public const string MicrosoftEdgeSQLColumnName = "name";
        public const string MicrosoftEdgeSQLColumnLastAccessUtc = "last_access_utc";
        public const string MicrosoftEdgeSQLColumnTargetPath = "target_path";
        public const string MicrosoftEdgeSQLColumnOriginURL = "origin_url";
        public const string MicrosoftEdgeSQLColumnUsernameValue = "username_value";
        /// <summary>
        /// Must match the parameter used in MicrosoftEdgeSQLDownloadedFileGetURL.
        /// </summary>
        public const string CommonSQLParameterName = "@downloadedFile";
        /// <summary>
        /// These deletes have no WHERE clause and empty the whole table. A running browser holds
        /// the database, which is why the failure texts ask to close it.
        /// </summary>
        public const string MicrosoftEdgeSQLDeleteHistory = "DELETE FROM urls";
        public const string MicrosoftEdgeSQLDeleteDownloadHistory = "DELETE FROM downloads";
        public const string MicrosoftEdgeSQLDeleteLogins = "DELETE FROM logins";
        public const string MicrosoftEdgeSQLDownloadedFileGetURL = "SELECT url FROM downloads WHERE target_path = @downloadedFile";

        public const string ErrorPathCheckLogMessage = "EdgeData";
        public const string ErrorNoExtensionSettingsFile = "No file with the desired settings could be found in: ";
        public const string ErrorWriteToDataBase = "Please close your browser first, the logins could not be cleared.";
        public const string MicrosoftEdgeSQLDataBaseClearFailed = "Please close your browser first, the history could not be cleared.";
        public const string MicrosoftEdgeSQLDownloadsClearFailed = "Please close your browser first, the downloads could not be cleared.";
        /// <summary>
        /// Logged as this text, then the path, then MicrosoftEdgeLoggerCacheMissing.
        /// </summary>
        public const string MicrosoftEdgeLoggerGoogleCacheMissingPart = "GPU cache folder ";
        public const string MicrosoftEdgeLoggerCacheMissing = " isn't setup, cannot retrieve cached items at this path.";
        /// <summary>
        /// Needs one format argument, for {0}.
        /// </summary>
        public const string MicrosoftEdgeLoggerCouldNotGetExtensionState = "Could not read whether {0} is installed and enabled";
        public const string MicrosoftEdgeLoggerMissingJSONFilesSeperator = ", ";
        public const string WebDataLogerFailedWebStoragePathClear = "Failed to clear web storage file: ";
    }
}
