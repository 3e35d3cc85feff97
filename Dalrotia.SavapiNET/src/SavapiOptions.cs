using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Utility class to provide easy access to options of a <see cref="Savapi"/> or <see cref="Scanner"/> instance.
    /// </summary>
    public class SavapiOptions
    {
        /// <summary>
        /// Null when built by the parameterless constructor; every get and set then dereferences
        /// it, so that instance only works where a subclass overrides the virtual native accessors.
        /// </summary>
        private Scanner scanner;
        /// <summary>
        /// Last value written through this wrapper for each option, keyed by option so a repeated
        /// set keeps only the newest value; Reload replays these.
        /// </summary>
        private readonly Dictionary<Options, string> modifiedOptions;

        internal SavapiOptions()
        {
            modifiedOptions =
                new Dictionary<Options, string>();
        }

        internal SavapiOptions(Scanner scanner)
        {
            this.scanner = scanner;
            modifiedOptions =
                new Dictionary<Options, string>();
        }

        /// <summary>
        /// Reset modified options to values set through their properties.
        /// </summary>
        public void Reload()
        {
            // Copied to a list first because SavapiSetStringNoLock writes back into
            // modifiedOptions, and changing a dictionary while enumerating it throws. No lock is
            // taken here, so the caller must already hold the scanner lock. A failing option
            // throws and stops the replay, leaving later options unapplied.
            modifiedOptions
                .ToList()
                .ForEach(pair => SavapiSetStringNoLock(pair.Key, pair.Value));
        }

        /// <summary>
        /// Toggle scanning archives.
        /// </summary>
        public bool ScanArchive
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_ARCHIVE_SCAN); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_ARCHIVE_SCAN, value); }
        }

        /// <summary>
        /// Toggle only scanning archives up to this size (in KB).
        /// </summary>
        public uint ArchiveMaxSize
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_SIZE); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_SIZE, value); }
        }

        /// <summary>
        /// Toggle recursively scanning archives within archives up to this level.
        /// </summary>
        public uint ArchiveMaxRecursion
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_REC); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_REC, value); }
        }

        /// <summary>
        /// Toggle ignore archives with a high compression ratio
        /// </summary>
        public uint ArchiveMaxRatio
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_RATIO); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_RATIO, value); }
        }

        /// <summary>
        /// Toggle scan only the first n files in archives.
        /// </summary>
        public uint ArchiveMaxCount
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_COUNT); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_COUNT, value); }
        }

        /// <summary>
        /// Toggle reporting encrypted files in archives.
        /// </summary>
        public bool ReportEncryptedMime
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_REPORT_ENCRYPTED_MIME); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_REPORT_ENCRYPTED_MIME, value); }
        }

        /// <summary>
        /// Toggle scanning mailboxes.
        /// </summary>
        public bool MailboxScan
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_MAILBOX_SCAN); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_MAILBOX_SCAN, value); }
        }

        /// <summary>
        /// Toggle heuristic macro detection.
        /// </summary>
        public bool HeuristicMacroDetection
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_HEUR_MACRO); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_HEUR_MACRO, value); }
        }

        /// <summary>
        /// Set the heuristic detection level.
        /// </summary>
        public HeuristicDetectionLevels HeuristicLevel
        {
            // The raw number is cast without a range check, so an engine value with no matching
            // HeuristicDetectionLevels member still comes back as an unnamed enum value.
            get { return (HeuristicDetectionLevels)SavapiGetInt(Options.SAVAPI_OPTION_HEUR_LEVEL); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_HEUR_LEVEL, (uint)value); }
        }

        /// <summary>
        /// Set a temporary directory if unpacking or decryption is needed.
        /// </summary>
        public string TempDirectory
        {
            get { return SavapiGetString(Options.SAVAPI_OPTION_SCAN_TEMP); }
            set { SavapiSetString(Options.SAVAPI_OPTION_SCAN_TEMP, value); }
        }

        /// <summary>
        /// Set a timeout in milliseconds for an archive scan, after this has expired SAVAPI will state a suspicious file.
        /// </summary>
        public uint ScanTimeout
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_SCAN_TIMEOUT); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_SCAN_TIMEOUT, value); }
        }

        /// <summary>
        /// Repair infected files (if the engine was started with scan and repair capabilities).
        /// </summary>
        public bool Repair
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_REPAIR); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_REPAIR, value); }
        }

        /// <summary>
        /// Enable scan mode performance if you want to use a higher number of child threads. Useful for server products
        /// </summary>
        public string ScanMode
        {
            get { return SavapiGetString(Options.SAVAPI_OPTION_SCAN_MODE); }
            set { SavapiSetString(Options.SAVAPI_OPTION_SCAN_MODE, value); }
        }

        /// <summary>
        /// Scans for MIME files.
        /// </summary>
        public bool MimeScan
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_MIME_SCAN); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_MIME_SCAN, value); }
        }

        /// <summary>
        /// Scans for PGP encrypted files.
        /// </summary>
        public bool PgpScan
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_PGP_SCAN); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_PGP_SCAN, value); }
        }

        /// <summary>
        /// Enables scan progression that can be read from the ScanStatus-Object.
        /// </summary>
        public bool ScanProgress
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_SCAN_PROGRESS); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_SCAN_PROGRESS, value); }
        }

        /// <summary>
        /// Timeout in seconds for process to process connection
        /// </summary>
        public uint ApcConnectionTimeout
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_APC_CONNECTION_TIMEOUT); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_APC_CONNECTION_TIMEOUT, value); }
        }

        /// <summary>
        /// Enable FPC (cloudscan)
        /// </summary>
        public bool Fpc
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_FPC); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_FPC, value); }
        }

        /// <summary>
        /// Timeout in seconds for FPC
        /// </summary>
        public uint FpcTimeout
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_FPC_TIMEOUT); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_FPC_TIMEOUT, value); }
        }

        /// <summary>
        /// File extensions, that may be queried against cloud
        /// </summary>
        public string ApcFileExtensionsPolicy
        {
            get { return SavapiGetString(Options.SAVAPI_OPTION_APC_FILE_EXTENSIONS_POLICY); }
            set { SavapiSetString(Options.SAVAPI_OPTION_APC_FILE_EXTENSIONS_POLICY, value); }
        }

        /// <summary>
        /// Scan behaviour on local scan failure for PE files.
        /// </summary>
        public ApcMode ApcPeMode
        {
            // The engine string must match an ApcMode member name exactly (case-sensitive); an
            // empty reply from a failed get makes Enum.Parse throw. The setter writes
            // value.ToString(), so a round trip through this wrapper always parses.
            get { return (ApcMode)Enum.Parse(typeof(ApcMode), SavapiGetString(Options.SAVAPI_OPTION_APC_PE_MODE)); }
            set { SavapiSetString(Options.SAVAPI_OPTION_APC_PE_MODE, value.ToString()); }
        }

        /// <summary>
        /// Scan behaviour on local scan failure for ELF files.
        /// </summary>
        public ApcMode ApcElfMode
        {
            get { return (ApcMode)Enum.Parse(typeof(ApcMode), SavapiGetString(Options.SAVAPI_OPTION_APC_ELF_MODE)); }
            set { SavapiSetString(Options.SAVAPI_OPTION_APC_ELF_MODE, value.ToString()); }
        }

        /// <summary>
        /// Scan behaviour on local scan failure for MachO files.
        /// </summary>
        public ApcMode ApcMachOMode
        {
            get { return (ApcMode)Enum.Parse(typeof(ApcMode), SavapiGetString(Options.SAVAPI_OPTION_APC_MACH_O_MODE)); }
            set { SavapiSetString(Options.SAVAPI_OPTION_APC_MACH_O_MODE, value.ToString()); }
        }

        /// <summary>
        /// APC timeout in milliseconds. It is used for application stop or APC is exited by Savapi
        /// </summary>
        public uint ApcScanTimeout
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_APC_SCAN_TIMEOUT); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_APC_SCAN_TIMEOUT, value); }
        }

        /// <summary>
        /// Only executables with a risk rating level of 0 (low) - 100 (high), as evaluated by APC, 
        /// will be considered for cloudscan. 
        /// Executables above the threshold will be allowed.
        /// </summary>
        public uint ApcCheckRiskRatingLevel
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_APC_CHECK_RISK_RATING_LEVEL); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_APC_CHECK_RISK_RATING_LEVEL, value); }
        }

        /// <summary>
        /// Upload Mode, 0:sample not uploaded, 1: ask allowed, 2: ask forbidden, 3: send samples, 4: send samples but don't ask
        /// try sample upload for scan evasion
        /// </summary>
        public uint ApcUploadRiskRatingLevel
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_APC_UPLOAD_RISK_RATING_LEVEL); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_APC_UPLOAD_RISK_RATING_LEVEL, value); }
        }

        /// <summary>
        /// If this option is set, APC returns TTL information for the APC entry
        /// </summary>
        public bool ApcReportScanTtl
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_APC_REPORT_SCAN_TTL); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_APC_REPORT_SCAN_TTL, value); }
        }

        /// <summary>
        /// File extensions, that are not to be queried against cloud
        /// </summary>
        public string ApcFileExtensionsDisabled
        {
            get { return SavapiGetString(Options.SAVAPI_OPTION_APC_FILE_EXTENSIONS_DISABLED); }
            set { SavapiSetString(Options.SAVAPI_OPTION_APC_FILE_EXTENSIONS_DISABLED, value); }
        }

        /// <summary>
        /// File extensions, that may be queried against cloud, if file is prefiltered as malicious
        /// </summary>
        public string ApcFileExtensionsCheckOnly
        {
            get { return SavapiGetString(Options.SAVAPI_OPTION_APC_FILE_EXTENSIONS_CHECK_ONLY); }
            set { SavapiSetString(Options.SAVAPI_OPTION_APC_FILE_EXTENSIONS_CHECK_ONLY, value); }
        }

        /// <summary>
        /// File extensions, that may be queried against cloud, for the purpose of a cloud assisted local scan
        /// </summary>
        public string ApcFileExtensionsFull
        {
            get { return SavapiGetString(Options.SAVAPI_OPTION_APC_FILE_EXTENSIONS_FULL); }
            set { SavapiSetString(Options.SAVAPI_OPTION_APC_FILE_EXTENSIONS_FULL, value); }
        }

        /// <summary>
        /// Gets or sets the scan timeouts.
        /// </summary>
        /// <value>
        /// The timeouts.
        /// </value>
        public ScanTimeouts AllScanTimeouts
        {
            // The engine returns all timeouts as one space-separated string, for example "10 20
            // 30" becomes three parts; ScanTimeouts.ToString must produce the same layout for the
            // setter to be read back.
            get { return new ScanTimeouts(SavapiGetString(Options.SAVAPI_OPTION_SCAN_TIMEOUTS).Split(' ')); }
            set { SavapiSetString(Options.SAVAPI_OPTION_SCAN_TIMEOUTS, value.ToString()); }
        }

        /// <summary>
        /// Get the Version of the savapi instance.
        /// </summary>
        public Version SavapiVersion
        {
            get
            {
                // A failed get gives an empty string, which is reported as version 0.0 instead of
                // throwing.
                string version = SavapiGetString(Options.SAVAPI_OPTION_SAVAPI);
                // new Version needs at least "major.minor"; a non-empty reply in another format
                // throws.
                return string.IsNullOrEmpty(version) ? new Version() : new Version(version);
            }
        }

        /// <summary>
        /// Get the Version of the engine used by the savapi instance.
        /// </summary>
        public Version SavapiEngineVersion => new Version(SavapiGetString(Options.SAVAPI_OPTION_AVE_VERSION));

        /// <summary>
        /// Get the Version of the VDF used by the savapi instance.
        /// </summary>
        public Version VdfVersion => new Version(SavapiGetString(Options.SAVAPI_OPTION_VDF_VERSION));

        /// <summary>
        /// Get the Process-ID of the instance of the savapi engine.
        /// </summary>
        public string SavapiProcessId => SavapiGetString(Options.SAVAPI_OPTION_PID);

        /// <summary>
        /// Get the expiration date of the savapi engine.
        /// </summary>
        public DateTime SavapiExpirationData
        {
            get
            {
                string date = SavapiGetString(Options.SAVAPI_OPTION_EXPIRE);

                // A missing or short reply (fewer than eight characters) means no expiry and maps
                // to DateTime.MaxValue. ParseExact requires exactly eight digits, so a longer
                // string still throws.
                return (date != null && date.Length >= 8)
                    ? DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture)
                    : DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Get the expiration date of the virus definition file (VDF) used by the savapi instance.
        /// </summary>
        public DateTime VdfExpirationData => DateTime.ParseExact(SavapiGetString(Options.SAVAPI_OPTION_VDF_DATE), "yyyyMMdd", CultureInfo.InvariantCulture);

        /// <summary>
        /// Get the number of signatures of the virus definition file (VDF) used by the savapi instance.
        /// </summary>
        public uint VdfNumberOfSignatures => SavapiGetInt(Options.SAVAPI_OPTION_VDFSIGCOUNT);

        /// <summary>
        /// Gets the selectable detect.
        /// </summary>
        /// <value>
        /// The selectable detect.
        /// </value>
        public string SelectableDetect => SavapiGetString(Options.SAVAPI_OPTION_SELECTABLE_DETECT);

        /// <summary>
        /// use to get the descriptions for detection categories.
        /// </summary>
        /// <param name="category"> the category detection type </param>
        /// <returns> the detection category</returns>
        public string GetDescription(DetectionCategory category)
        {
            // Unknown categories throw ArgumentException from the mapping before the engine is
            // asked.
            return SavapiGetString(CategoryToSavapiDescription(category));
        }

        /// <summary>
        /// use to enable any special detection scanning.
        /// </summary>
        /// <param name="category"> the category detection type </param>
        /// <param name="enable">if ture that category detection is enabled </param>
        public void EnableCategory(DetectionCategory category, bool enable)
        {
            SavapiSetBool(CategoryToSavapiDetectOption(category), enable);
        }

        /// <summary>
        /// use to enable all detection a special method is used and the enable flag for detection categories are ignored.
        /// </summary>
        public void EnableAllCategories()
        {
            // Only switches the all-types flag on; the per-category flags keep their values and
            // are not read back here.
            SavapiSetBool(Options.SAVAPI_OPTION_DETECT_ALLTYPES, true);
        }

        /// <summary>
        /// use to get the current enable state of a detection Category option.
        /// </summary>
        /// <param name="category"> the category detection type </param>
        /// <returns> category detection state </returns>
        public bool IsCategoryEnabled(DetectionCategory category)
        {
            return SavapiGetBool(CategoryToSavapiDetectOption(category));
        }

        /// <summary>
        /// use to enable the notify response for a notify category.
        /// </summary>
        /// <param name="category"> the notify category </param>
        /// <param name="enable">if true the notify for the category is enabled </param>
        public void EnableNotify(NotifyCategory category, bool enable)
        {
            SavapiSetBool(CategoryToSavapiNotifyCategory(category), enable);
        }

        /// <summary>
        /// use to get the enable state for notify.
        /// </summary>
        /// <param name="category"> the notify category </param>
        public bool IsNotifyEnabled(NotifyCategory category)
        {
            return SavapiGetBool(CategoryToSavapiNotifyCategory(category));
        }

        /// <summary>
        /// helper method to convert the Detection Category into the matching SAVAPI instance options for the description.
        /// </summary>
        /// <param name="category">Detection Category</param>
        /// <returns>SAVAPI instance options for the description</returns>
        private static Options CategoryToSavapiDescription(DetectionCategory category)
        {
            // Each DetectionCategory needs a case here and in CategoryToSavapiDetectOption; a
            // member added to the enum but not here falls to default and throws.
            switch (category)
            {
                case DetectionCategory.AdvertisingSpy:
                    return Options.SAVAPI_OPTION_DESCR_ADSPY;
                case DetectionCategory.ApplicationOfDubiousOrigin:
                    return Options.SAVAPI_OPTION_DESCR_APPL;
                case DetectionCategory.BackdoorControlSoftware:
                    return Options.SAVAPI_OPTION_DESCR_BDC;
                case DetectionCategory.Dialer:
                    return Options.SAVAPI_OPTION_DESCR_DIAL;
                case DetectionCategory.Game:
                    return Options.SAVAPI_OPTION_DESCR_GAME;
                case DetectionCategory.HiddenExtension:
                    return Options.SAVAPI_OPTION_DESCR_HIDDENEXT;
                case DetectionCategory.JokeProgram:
                    return Options.SAVAPI_OPTION_DESCR_JOKE;
                case DetectionCategory.Compression:
                    return Options.SAVAPI_OPTION_DESCR_PCK;
                case DetectionCategory.Phishing:
                    return Options.SAVAPI_OPTION_DESCR_PHISH;
                case DetectionCategory.SecurityViolation:
                    return Options.SAVAPI_OPTION_DESCR_SPR;
                case DetectionCategory.Adwertisement:
                    return Options.SAVAPI_OPTION_DESCR_ADWARE;
                case DetectionCategory.PotentialFraudulentSoftware:
                    return Options.SAVAPI_OPTION_DESCR_PFS;
                case DetectionCategory.PotentialUnwantedApplication:
                    return Options.SAVAPI_OPTION_DESCR_PUA;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// helper method to convert the Detection Category into the matching SAVAPI instance options for the detection.
        /// </summary>
        /// <param name="category">Detection Category</param>
        /// <returns>SAVAPI instance options for the detection</returns>
        private static Options CategoryToSavapiDetectOption(DetectionCategory category)
        {
            switch (category)
            {
                case DetectionCategory.AdvertisingSpy:
                    return Options.SAVAPI_OPTION_DETECT_ADSPY;
                case DetectionCategory.ApplicationOfDubiousOrigin:
                    return Options.SAVAPI_OPTION_DETECT_APPL;
                case DetectionCategory.BackdoorControlSoftware:
                    return Options.SAVAPI_OPTION_DETECT_BDC;
                case DetectionCategory.Dialer:
                    return Options.SAVAPI_OPTION_DETECT_DIAL;
                case DetectionCategory.Game:
                    return Options.SAVAPI_OPTION_DETECT_GAME;
                case DetectionCategory.HiddenExtension:
                    return Options.SAVAPI_OPTION_DETECT_HIDDENEXT;
                case DetectionCategory.JokeProgram:
                    return Options.SAVAPI_OPTION_DETECT_JOKE;
                case DetectionCategory.Compression:
                    return Options.SAVAPI_OPTION_DETECT_PCK;
                case DetectionCategory.Phishing:
                    return Options.SAVAPI_OPTION_DETECT_PHISH;
                case DetectionCategory.SecurityViolation:
                    return Options.SAVAPI_OPTION_DETECT_SPR;
                case DetectionCategory.Adwertisement:
                    return Options.SAVAPI_OPTION_DETECT_ADWARE;
                case DetectionCategory.PotentialFraudulentSoftware:
                    return Options.SAVAPI_OPTION_DETECT_PFS;
                case DetectionCategory.PotentialUnwantedApplication:
                    return Options.SAVAPI_OPTION_DETECT_PUA;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// helper method to convert the Notify Category into the matching SAVAPI instance options for the notify category.
        /// </summary>
        /// <param name="category">Notify Category</param>
        /// <returns>SAVAPI instance options for the notify category</returns>
        private static Options CategoryToSavapiNotifyCategory(NotifyCategory category)
        {
            switch (category)
            {
                case NotifyCategory.Repair:
                    return Options.SAVAPI_OPTION_NOTIFY_REPAIR;
                case NotifyCategory.Office:
                    return Options.SAVAPI_OPTION_NOTIFY_OFFICE;
                case NotifyCategory.OfficeMacro:
                    return Options.SAVAPI_OPTION_NOTIFY_OFFICE_MACRO;
                case NotifyCategory.AlertUrl:
                    return Options.SAVAPI_OPTION_NOTIFY_ALERTURL;
                case NotifyCategory.OfficeMacroAutostart:
                    return Options.SAVAPI_OPTION_NOTIFY_OFFICE_MACRO_AUTOSTART;
                default:
                    throw new ArgumentException();
            }
        }

        internal string SavapiGetString(Options option)
        {
            // Start with 32 chars; longer values are handled by the retry in the overload.
            return SavapiGetString(option, 32);
        }

        internal virtual string SavapiGetString(Options option, uint initialBufferSize)
        {
            // Passed by reference: on BufferTooSmall the engine writes the required size into it.
            uint size = initialBufferSize;
            StringBuilder buf = new StringBuilder((int)initialBufferSize);

            Status status;
            try
            {
                // Lock is inside try, so Release also runs if Lock itself throws; the scanner must
                // tolerate a Release without a matching Lock.
                scanner.Lock();
                status = NativeMethods.SAVAPI_get(scanner.GetSavapiInstance(), option, buf, ref size);
                if (status == Status.BufferTooSmall)
                {
                    // Grow to the size the engine reported and ask once more; a second
                    // BufferTooSmall is not retried and ends as an empty string.
                    buf.Capacity = (int)size;
                    status = NativeMethods.SAVAPI_get(scanner.GetSavapiInstance(), option, buf, ref size);
                }
            }
            finally
            {
                scanner.Release();
            }

            // Any failure status is turned into an empty string instead of an exception; callers
            // that need a value have to treat empty as an error.
            return status == Status.Success ? buf.ToString() : string.Empty;
        }

        private bool SavapiGetBool(Options option)
        {
            string value = SavapiGetString(option);

            // Empty means the get failed, so there is no value to parse.
            if (string.IsNullOrEmpty(value))
            {
                throw new Exception();
            }

            // Only the exact lowercase "y" counts as true; any other non-empty reply reads as
            // false.
            return value == "y";
        }

        private uint SavapiGetInt(Options option)
        {
            string value = SavapiGetString(option);

            if (string.IsNullOrEmpty(value))
            {
                throw new Exception();
            }

            // Throws FormatException or OverflowException if the engine reply is not a decimal
            // that fits in a uint.
            return Convert.ToUInt32(value);
        }

        internal virtual void SavapiSetString(Options option, string value)
        {
            Status status;
            try
            {
                scanner.Lock();
                status = NativeMethods.SAVAPI_set(scanner.GetSavapiInstance(), option, value);
            }
            finally
            {
                scanner.Release();
            }

            // Checked after the lock is released so the exception does not leave the scanner
            // locked; only values the engine accepted are recorded for Reload.
            Savapi.CheckResult(status);
            SaveAsModifiedOption(option, value);
        }
        
        /// <summary>
        /// For callers that already hold the scanner lock, such as Reload.
        /// </summary>
        internal virtual void SavapiSetStringNoLock(Options option, string value)
        {
            var status = NativeMethods.SAVAPI_set(scanner.GetSavapiInstance(), option, value);
            Savapi.CheckResult(status);
            SaveAsModifiedOption(option, value);
        }

        private void SaveAsModifiedOption(Options option, string value)
        {
            modifiedOptions[option] = value;
        }

        private void SavapiSetBool(Options option, bool value)
        {
            // Same "y"/"n" encoding that SavapiGetBool reads back.
            SavapiSetString(option, value ? "y" : "n");
        }

        private void SavapiSetInt(Options option, uint value)
        {
            SavapiSetString(option, value.ToString());
        }
    }
}
