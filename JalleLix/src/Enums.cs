namespace JalleLix
{
    /// <summary>
    /// Antivirus products found through their uninstall entries. None (0) is no listed product, as
    /// ConflictingAntivirusCheck skips a default pair by that value.
    /// </summary>
    public enum ConflictingAntivirus
    {
        None,
        Avast,
        Dalrotia,
        DalrotiaSecurity,
        Avg,
        BitDefender,
        BullGuard,
        Eset,
        FSecure,
        GDataAntivirus,
        GDataInternetSecurity,
        GDataTotalSecurity,
        K7Antivirus,
        K7Total,
        K7Ultimate,
        Kaspersky,
        Mcafee,
        MalwareBytes,
        NortonSecurity,
        Panda,
        Sophos,
        TrendMicro,
        Vipre,
        TotalDefense,
        Webroot
    }

    /// <summary>
    /// What to do with a detected file; None records a file the user allowed.
    /// </summary>
    public enum JDIScanAction
    {
        None,
        JDIActionJustReport,
        JDIActionDeleteAndReport,
        Quarntine
    }

    /// <summary>
    /// How often definitions are updated; UpdateDaily is the GUI's name of Daily.
    /// </summary>
    public enum DefinitionUpdateInterval
    {
        Hourly,
        Every2Hours,
        Every4Hours,
        Every8Hours,
        Every12Hours,
        Daily,
        Weekly,
        Manual,
        UpdateIntervalAutomatic,
        UpdateDaily = Daily
    }

    /// <summary>
    /// What an on-demand scan covers: the whole machine, a file, or a folder.
    /// </summary>
    public enum JDIOnDemandScanMode
    {
        WholeMachine,
        FileTarget,
        DirectoryTarget
    }

    public enum CommitResult
    {
        OK,
        REBOOT_REQUIRED
    }

    public enum QuarantineProgressMode
    {
    }
}
