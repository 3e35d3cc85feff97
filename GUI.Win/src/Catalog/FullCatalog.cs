namespace GUI.Win
{
    /// <summary>
    /// Translation keys of the settings pages: the English text, which GetText looks up.
    /// </summary>
    public static class FullCatalogSettings
    {
        public const string Settings = "Settings";
        public const string SettingsHelp = "Settings help";
        public const string GotItButton = "Got it";
        public const string LoadSettingsFailedHeader = "The {0} settings could not be loaded.";
        public const string LoadSettingsFailed = "Please try again later.";
        public const string DefaultSettingsAppliedMessage = "The default settings are in use until then.";
        public const string VPN = "VPN";
        public const string SettingsAutoConnect = "Connect automatically on unsecured Wi-Fi";
        public const string VpnProtocol = "VPN protocol";
        public const string OpenVpnProtocol = "OpenVPN protocol";
        public const string OpenVpnPort = "OpenVPN port";
        public const string Killswitch = "Kill switch";
        public const string KillSwitchTip = "The kill switch blocks your internet traffic while the VPN is not connected.";
        public const string KillSwitchTipLink = "Learn more";
    }

    /// <summary>
    /// Translation keys shared by the pages.
    /// </summary>
    public static class FullCatalogGeneral
    {
        public const string FailedToUpdateValue = "The setting could not be changed.";
        public const string FailedToUpdateValueCustom = "The setting could not be changed.{0}{1}";
    }

    /// <summary>
    /// Names of the images the pages show.
    /// </summary>
    public static class FullCatalogImages
    {
        public const string preferencesIcon = "Preferences";
        public const string IconVPN = "Vpn";
    }

    /// <summary>
    /// Names of the images of the VPN brand's catalogue that the pages show.
    /// </summary>
    public static class FullCatalogImagesWindscribe
    {
        public const string IconAccessibilitySettings = "AccessibilitySettings";
    }
}
