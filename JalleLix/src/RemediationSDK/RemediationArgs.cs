using System;
using Dalrotia.Managed.Remediation.Types;

namespace JalleLix.RemediationSDK
{
    /// <summary>
    /// A remediation request: an empty InfectedFilePath asks for the generic clean-up only.
    /// </summary>
    public class RemediationArgs
    {
        public string InfectedFilePath { get; set; }
        public string DetectionName { get; set; }
        public bool DeleteInfectedFile { get; set; }
        public bool QuarantineInfecetedFile { get; set; }
        public Version EngineVersion { get; set; }
        public Version VdfVersion { get; set; }
        public bool PerformSystemCleanup { get; set; }
        public bool TriggeredViaOnAccess { get; set; }
    }

    /// <summary>
    /// A file the remediation quarantined besides the detected one.
    /// </summary>
    public class RemediationQuarantinedArgs
    {
        public string FilePath { get; set; }
        public string ThreatName { get; set; }
    }

    public delegate void RemediationAppCenterTrackingDelegate(RemediationArgs args, RemediationResult result);

    public delegate void RemediationQuarantineNotificationDelegate(RemediationQuarantinedArgs args);
}
