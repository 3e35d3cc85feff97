/*
 * Defines the status codes as one integer-backed enum, where values count up by one from Success =
 * 0, jump twice to fixed values, and three names share the value 0.
 */
namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Members without an initializer take the previous value plus one, so inserting or reordering
    /// a member before a fixed value shifts every later code; InvalidParameter is 1 and
    /// ApcUnknownCategory, counted down the list, is 100.
    /// </summary>
    public enum Status
    {
        Success = 0,
        InvalidParameter,
        AlreadyInitialized ,
        NotInitialized,
        BufferTooSmall,
        ConnectionModeNotSet,
        HostnameNotSet,
        NoMemory,
        VdfNotFound,
        VdfRead,
        VdfCrc,
        VdfVersion,
        WrongEngine,
        EngineNotFound,
        SelfchkPatched,
        SelfchkFileErr,
        SelfchkFileCrc,
        Keyfile,
        Internal,
        NotSupported,
        ResultFileNotFound,
        OptionNotSupported,
        HitMaxRec,
        HitMaxSize,
        HitMaxRatio,
        Encrypted,
        Unsupported,
        ProcError,
        Incomplete,
        Partial,
        HitMaxCount,
        Aborted,
        Timeout,
        FileOpen,
        FileRead,
        FileWrite,
        InvalidValue,
        ChdirFailed,
        NotAbsolutePath,
        DirNotExists,
        Matched,
        ConversionFailed,
        ConnectionFailed,
        ReceiveFailed,
        SendFailed,
        OptionValueInvalid,
        RepairFailed,
        FileCreate,
        FileDelete,
        FileClose,
        Unknown,
        PrefixSet,
        PrefixGet,
        InvalidQuery,
        KeyNoKeyfile,
        KeyAccessDenied,
        KeyInvalidHeader,
        KeyKeyfileVersion,
        KeyNoLicense,
        KeyFileInvalid,
        KeyRecordInvalid,
        KeyEvalVersion,
        KeyDemoVersion,
        KeyIllegalLicense,
        KeyExpired,
        KeyRead,
        LicenseRestriction,
        LoadingEngineModules,
        Busy,
        EncryptedMime,
        NonAddressable,
        MemoryLimit,
        ProcIncompleteBlockRead,
        ProcBadHeader,
        ProcInvalidCompressedData,
        ProcObsolete,
        ProcBadFormat,
        ProcHeaderCrc,
        ProcDataCrc,
        ProcFileCrc,
        ProcBadTable,
        ProcUnexpectedEof,
        ProcArchiveHandle,
        ProcNoFilesToExtract,
        ProcCallback,
        ProcTotalLoss,
        ApcError,
        ApcConnection,
        ApcNotSupported,
        ApcTimeout,
        ApcTemporarilyDisabled,
        ApcIncomplete,
        ApcNoLicense,
        ApcAuthentication,
        ApcAuthRetryLater,
        ApcRandomId,
        ApcNotInitialized,
        ApcAlreadyInitialized,
        ApcDisabled,
        ApcTimeoutRestriction,
        ApcUnknownCategory,
        /// <summary>
        /// Fixed at 1000, leaving a gap after 100; integers 101 through 999 have no name, so
        /// casting one of them gives a value that Enum.IsDefined rejects.
        /// </summary>
        UnsupportedCompression = 1000,
        /// <summary>
        /// Restarts the count at 2000, so OAInitialized is 2001 and OADrivers is 2009.
        /// </summary>
        OANotInitialized = 2000,
        OAInitialized,
        OANoInstancesCreated,
        OAInstancesCreated,
        OANoScanInProgress,
        OAScanInProgress,
        OANoLicense,
        OAError,
        OANoPrivileges,
        OADrivers,
        /// <summary>
        /// Other names of Success: ModuleGetter uses Ok, JalleLix uses SAVAPI_S_OK.
        /// </summary>
        Ok = Success,
        /// <summary>
        /// Since Success, Ok and SAVAPI_S_OK are all 0, comparisons treat them as equal, and
        /// ToString for 0 may return any one of the three names.
        /// </summary>
        SAVAPI_S_OK = Success
    };

}
