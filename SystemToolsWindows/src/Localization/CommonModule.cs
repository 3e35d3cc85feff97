namespace Localization
{
    /// <summary>
    /// Names shared by the system tools: the startup-folder registry keys and the whitelisted publishers and apps.
    /// </summary>
    internal static class CommonModule
    {
        public const string STARTUP_FOLDER_CURRENT_USER = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
        public const string STARTUP_FOLDER_LOCAL_MACHINE = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";

        public const string GARROVIA_INC = "garrovia inc";
        public const string SHADOW_PROTECT = "ShadowProtect";
        public const string IRON = "Iron";
    }
}
