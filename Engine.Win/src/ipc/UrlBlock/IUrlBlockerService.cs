using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utilizr.IPC;
using webshield.client.RestApi;

namespace Engine.Win.ipc.UrlBlock
{
    /// <summary>
    /// The web shield. A call that changes a setting gives back its failure, or null when it was applied.
    /// </summary>
    public interface IUrlBlockerService : IDuplexService
    {
        Task<Exception> Enable();
        /// <summary>
        /// Unlike Enable, this returns no failure.
        /// </summary>
        Task Disable();
        Task<UrlBlockerState> GetState();
        /// <summary>
        /// Reads the account again after its plan changed.
        /// </summary>
        Task RefreshUserStatus();
        /// <summary>
        /// Sets the filter's logging from the settings.
        /// </summary>
        Task VerboseLogging();
        Task<Exception> UpdateBlockLowTrust(bool block);
        Task<Exception> UpdateBlockCrypto(bool block);
        Task<Exception> UpdateOfflineDefinitionFrequency(long frequency);
        Task<GetListResult> GetWhitelist();
        /// <summary>
        /// The domain is kept as its host name; ModifiedDomain gives that form.
        /// </summary>
        Task<UserDomainsModificationResult> WhitelistUrl(string url);
        Task<UserDomainsModificationResult> RemoveWhitelistUrl(string url);
    }

    public interface IUrlBlockerServiceCallbacks : ICallbackContext
    {
        Task OnEnabled();
        Task OnDisabled();
        Task OnUrlBlocked(UrlEventArgs e);
        Task OnUrlWarning(UrlEventArgs e);
    }

    public class UrlBlockerState
    {
        public Exception Error { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class GetListResult
    {
        public Exception Error { get; set; }
        /// <summary>
        /// Starts as an empty list, so it stays non-null unless a caller sets it to null.
        /// </summary>
        public List<string> Urls { get; set; } = new List<string>();
    }

    public class UserDomainsModificationResult
    {
        public bool ChangeApplied { get; set; }
        public bool AlreadyExists { get; set; }
        public string ModifiedDomain { get; set; }
    }

    /// <summary>
    /// Blocking form for synchronous callers. Failures the service returns come back as values, but
    /// a call that itself fails throws, with its exception wrapped in AggregateException by Result
    /// or Wait.
    /// </summary>
    public class IUrlBlockerServiceWrapper
    {
        private readonly IUrlBlockerService _svc;

        public IUrlBlockerServiceWrapper(IUrlBlockerService svc)
        {
            _svc = svc;
        }

        public Exception Enable() => _svc.Enable().Result;

        public void Disable() => _svc.Disable().Wait();

        public UrlBlockerState GetState() => _svc.GetState().Result;

        public void RefreshUserStatus() => _svc.RefreshUserStatus().Wait();

        public void VerboseLogging() => _svc.VerboseLogging().Wait();

        public Exception UpdateBlockLowTrust(bool block) => _svc.UpdateBlockLowTrust(block).Result;

        public Exception UpdateBlockCrypto(bool block) => _svc.UpdateBlockCrypto(block).Result;

        public Exception UpdateOfflineDefinitionFrequency(long frequency) => _svc.UpdateOfflineDefinitionFrequency(frequency).Result;

        public GetListResult GetWhitelist() => _svc.GetWhitelist().Result;

        public UserDomainsModificationResult WhitelistUrl(string url) => _svc.WhitelistUrl(url).Result;

        public UserDomainsModificationResult RemoveWhitelistUrl(string url) => _svc.RemoveWhitelistUrl(url).Result;
    }

    public static class UrlBlockerServiceExtensions
    {
        public static IUrlBlockerServiceWrapper Wrapper(this IUrlBlockerService service)
        {
            return new IUrlBlockerServiceWrapper(service);
        }
    }
}
