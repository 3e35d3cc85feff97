using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Engine.Win.ipc;
using Engine.Win.ipc.UrlBlock;
using Localization;
using webshield.client;
using webshield.client.RestApi;
using Xunit;

namespace Security.Tests.EngineWin
{
    /// <summary>
    /// The URL-blocker service started as the service host starts it and called as the GUI calls it, over a real pipe;
    /// requests are handed to the filter's stand-in as its driver hands them.
    /// </summary>
    public class WebShieldTests
    {
        [Fact]
        public void ARequestToAListedDomain_ReachesTheClientAsBlocked_AndOneToAnAllowedDomainDoesNot()
        {
            var blocked = new List<UrlEventArgs>();
            var heard = new ManualResetEventSlim();
            UrlBlockerServiceCallbacks.Instance.UrlBlocked += (s, e) => { lock (blocked) blocked.Add(e); heard.Set(); };
            SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.StartServer(StringResources.Text148());
            try
            {
                IpcClients.EndInvoke(IpcClients.Invoke<IUrlBlockerService>(u =>
                {
                    Assert.Null(u.Wrapper().Enable());
                    u.Wrapper().WhitelistUrl("https://account-verify-login.test/");
                }));
                var pid = Process.GetCurrentProcess().Id;

                Assert.True(UrlFilter.OnRequest("www.account-verify-login.test", "127.0.0.1", 443, pid));
                Assert.False(UrlFilter.OnRequest("files.malware-downloads.test", "127.0.0.1", 80, pid));

                Assert.True(heard.Wait(10000));
                var e = Assert.Single(blocked);
                Assert.Equal("files.malware-downloads.test", e.Host);
                Assert.Equal("malware", e.Category);
                Assert.False(e.IsWarning);
                Assert.Equal(pid, e.ProcessId);
                // The saved block flags are applied as the filter is turned on: a crypto site is blocked, not warned of.
                Assert.False(UrlFilter.OnRequest("coin-miner-pool.test", "127.0.0.1", 443, pid));
            }
            finally { SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.StopServer(); }
        }
    }
}
