// Stand-in for the vendor remediation SDK's updater (Dalrotia.Managed.Update): there is no update server here, so a
// module is reported up to date.
using System;
using System.Collections.Generic;
using Dalrotia.Managed.Sdk.Callbacks.Logging;
using Dalrotia.Managed.Sdk.Types;
using Dalrotia.Managed.Update.Callbacks;

namespace Dalrotia.Managed.Update
{
    public enum UpdateErrorCodes
    {
        Success
    }

    public class MandatoryInitializeParameters
    {
        public string Server { get; set; }
        public string DownloadDirectory { get; set; }
        public string ExtractionDirectory { get; set; }
        public string DestinationDirectory { get; set; }
        public string SourceDirectory { get; set; }
    }

    public class OptionalInitializeParameters
    {
        public int ConnectTimeout { get; set; }
        public int DownloadTimeout { get; set; }
    }

    public class CallbacksInitializeParameters
    {
        public LogCallbacks LogCallbacks { get; set; }
        public UpdateCallbacks UpdateCallbacks { get; set; }
    }

    public class DecisionParamBase
    {
    }

    public class UpdateContext
    {
        public IEnumerable<DecisionParamBase> DecisionParams { get; set; }
    }

    public class Update : IDisposable
    {
        private readonly MandatoryInitializeParameters _mandatory;
        private readonly CallbacksInitializeParameters _callbacks;

        public Update(MandatoryInitializeParameters mandatory, OptionalInitializeParameters optional, CallbacksInitializeParameters callbacks)
        {
            _mandatory = mandatory;
            _callbacks = callbacks;
        }

        public UpdateErrorCodes UpdateModule(string productCode, string clientVersion, string platform, UpdateContext context, out bool updated)
        {
            updated = false;
            var log = _callbacks?.LogCallbacks;
            if (log?.ShouldMessageBeLogged?.Invoke(LogSeverity.Info, "Update", productCode) == true)
                log.Log?.Invoke(LogSeverity.Info, "Update", productCode, $"{platform} {clientVersion} is up to date ({_mandatory.Server} is not reachable from here)");
            return UpdateErrorCodes.Success;
        }

        public void Dispose()
        {
        }
    }
}

namespace Dalrotia.Managed.Update.Callbacks
{
    public enum UpdateControl
    {
        Continue
    }

    public class FileUpdateInformation
    {
    }

    public class UpdateCallbacks
    {
        public Action<string, string, string, string, string, string, List<FileUpdateInformation>, List<FileUpdateInformation>> FilesWhichWillBeUpdatedCallback { get; set; }
        public Func<string, string, string, string, string, string, string, List<FileUpdateInformation>, List<FileUpdateInformation>, string, string, string, string, UpdateControl> PreExchangeFilesCallback { get; set; }
    }
}
