using System;
using Dalrotia.SavapiNET;
using EvdeVik;
using JalleLix.RemediationSDK;
using Utilizr.Logging.Loggers;

namespace JalleLix
{
    /// <summary>
    /// The engine host the scanners use: starts the scan engine (with cloud checks) when a scanner is
    /// first asked for, holds the cloud second-opinion helper, the remediation SDK wrapper and the
    /// testers' and threat logs.
    /// </summary>
    public class Antivirus
    {
        private static readonly object ENGINE_LOCK = new object();
        private readonly uint _productId;
        private readonly RemediationHelper _remediation;

        public Antivirus(uint productId, ApcHelperUserInfo apcHelperUserInfo, string remediationKeyPath)
        {
            _productId = productId;
            ApcHelper = new EvdeVikHelper(apcHelperUserInfo);
            _remediation = new RemediationHelper(remediationKeyPath, null, null);
        }

        public Logger TestersLogger { get; } = new Logger("Testers");

        public Logger ThreatLogger { get; } = new Logger("Threats");

        public EvdeVikHelper ApcHelper { get; }

        /// <summary>
        /// Handles the engine's upload and result stages of a cloud check; the host sets it.
        /// </summary>
        public Action<ApcScanData> ApcAction { get; set; }

        /// <summary>
        /// Set while the account's plan limits cloud checks (no ApcMax): files are then looked up
        /// by hash only, never uploaded.
        /// </summary>
        public bool LimitedApcScans { get; set; }

        /// <summary>
        /// The engine is started here when it is not running, also after the last scanner stopped it, with its on-access
        /// part ready for realtime protection to start.
        /// </summary>
        public Scanner CreateScanner()
        {
            lock (ENGINE_LOCK)
            {
                if (!Savapi.IsInitialized)
                    Savapi.Initialize(_productId, ProtectionCloud.Enabled, OnAccessScan.Enabled);
                return Savapi.CreateScanner();
            }
        }

        public bool IsApcUploadAllowed(string filePath, string source)
        {
            TestersLogger.Info(source, $"upload of {filePath} allowed: {!LimitedApcScans}");
            return !LimitedApcScans;
        }

        public Version RemediationDefinitionsVersion
        {
            get
            {
                _remediation.Initialise();
                return _remediation.GetDatabaseVersion();
            }
        }

        public TAVRemediationResult StartGenericRemediation()
        {
            _remediation.Initialise();
            return _remediation.RunRemediation(new RemediationArgs());
        }
    }
}
