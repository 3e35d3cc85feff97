using System;
using System.Threading.Tasks;
using CyleRia.User;
using Utilizr;
using Utilizr.Logging;
using webshield.client;

namespace Engine.Win.ipc.UrlBlock
{
    /// <summary>
    /// Drives the URL filter for the clients and tells them when it is turned on or off, and of each request it blocked
    /// or warned of.
    /// </summary>
    public class UrlBlockerService : DuplexService<IUrlBlockerServiceCallbacks>, IUrlBlockerService
    {
        /// <summary>
        /// The handlers pass every block and warning from the filter on to all connected clients;
        /// they are added each time an instance is built.
        /// </summary>
        public UrlBlockerService()
        {
            UrlFilter.UrlBlocked += (s, e) => InvokeAll(c => c.OnUrlBlocked(e));
            UrlFilter.UrlWarning += (s, e) => InvokeAll(c => c.OnUrlWarning(e));
        }

        /// <summary>
        /// Turns the filter on with the saved block flags and definitions frequency.
        /// </summary>
        public async Task<Exception> Enable()
        {
            // Reloads first so the values applied are the ones saved most recently, not the ones
            // cached at the last load.
            Loadable<SharedDesktop.Settings>.ReloadInstance();
            var settings = Loadable<SharedDesktop.Settings>.Instance;
            // A throw stops the remaining steps: a failing assignment leaves the later settings
            // unset and Start is not called.
            var error = Apply(() =>
            {
                UrlFilter.BlockLowTrust = settings.WebshieldBlockLowTrust;
                UrlFilter.BlockCrypto = settings.WebshieldBlockCrypto;
                UrlFilter.DefinitionsUpdateFrequency = settings.WebshieldDefintionsUpdateFrequency;
                UrlFilter.Start();
            });
            // Clients hear of the change only when the filter started; on failure the caller gets
            // the exception instead.
            if (error == null)
                InvokeAll(c => c.OnEnabled());
            return error;
        }

        public async Task Disable()
        {
            // OnDisabled goes out to every client after Stop returns; if Stop throws, no client is
            // told.
            UrlFilter.Stop();
            InvokeAll(c => c.OnDisabled());
        }

        public async Task<UrlBlockerState> GetState() => new UrlBlockerState { IsEnabled = UrlFilter.IsEnabled };

        public async Task RefreshUserStatus()
        {
            // Reloaded so the plan logged is the one saved now, not the one cached at the last
            // load.
            Loadable<Account>.ReloadInstance();
            Log.Info(LogCat, $"Account plan: {Loadable<Account>.Instance.PlanCode}");
        }

        public async Task VerboseLogging()
        {
            Loadable<SharedDesktop.Settings>.ReloadInstance();
            UrlFilter.VerboseLogging = Loadable<SharedDesktop.Settings>.Instance.EnableVerboseLogging;
        }

        /// <summary>
        /// Each update returns null on success or the exception Apply caught, so a failed change
        /// reaches the client as a value.
        /// </summary>
        public async Task<Exception> UpdateBlockLowTrust(bool block) => Apply(() => UrlFilter.BlockLowTrust = block);

        public async Task<Exception> UpdateBlockCrypto(bool block) => Apply(() => UrlFilter.BlockCrypto = block);

        public async Task<Exception> UpdateOfflineDefinitionFrequency(long frequency) => Apply(() => UrlFilter.DefinitionsUpdateFrequency = frequency);

        public async Task<GetListResult> GetWhitelist() => new GetListResult { Urls = UrlFilter.Whitelist() };

        public async Task<UserDomainsModificationResult> WhitelistUrl(string url)
        {
            var domain = Domain(url);
            // A false from AllowDomain is reported as the domain being on the list already.
            var added = UrlFilter.AllowDomain(domain);
            return new UserDomainsModificationResult { ChangeApplied = added, AlreadyExists = !added, ModifiedDomain = domain };
        }

        public async Task<UserDomainsModificationResult> RemoveWhitelistUrl(string url)
        {
            var domain = Domain(url);
            // AlreadyExists is never set here, so it stays false whatever DisallowDomain returns.
            return new UserDomainsModificationResult { ChangeApplied = UrlFilter.DisallowDomain(domain), ModifiedDomain = domain };
        }

        /// <summary>
        /// The host name of a URL or domain, in lower case.
        /// </summary>
        private static string Domain(string url)
        {
            return new Uri(url.Contains("://") ? url : "http://" + url).Host;
        }

        /// <summary>
        /// Runs the change and logs any exception, then returns it rather than rethrowing; null
        /// means success.
        /// </summary>
        private Exception Apply(Action change)
        {
            try
            {
                change();
                return null;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                return ex;
            }
        }
    }
}
