namespace Localization
{
    /// <summary>
    /// The startup-program manager's texts, registry locations and names.
    /// </summary>
    internal static class SystemToolsModule
    {
        /// <summary>
        /// Base name of both the JSON state file (with ".json") and the folder of disabled startup
        /// files in the data directory.
        /// </summary>
        public const string StartupProgramAppData_RMM = "StartupPrograms";
        public const string STARTING_STARTUP_PROGRAM_SCAN = "Starting startup program scan";
        public const string FINISHED_STARTUP_PROGRAM_SCAN = "Finished startup program scan";
        public const string STARTUP_ALREADY_SCANNING = "A startup program scan is already running";
        public const string STARTUP_ALREADY_SAVING = "A startup program change is already being saved";
        /// <summary>
        /// Needs three format arguments, for {0}, {1} and {2}.
        /// </summary>
        public const string FILE_INFO_EXCEPTION = "Could not read the target {0} (path {1}, executable {2})";

        public const string SOFTWARE = "SOFTWARE";
        /// <summary>
        /// On 64-bit Windows, 32-bit programs' registry entries live under Wow6432Node, so their
        /// Run key is separate.
        /// </summary>
        public const string SOFTWARE_64 = @"SOFTWARE\Wow6432Node";
        public const string LOCAL_MACHINE_64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Run";
        public const string CURRENT_USER_DEFAULT = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        public const string LOCAL_MACHINE_DEFAULT = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Run key of the .DEFAULT profile under HKEY_USERS.
        /// </summary>
        public const string LOCAL_USERS_DEFAULT = @"HKEY_USERS\.DEFAULT\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        public const string SHELL_STARTUP_FOLDER = "Startup";
        public const string USER_SHELL_STARTUP_FOLDER = "Common Startup";

        public const string ARGS_IDENTIFIER = "\"";
        public const string FILE_EXTENSION_EXE = ".exe";
        public const string FILE_EXTENSION_LINK = ".lnk";

        public const string NC_SOFTWARE = "nc software";
        public const string TEAMVIEWER_GMBH = "teamviewer gmbh";
        public const string TEAMVIEWER = "TeamViewer";
    }
}
