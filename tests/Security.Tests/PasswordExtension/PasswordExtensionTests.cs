using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using CyleRia.Api;
using Engine.Win.ipc.PwdExt;
using Engine.Win.ipc.SSApp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PasswordExtension;
using PasswordExtension.Native;
using PasswordExtension.Native.Messages;
using PasswordExtension.Win;
using PasswordExtension.Win.Ipc;
using PWM;
using Security.Tests.CyleRia;
using Security.Tests.EngineWin;
using Utilizr;
using Xunit;

namespace Security.Tests.PasswordExtension
{
    /// <summary>
    /// A browser's messages through the host as App joins it once its caller check has let the browser in (the message
    /// processor, the callbacks and a Port, over pipes within this process) to the vault service as the GUI starts it.
    /// </summary>
    public class PasswordExtensionTests
    {
        /// <summary>
        /// One browser is shared by every test, so the vault service, the pipes and the reader
        /// threads are set up once per process.
        /// </summary>
        private static readonly Lazy<Browser> _browser = new Lazy<Browser>(() => new Browser());

        private class Browser
        {
            private readonly Port _port;
            private readonly BlockingCollection<JObject> _replies = new BlockingCollection<JObject>();
            private readonly List<Exception> _fatalErrors = new List<Exception>();
            private int _tab;

            public Browser()
            {
                PwdExtService.Start();
                // Each anonymous pipe carries one direction. toHost carries browser to host and
                // fromHost carries host to browser; the host's Port takes the client ends and the
                // browser's Port takes the server ends.
                var toHost = new AnonymousPipeServerStream(PipeDirection.Out);
                var fromHost = new AnonymousPipeServerStream(PipeDirection.In);
                var hostPort = new Port(new AnonymousPipeClientStream(PipeDirection.In, toHost.ClientSafePipeHandle), new AnonymousPipeClientStream(PipeDirection.Out, fromHost.ClientSafePipeHandle));
                var processor = new WinMessageProcessor(msg => hostPort.Write(msg));
                // A fatal error is raised on the reader thread, where no assertion would fail the
                // test, so it is kept here and checked on each reply.
                processor.FatalError += (s, e) => _fatalErrors.Add(e.Exception);
                processor.Register(PwdExtServiceCallbacks.Instance);
                // Read blocks, so each side reads on a thread of its own.
                Loop(() => processor.ReadJson(hostPort.Read()));
                _port = new Port(fromHost, toHost);
                Loop(() => _replies.Add(JObject.Parse(_port.Read())));
            }

            /// <summary>
            /// The threads are background threads, so these endless loops do not keep the test
            /// process alive.
            /// </summary>
            private static void Loop(Action read) => new Thread(() => { while (true) read(); }) { IsBackground = true }.Start();

            /// <summary>
            /// Sends the request from a tab of its own and gives the first reply to that tab (or to replyTab), after
            /// setting aside what the host sent before.
            /// </summary>
            public JObject Ask(string msgType, object fields = null, int? replyTab = null)
            {
                // Replies left from earlier requests or sent unasked would otherwise be taken as
                // this request's reply.
                while (_replies.TryTake(out _)) { }
                var request = fields == null ? new JObject() : JObject.FromObject(fields);
                request["msgType"] = msgType;
                request["browser"] = BrowserIDs.Chrome;
                // A new tab per request lets the loop below tell this request's reply from any
                // other.
                request["tabId"] = ++_tab;
                _port.Write(request.ToString(Formatting.None));
                while (true)
                {
                    Assert.True(_replies.TryTake(out var reply, 30000), "no reply to " + msgType);
                    if ((int)reply["tabId"] != (replyTab ?? _tab))
                        continue;
                    // Errors are checked only once the matching reply is in, so everything the
                    // host did for this request is counted.
                    Assert.Empty(_fatalErrors);
                    // A reply sent to replyTab goes to every browser, so it carries BrowserIDs.All
                    // instead of Chrome.
                    Assert.Equal(replyTab == null ? BrowserIDs.Chrome : BrowserIDs.All, (string)reply["browser"]);
                    return reply;
                }
            }
        }

        /// <summary>
        /// The token and the open vault are in place before the first use creates the shared
        /// browser and starts the service.
        /// </summary>
        private static Browser SignedIn()
        {
            ApiCredentials.Instance.Token(StandIn.SignUp().Token.ToUnsecureString());
            PasswordVaultTests.Open();
            return _browser.Value;
        }

        [Fact]
        public void LockedVault_UnlocksWithTheRightMasterPassword_ThenACreatedEntryIsFoundAndItsPasswordComesBack()
        {
            var browser = SignedIn();
            PwdManager.Lock();

            // The lock state is broadcast to tab -1, not to the asking tab.
            var state = browser.Ask(MessageIDs.LockStateCheck, replyTab: -1);
            Assert.Equal(MessageIDs.LockStateCheck, (string)state["msgType"]);
            Assert.True((bool)state["vaultLocked"]);

            // A wrong password leaves the vault locked and echoes srcMsgType, so the browser can
            // repeat the request it was making.
            var unlock = browser.Ask(MessageIDs.UnlockAttempt, new { masterPwd = "wrong horse", srcMsgType = MessageIDs.CreateEntry });
            Assert.True((bool)unlock["vaultLocked"]);
            Assert.Equal(MessageIDs.CreateEntry, (string)unlock["srcMsgType"]);
            Assert.False((bool)browser.Ask(MessageIDs.UnlockAttempt, new { masterPwd = PasswordVaultTests.Master })["vaultLocked"]);

            // A fresh domain keeps entries left by other tests or earlier runs from matching.
            var domain = Guid.NewGuid().ToString("N") + ".localhost";
            // The message type is matched without regard to case; the reply carries the canonical
            // form.
            var created = browser.Ask(MessageIDs.CreateEntry.ToUpperInvariant(), new { domain, pwd = "s3cret", displayName = "Local", user = "ann" });
            Assert.Equal(MessageIDs.CreateEntry, (string)created["msgType"]);
            Assert.Equal("s3cret", (string)created["pwd"]);

            // User names match without regard to case.
            var has = browser.Ask(MessageIDs.HasEntry, new { domain, pwd = "s3cret", user = "ANN" });
            Assert.True((bool)has["hasEntry"]);
            Assert.False((bool)has["hasEntryWithDiffPwd"]);

            var match = (JObject)browser.Ask(MessageIDs.DomainList, new { domain = "www." + domain })["matches"].Single();
            Assert.Equal(("Local", "ann", domain), ((string)match["title"], (string)match["username"], (string)match["url"]));

            var password = browser.Ask(MessageIDs.Password, new { id = (string)match["id"] });
            Assert.Equal(("s3cret", "ann"), ((string)password["pwd"], (string)password["user"]));
        }

        [Fact]
        public void DiscoveredEntry_IsSavedThenUpdated_AndALockedVaultAsksForTheMasterPassword()
        {
            var browser = SignedIn();
            var domain = Guid.NewGuid().ToString("N") + ".localhost";
            Assert.True((bool)browser.Ask(MessageIDs.SaveDiscoveredEntry, new { domain, pwd = "first", user = "bob", displayName = "Bob" })["wasSuccessful"]);
            var id = PwdManager.SearchDomain(domain, true).Single().Id;

            // The same user with another password is not an entry, but it is reported with the ids
            // of the entries that differ.
            var has = browser.Ask(MessageIDs.HasEntry, new { domain, pwd = "second", user = "bob" });
            Assert.Equal((false, true), ((bool)has["hasEntry"], (bool)has["hasEntryWithDiffPwd"]));
            Assert.Equal(new[] { id }, has["pwdIds"].ToObject<string[]>());
            Assert.True((bool)browser.Ask(MessageIDs.UpdateDiscoveredEntry, new { pwd = "second", pwdIds = new[] { id } })["wasSuccessful"]);

            PwdManager.Lock();
            // While locked, a Password request is answered with a request for the master password,
            // naming Password as srcMsgType.
            Assert.Equal(MessageIDs.Password, (string)browser.Ask(MessageIDs.Password, new { id })["srcMsgType"]);
            // Unlocking with srcMsgType and pwdId answers the held request in the same reply.
            var unlocked = browser.Ask(MessageIDs.UnlockAttempt, new { masterPwd = PasswordVaultTests.Master, srcMsgType = MessageIDs.Password, pwdId = id });
            Assert.Equal((false, "second", "bob"), ((bool)unlocked["vaultLocked"], (string)unlocked["pwd"], (string)unlocked["user"]));
        }

        /// <summary>
        /// Here no ancestor of the test host is signed by an allowed publisher, so the host would exit at once.
        /// </summary>
        [Fact]
        public void CallerCheck_RefusesThisHost_AndAManifestWithAnOriginNotRecorded()
        {
            var manifests = new[] { SSAppService.ChromeManifest, SSAppService.FirefoxManifest, SSAppService.EdgeManifest };
            Assert.True(ManifestCheck.CheckNoExtraExtensions(manifests));
            Assert.False(new WinMessageProcessor(msg => { }).IsAuthenticatedCaller());

            var added = Path.Combine(TestEnvironment.NewFolder("manifest"), Path.GetFileName(SSAppService.ChromeManifest));
            var manifest = JObject.Parse(File.ReadAllText(SSAppService.ChromeManifest));
            ((JArray)manifest["allowed_origins"]).Add("chrome-extension://zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz/");
            File.WriteAllText(added, manifest.ToString());
            Assert.False(ManifestCheck.CheckNoExtraExtensions(added));
        }

        [Fact]
        public void SignedOut_TheHostIsToldToLogIn()
        {
            var browser = SignedIn();
            // Clearing the token signs out; failedMsgId names the refused request.
            ApiCredentials.Instance.EncryptedToken = null;

            var reply = browser.Ask(MessageIDs.DomainList, new { domain = "localhost" });
            Assert.Equal((MessageIDs.LoginNeeded, MessageIDs.DomainList), ((string)reply["msgType"], (string)reply["failedMsgId"]));
        }
    }
}
