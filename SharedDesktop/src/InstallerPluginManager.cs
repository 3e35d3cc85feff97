/*
 * Enumerations naming tester files, web shield user modes and window-closing actions; the GUI
 * names reuse existing member values.
 */
namespace SharedDesktop
{
    public enum TesterFiles
    {
        SpeedupPopups,
        SpeedupScanSchedule,
        SpeedupUpdater,
        UpdaterRollbackFileReplace,
        InAppPurchaseFail,
        UpdaterSimulatePowerFailure,
    }
    public enum WebshieldUserMode
    {
        NotSet,
        Enable,
        Disabled,
        // The names the GUI uses.
        Recommended = Enable,
        /// <summary>
        /// Aliases share values, so Enum.ToString or parsing may yield either name.
        /// </summary>
        AlwaysDisabled = Disabled,
    }
    public enum ClientWindowClosingAction
    {
        CloseToSystemTray,
        QuitBrand,
        // The names the GUI uses.
        Hide = CloseToSystemTray,
        Exit = QuitBrand

    }
}
