// Stand-in for the vendor remediation SDK's shared callback and configuration types (Dalrotia.Managed.Sdk.*).
using System;
using System.Collections.Generic;
using Dalrotia.Managed.Sdk.Types;

namespace Dalrotia.Managed.Sdk.Types
{
    public enum LogSeverity
    {
        Debug,
        Info,
        Warning,
        Error
    }
}

namespace Dalrotia.Managed.Sdk.Callbacks.Logging
{
    public class LogCallbacks
    {
        public Action<LogSeverity, string, string, string> Log { get; set; }
        public Func<LogSeverity, string, string, bool> ShouldMessageBeLogged { get; set; }
    }
}

namespace Dalrotia.Managed.Sdk.Callbacks.EventTracking
{
    public class EventTrackerCallbacks
    {
        public Action<string, IDictionary<string, string>> SendEvent { get; set; }
    }
}

namespace Dalrotia.Managed.Sdk.Callbacks.X64BitHandler
{
    public class X64BitHandlerCallbacks
    {
        public Func<string, bool> TakeOwnership { get; set; }
        public Func<List<uint>> GetProcessList { get; set; }
        public Func<uint, string> GetProcessCommandLine { get; set; }
    }
}

namespace Dalrotia.Managed.Sdk.Callbacks.Configuration
{
    public enum ExclusionListType
    {
        InstantScan,
        Paths
    }

    public enum HostFileProtectionState
    {
        Disable,
        Enable
    }
}
