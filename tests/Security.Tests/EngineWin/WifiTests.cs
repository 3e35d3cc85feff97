using System;
using System.IO;
using System.Threading;
using Engine.Win.WIFIWatcher;
using Xunit;

namespace Security.Tests.EngineWin
{
    /// <summary>The wireless device is wlanapi's stand-in, whose connection is the file .wlan-connection under HOME.</summary>
    public class WifiTests
    {
        [Fact]
        public void AConnectionToAnUnsecuredNetwork_IsToldAsNotSecure()
        {
            var file = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".wlan-connection");
            // Start with no connection, so the write below is a new connection the watcher must
            // detect.
            File.Delete(file);
            bool? secure = null;
            var detected = new ManualResetEventSlim();
            using (var watcher = new WifiWatcher())
            {
                watcher.ConnectionDetected += (s, e) => { secure = e.SecureConnection; detected.Set(); };
                File.WriteAllText(file, "ssid=Airport Free WiFi\nsecured=no\n");
                // Wait while the watcher is still alive; its handler fires only until it is
                // disposed.
                Assert.True(detected.Wait(10000));
            }
            // A null here fails too, so the event must have come.
            Assert.False(secure);
        }
    }
}
