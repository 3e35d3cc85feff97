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
    /// <summary>
    /// NotSet is first so a default value means no user choice has been made yet.
    /// </summary>
    public enum WebshieldUserMode
    {
        NotSet,
        Enable,
        Disabled,
    }
    public enum ClientWindowClosingAction
    {
        CloseToSystemTray,
        QuitBrand

    }
}
