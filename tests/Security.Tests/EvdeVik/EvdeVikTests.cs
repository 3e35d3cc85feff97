using System;
using System.IO;
using System.Net;
using System.Threading;
using EvdeVik;
using Security.Servers;
using Security.Tests.CyleRia;
using Security.Tests.JalleLix;
using Utilizr;
using Utilizr.Crypto;
using Xunit;

namespace Security.Tests.EvdeVik
{
    /// <summary>
    /// The cloud second opinion as the on-demand scanner asks for it, against the stand-in hash lookup. Every file is
    /// new to the cloud and to the local cache unless a test tells the cloud of it.
    /// </summary>
    public class EvdeVikTests
    {
        private readonly HashLookup cloud = StandIn.Server.HashLookup;
        private readonly string files = TestEnvironment.NewFolder("evdevik");

        public EvdeVikTests()
        {
            // Point the lookups at the local server.
            EvdeVikHelper.LookupUrl = StandIn.Url + "v1";
            ApcUploader.DalrotiaApiKey = "test-key".ToSecureString();
            // No backoff, so lookups aren't held off. The backoff test sets its own window.
            cloud.Backoff = 0;
        }

        /// <summary>
        /// A fresh helper on each call, so a verdict reused later comes from the cache and not from
        /// one helper's state.
        /// </summary>
        private static EvdeVikHelper Helper() => new EvdeVikHelper(new ApcHelperUserInfo { Email = "user@example.com", Version = "1.2.3" });

        private string Write(string text = "", int padding = 1024)
        {
            var path = Path.Combine(files, Guid.NewGuid().ToString("N"));
            // The GUID makes each file's hash unique, so no test meets another's verdict. With the
            // defaults that is 36 + 1024 = 1060 bytes, over the 1 KiB floor for a lookup.
            File.WriteAllText(path, text + Guid.NewGuid() + new string(' ', padding));
            return path;
        }

        [Fact]
        public void KnownFiles_AreJudgedByTheCloud_AndAKnownBadOneFromTheCacheOnTheSecondCall()
        {
            var clean = Write();
            var bad = Write();
            // A null name tells the cloud the file is clean.
            cloud.Tell(Hash.SHA256(File.ReadAllBytes(clean)), null);
            cloud.Tell(Hash.SHA256(File.ReadAllBytes(bad)), "Trojan.Test");

            Assert.False(Helper().ScanFile(clean, false).MalwareFound);
            var first = Helper().ScanFile(bad, false);
            Assert.Equal((true, "Trojan.Test"), (first.MalwareFound, first.MalwareName));

            // Count the lookups so far; the cached verdict and the small file must add none.
            var requests = cloud.HashChecks;
            var second = Helper().ScanFile(bad, false);
            // The same expiry shows the second verdict is the cached entry and not a new lookup.
            Assert.Equal((true, "Trojan.Test", first.Expires), (second.MalwareFound, second.MalwareName, second.Expires));
            // A file under 1 KiB is not looked up at all.
            Assert.False(Helper().ScanFile(Write(Av.Eicar, 0), true).MalwareFound);
            Assert.Equal(requests, cloud.HashChecks);
        }

        [Fact]
        public void UnknownFile_WithUploadsAllowed_IsUploadedAndPolledUntilItsVerdict()
        {
            var result = Helper().ScanFile(Write(Av.Eicar), true);

            Assert.Equal((true, "Eicar-Test-Signature"), (result.MalwareFound, result.MalwareName));
        }

        [Fact]
        public void Upload_WithNoReply_FailsWithTheWebException()
        {
            // Nothing listens on port 1 of the loopback, so the connection itself fails.
            Assert.Throws<WebException>(() => ApcUploader.Upload(new byte[2048], Write(), "http://127.0.0.1:1/v1/upload"));
        }

        [Fact]
        public void Backoff_AskedByTheCloud_HoldsOffLookupsForItsWindow()
        {
            cloud.Backoff = 1;
            var helper = Helper();
            // This lookup's reply asks for a one-unit backoff.
            helper.ScanFile(Write(), false);

            var requests = cloud.HashChecks;
            // As the on-demand scanner does before each cloud check.
            if (!helper.ShouldBackoff)
                helper.ScanFile(Write(), false);
            Assert.Equal(requests, cloud.HashChecks);

            // The window must end by itself within 10 s.
            Assert.True(SpinWait.SpinUntil(() => !helper.ShouldBackoff, 10000));
        }
    }
}
