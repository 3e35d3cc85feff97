using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Dalrotia.SavapiNET;
using EvdeVik;
using JalleLix;
using Security.Tests.CyleRia;
using Xunit;

namespace Security.Tests.JalleLix
{
    /// <summary>
    /// The engine host as the service sets it up: the engine stand-in from a copy of the SDK folder the build ships,
    /// the cloud stand-in, and %SystemDrive% (under which the quarantine lives) in a temporary folder.
    /// </summary>
    internal static class Av
    {
        public static readonly string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

        private static readonly Lazy<Antivirus> _antivirus = new Lazy<Antivirus>(() =>
        {
            Environment.SetEnvironmentVariable("SystemDrive", TestEnvironment.NewFolder("systemdrive"));
            var sdk = TestEnvironment.NewFolder("savapi");
            foreach (var name in new[] { "libsavapi.dll", "signatures.vdf" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "savapi", name), Path.Combine(sdk, name));
            Savapi.SavapiSdkBinPath = sdk;
            EvdeVikHelper.LookupUrl = StandIn.Url + "v1";
            return new Antivirus(1, new ApcHelperUserInfo { Version = "1.2.3" }, Path.Combine(sdk, "remediation.key"));
        });

        public static Antivirus Antivirus => _antivirus.Value;

        public static string Write(string folder, string name, string text)
        {
            var path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static void Within(int seconds, Action action)
        {
            Assert.True(Task.Run(action).Wait(seconds * 1000), "still running after " + seconds + " s");
        }

        /// <summary>
        /// A manager whose found items and last progress are recorded.
        /// </summary>
        public sealed class Scans
        {
            public readonly OnDemandScanManager Manager = new OnDemandScanManager(Antivirus, "1.2.3");
            public readonly ConcurrentQueue<OnDemandScanItemFoundArgs> Found = new ConcurrentQueue<OnDemandScanItemFoundArgs>();
            public OnDemandScanProgressEventArgs Last;
            public long FilesScanned;

            public Scans()
            {
                Manager.ScannerFoundItem += (s, e) => Found.Enqueue(e);
                Manager.ScannerProgress += (s, e) => { Last = e; FilesScanned = e.FilesScanned; };
            }
        }
    }
}
