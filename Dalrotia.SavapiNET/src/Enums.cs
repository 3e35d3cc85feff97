using System;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Callbacks an instance registers; the engine passes the type back in CallbackData.Type.
    /// </summary>
    public enum CallbackTypes
    {
        FileStatusReport,
        ErrorReport,
        PreScan,
        ArchiveOpen,
        ProgressReport,
        ContentReport,
        ScanDetailsReport,
        OnAccessFileResult,
        ApcScan
    }

    /// <summary>
    /// Engine log levels, from the most to the least verbose.
    /// </summary>
    public enum LoggingLevel
    {
        Debug,
        Information,
        Configuration,
        Warning,
        Error
    }

    public enum ProtectionCloud
    {
        Disabled,
        Enabled
    }

    public enum OnAccessScan
    {
        Disabled,
        Enabled
    }

    public enum EngineReloadHandling
    {
        Automatic,
        AcceptEngineReload
    }

    public enum ReloadEvent
    {
        ReleaseScannerForEngineReload,
        ReinitializeScannerWithEngine,
        SignalReloadDone
    }

    public enum ApcScanMode
    {
        ModeFull
    }

    public enum SavapiSignals
    {
        SavapiSignalStop
    }

    public enum ErrorCategory
    {
        Generic
    }

    public enum ErrorLevel
    {
        Error,
        Warning,
        Info
    }

    public enum ScanWarnings
    {
    }

    public enum ScanInfo
    {
    }

    public enum HeuristicDetectionLevels
    {
    }

    public enum ApcMode
    {
    }

    public enum DetectionCategory
    {
        AdvertisingSpy,
        ApplicationOfDubiousOrigin,
        BackdoorControlSoftware,
        Dialer,
        Game,
        HiddenExtension,
        JokeProgram,
        Compression,
        Phishing,
        SecurityViolation,
        Adwertisement,
        PotentialFraudulentSoftware,
        PotentialUnwantedApplication
    }

    public enum NotifyCategory
    {
        Repair,
        Office,
        OfficeMacro,
        AlertUrl,
        OfficeMacroAutostart
    }

    /// <summary>
    /// Engine modules: the engine's own files and the virus definition files.
    /// </summary>
    public enum EngineModuleType
    {
        Engine,
        Vdf
    }

    /// <summary>
    /// Continue lets the engine go on with the file; Success is the name JalleLix uses for it.
    /// </summary>
    public enum ApcScanResult
    {
        Continue = 0,
        Success = Continue
    }

    /// <summary>
    /// upload_started and download_completed are the names GUI.Win uses for DataUpload and ResultDownload.
    /// </summary>
    public enum ApcScanStage
    {
        Start,
        DataUpload,
        ResultDownload,
        upload_started = DataUpload,
        download_completed = ResultDownload
    }

    public enum OnAccessScanAction
    {
        Allow,
        Deny
    }

    public enum ScanStatus
    {
        Clean,
        Infected,
        Suspicious,
        PE_INFECTED
    }

    [Flags]
    public enum FileTypeFlags : uint
    {
        FILE_WRITE = 1
    }

    /// <summary>
    /// Instance options. The engine computes the first seven itself (read-only); the others hold what was set.
    /// </summary>
    public enum Options
    {
        SAVAPI_OPTION_SAVAPI,
        SAVAPI_OPTION_AVE_VERSION,
        SAVAPI_OPTION_VDF_VERSION,
        SAVAPI_OPTION_VDF_DATE,
        SAVAPI_OPTION_VDFSIGCOUNT,
        SAVAPI_OPTION_PID,
        SAVAPI_OPTION_MALWARE_NAMES_FILE,
        SAVAPI_OPTION_EXPIRE,
        SAVAPI_OPTION_SELECTABLE_DETECT,
        SAVAPI_OPTION_ARCHIVE_SCAN,
        SAVAPI_OPTION_ARCHIVE_MAX_SIZE,
        SAVAPI_OPTION_ARCHIVE_MAX_REC,
        SAVAPI_OPTION_ARCHIVE_MAX_RATIO,
        SAVAPI_OPTION_ARCHIVE_MAX_COUNT,
        SAVAPI_OPTION_REPORT_ENCRYPTED_MIME,
        SAVAPI_OPTION_MAILBOX_SCAN,
        SAVAPI_OPTION_HEUR_MACRO,
        SAVAPI_OPTION_HEUR_LEVEL,
        SAVAPI_OPTION_SCAN_TEMP,
        SAVAPI_OPTION_SCAN_TIMEOUT,
        SAVAPI_OPTION_SCAN_TIMEOUTS,
        SAVAPI_OPTION_REPAIR,
        SAVAPI_OPTION_SCAN_MODE,
        SAVAPI_OPTION_MIME_SCAN,
        SAVAPI_OPTION_PGP_SCAN,
        SAVAPI_OPTION_SCAN_PROGRESS,
        SAVAPI_OPTION_FPC,
        SAVAPI_OPTION_FPC_TIMEOUT,
        SAVAPI_OPTION_APC_CONNECTION_TIMEOUT,
        SAVAPI_OPTION_APC_SCAN_TIMEOUT,
        SAVAPI_OPTION_APC_FILE_EXTENSIONS_POLICY,
        SAVAPI_OPTION_APC_FILE_EXTENSIONS_DISABLED,
        SAVAPI_OPTION_APC_FILE_EXTENSIONS_CHECK_ONLY,
        SAVAPI_OPTION_APC_FILE_EXTENSIONS_FULL,
        SAVAPI_OPTION_APC_PE_MODE,
        SAVAPI_OPTION_APC_ELF_MODE,
        SAVAPI_OPTION_APC_MACH_O_MODE,
        SAVAPI_OPTION_APC_CHECK_RISK_RATING_LEVEL,
        SAVAPI_OPTION_APC_UPLOAD_RISK_RATING_LEVEL,
        SAVAPI_OPTION_APC_REPORT_SCAN_TTL,
        SAVAPI_OPTION_DETECT_ALLTYPES,
        SAVAPI_OPTION_DETECT_ADSPY,
        SAVAPI_OPTION_DETECT_APPL,
        SAVAPI_OPTION_DETECT_BDC,
        SAVAPI_OPTION_DETECT_DIAL,
        SAVAPI_OPTION_DETECT_GAME,
        SAVAPI_OPTION_DETECT_HIDDENEXT,
        SAVAPI_OPTION_DETECT_JOKE,
        SAVAPI_OPTION_DETECT_PCK,
        SAVAPI_OPTION_DETECT_PHISH,
        SAVAPI_OPTION_DETECT_SPR,
        SAVAPI_OPTION_DETECT_ADWARE,
        SAVAPI_OPTION_DETECT_PFS,
        SAVAPI_OPTION_DETECT_PUA,
        SAVAPI_OPTION_DESCR_ADSPY,
        SAVAPI_OPTION_DESCR_APPL,
        SAVAPI_OPTION_DESCR_BDC,
        SAVAPI_OPTION_DESCR_DIAL,
        SAVAPI_OPTION_DESCR_GAME,
        SAVAPI_OPTION_DESCR_HIDDENEXT,
        SAVAPI_OPTION_DESCR_JOKE,
        SAVAPI_OPTION_DESCR_PCK,
        SAVAPI_OPTION_DESCR_PHISH,
        SAVAPI_OPTION_DESCR_SPR,
        SAVAPI_OPTION_DESCR_ADWARE,
        SAVAPI_OPTION_DESCR_PFS,
        SAVAPI_OPTION_DESCR_PUA,
        SAVAPI_OPTION_NOTIFY_REPAIR,
        SAVAPI_OPTION_NOTIFY_OFFICE,
        SAVAPI_OPTION_NOTIFY_OFFICE_MACRO,
        SAVAPI_OPTION_NOTIFY_ALERTURL,
        SAVAPI_OPTION_NOTIFY_OFFICE_MACRO_AUTOSTART
    }

    public enum GlobalOptions
    {
        SAVAPI_OPTION_G_OA_EXTENSIONS_LIST,
        SAVAPI_OPTION_G_OA_EXCEPTED_FILES,
        SAVAPI_OPTION_G_OA_EXCEPTED_PROCESSES,
        SAVAPI_OPTION_G_OA_SCAN_AT_FILE_CHANGES,
        SAVAPI_OPTION_G_OA_SCAN_NETWORK_DRIVES,
        SAVAPI_OPTION_G_OA_CACHE_SCAN_NETWORK_DRIVES,
        SAVAPI_OPTION_G_OA_SCAN_TIMEOUT,
        SAVAPI_OPTION_G_FPC_BLACKOUT_TIMEOUT,
        SAVAPI_OPTION_G_FPC_BLACKOUT_RETRIES,
        SAVAPI_OPTION_G_OA_MALWARE_RESPONSE_TTL,
        SAVAPI_OPTION_G_PROXY
    }
}
