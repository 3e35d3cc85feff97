// Stand-in for the vendor remediation SDK (Dalrotia.Managed.Remediation): it has no databases, and its licence check
// stays in force with no key to pass it, so every remediation is answered with a licence error.
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.Managed.Remediation.Callbacks;
using Dalrotia.Managed.Remediation.Types;
using Dalrotia.Managed.Sdk.Callbacks.Configuration;
using Dalrotia.Managed.Sdk.Callbacks.EventTracking;
using Dalrotia.Managed.Sdk.Callbacks.Logging;
using Dalrotia.Managed.Sdk.Callbacks.X64BitHandler;
using Dalrotia.Managed.Sdk.Types;
using Microsoft.Win32.SafeHandles;

namespace Dalrotia.Managed.Remediation
{
    public enum RemediationErrorCodes
    {
        Success,
        LicenseInvalid
    }

    public enum LicenseStatus
    {
        Valid,
        Invalid
    }

    public class MandatoryInitializeParameters
    {
        public string LicenseFilePath { get; set; }
    }

    public class OptionalInitializeParameters
    {
        public bool EnableEnhancedGenericRoutines { get; set; }
    }

    public class CallbacksInitializeParameters
    {
        public LogCallbacks logCallbacks;
        public EventTrackerCallbacks eventTrackerCallbacks;
        public ExclusionListCallbacks exclusionListCallbacks;
        public HostFileProtectionCallbacks hostFileProtectionCallbacks;
        public NonPersistentAccessControlListCallbacks nonPersistentAccessControlListCallbacks;
        public QuarantineCallbacks quarantineCallbacks;
        public X64BitHandlerCallbacks x64BitHandlerCallbacks;
    }

    public class Remediation : IDisposable
    {
        private readonly string _licenseFilePath;
        private readonly CallbacksInitializeParameters _callbacks;

        public Remediation(MandatoryInitializeParameters mandatory, OptionalInitializeParameters optional, CallbacksInitializeParameters callbacks)
        {
            _licenseFilePath = mandatory.LicenseFilePath;
            _callbacks = callbacks;
        }

        public Version GetRemediationVersion() => new Version(1, 0, 0, 0);

        public Version GetRdfVersion() => new Version(0, 0, 0, 0);

        /// <summary>
        /// No licence key ships and none is made, so the licence never checks out.
        /// </summary>
        public LicenseStatus GetLicenseStatus() => LicenseStatus.Invalid;

        public DateTime GetLicenseExpirationDate() => DateTime.MinValue;

        public IEnumerable<string> GetRemediableMalwareNames() => new string[0];

        public RemediationResult RemediateGeneric(GenericInformation info) => LicenseError();

        public RemediationResult RemediateMalware(MalwareInformation info) => LicenseError();

        private RemediationResult LicenseError()
        {
            var state = File.Exists(_licenseFilePath) ? "is not valid" : "is missing";
            _callbacks?.logCallbacks?.Log?.Invoke(LogSeverity.Error, "Remediation", "Licence", $"licence {_licenseFilePath} {state}: {RemediationErrorCodes.LicenseInvalid}");
            return new RemediationResult { Result = RemediationErrorCodes.LicenseInvalid };
        }

        public void Dispose()
        {
        }
    }
}

namespace Dalrotia.Managed.Remediation.Types
{
    public enum QuaType
    {
        File
    }

    public class RemediationResult
    {
        public RemediationErrorCodes Result { get; set; }
        public bool IsRebootNeeded { get; set; }
        public bool IsRescueMediumNeeded { get; set; }
        public bool WasInMalwareTable { get; set; }
        public bool ChangedConfiguration { get; set; }
    }

    public class GenericInformation
    {
        public string QuarantineGroupId { get; set; }
        public Version EngineVersion { get; set; }
        public Version VdfVersion { get; set; }
    }

    public class MalwareInformation
    {
        public string MalwareName { get; set; }
        public bool DeleteInfectedFile { get; set; }
        public SafeFileHandle InfectedFileHandle { get; set; }
        public bool QuarantineInfectedFileBeforeDeletion { get; set; }
        public Version EngineVersion { get; set; }
        public Version VdfVersion { get; set; }
        public bool PerformSystemCleanup { get; set; }
        public string QuarantineGroupId { get; set; }
    }
}

namespace Dalrotia.Managed.Remediation.Callbacks
{
    public class ExclusionListCallbacks
    {
        public Func<ExclusionListType, IEnumerable<string>> Get { get; set; }
        public Action<ExclusionListType, IEnumerable<string>> Set { get; set; }
    }

    public class HostFileProtectionCallbacks
    {
        public Func<HostFileProtectionState> Get { get; set; }
        public Action<HostFileProtectionState> Set { get; set; }
    }

    public class NonPersistentAccessControlListCallbacks
    {
        public Func<string, bool> AddRegistryValue { get; set; }
        public Func<string, bool> AddPath { get; set; }
        public Func<string, bool> AddRegistryKey { get; set; }
    }

    public class QuarantineCallbacks
    {
        public Func<string, string, string, QuaType, Version, Version, uint> copyToQuarantineUsingPath { get; set; }
        public Func<string, SafeFileHandle, string, QuaType, Version, Version, uint> copyToQuarantineUsingHandle { get; set; }
    }
}
