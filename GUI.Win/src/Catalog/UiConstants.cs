namespace GUI.Win
{
    /// <summary>
    /// Translation keys and the menu icon of the web shield's settings page.
    /// </summary>
    public static class UiConstants
    {
        /// <summary>
        /// The name of an icon, not text; it is not translated.
        /// </summary>
        public const string WebShieldMenuIcon = "Shield";
        public const string SettingsWebProtectionSettingsHeader = "Web protection";
        /// <summary>
        /// {0} is filled in by the caller when the text is shown.
        /// </summary>
        public const string SettingsWebShieldToggleEnableTextTemplate = "Enable {0} WebShield";
        /// <summary>
        /// {0} is filled in by the caller, as in the text above.
        /// </summary>
        public const string SettingsWebShieldStartupToggleEnableTextTemplate = "Enable {0} WebShield when the computer starts";
        public const string SettingsWebShieldToggleLowTrustText = "Block low-trust sites";
        public const string SettingsWebShieldToggleLowTrustTooltip = "Blocks sites with a low trust rating.";
        public const string SettingsWebShieldToggleCryptoText = "Block cryptomining sites";
        public const string SettingsWebShieldToggleCryptoTooltip = "Blocks sites that mine cryptocurrency in your browser.";
        public const string SettingsWebShieldUpdatesText = "Offline definition updates";
        public const string SettingsWebShieldToggleAddDomainsText = "Allowed sites";
        public const string SettingsWebShieldNoDomainsText = "No sites are allowed yet.";
        public const string SettingsWebShieldUpdateButtonText = "Update";
    }
}
