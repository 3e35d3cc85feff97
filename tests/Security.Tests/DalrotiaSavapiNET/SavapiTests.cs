using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.SavapiNET;
using Security.Tests.JalleLix;
using Xunit;

namespace Security.Tests.DalrotiaSavapiNET
{
    /// <summary>
    /// Each test runs the engine stand-in from a fresh copy of the SDK folder the build ships (bin/savapi).
    /// </summary>
    public class SavapiTests : IDisposable
    {
        private static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "savapi");
        private readonly string sdk = TestEnvironment.NewFolder("savapi");
        private readonly string files = TestEnvironment.NewFolder("scan");

        public SavapiTests()
        {
            foreach (var name in new[] { "libsavapi.dll", "signatures.vdf" })
                File.Copy(Path.Combine(Shipped, name), Path.Combine(sdk, name));
            Savapi.SavapiSdkBinPath = sdk;
        }

        public void Dispose()
        {
            if (Savapi.IsInitialized)
                Savapi.Uninitialize();
        }

        private string Write(string name, string text)
        {
            var path = Path.Combine(files, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Initialize_AndScannerTellsEicarFromCleanFile()
        {
            var logs = new ConcurrentQueue<string>();
            EventHandler<LoggerEventArgs> onLog = (s, e) => logs.Enqueue(e.LogMessage);
            Savapi.OnLoggerMessage += onLog;
            Savapi.Initialize(1);
            var reports = new List<FileStatusData>();
            using (var scanner = Savapi.CreateScanner())
            {
                scanner.OnReportFileStatus += (s, e) => reports.Add(e.FileStatusData);
                Assert.Equal(Status.SAVAPI_S_OK, scanner.ScanFile(Write("clean.txt", "nothing to see")));
                Assert.Equal(Status.SAVAPI_S_OK, scanner.ScanFile(Write("eicar.com", Av.Eicar)));
                scanner.Dispose(); // and once more by using
            }
            Savapi.OnLoggerMessage -= onLog;

            Assert.Equal(new[] { ScanStatus.Clean, ScanStatus.Infected }, reports.Select(r => r.ScanAnswer).ToArray());
            Assert.Equal(Path.Combine(files, "eicar.com"), reports[1].FileDetails.Name);
            Assert.Equal("Eicar-Test-Signature", reports[1].MalwareInfo.Name);
            Assert.Contains(logs, message => message.Contains("Eicar-Test-Signature"));
            Assert.False(Savapi.IsInitialized); // the last scanner stops the engine
        }

        [Fact]
        public void ScannerPool_ScansFolderOnce_AndAbortStopsTheRunningScan()
        {
            Savapi.Initialize(1);
            Write("a.txt", "a");
            Write("b.txt", "b");
            Write("eicar.com", Av.Eicar);
            var reports = new ConcurrentQueue<FileStatusData>();
            var aborting = 0;
            Task abort = null;
            using (var pool = new ScannerPool(2))
            {
                pool.OnReportFileStatus += (s, e) => reports.Enqueue(e.FileStatusData);
                // While aborting, every scan waits in PreScan until the abort has reached its scanner.
                pool.OnPreScan += (s, e) =>
                {
                    if (Volatile.Read(ref aborting) == 0)
                        return;
                    if (Interlocked.Exchange(ref aborting, 2) == 1)
                        abort = Task.Run(() => pool.AbortScan());
                    SpinWait.SpinUntil(() => ((Scanner)s).ScanAborted, 5000);
                    Thread.Sleep(100);
                };

                Av.Within(10, () => pool.ScanDirectory(files));
                Assert.Equal(3, reports.Select(r => r.FileDetails.Name).Distinct().Count());
                Assert.Equal(3, reports.Count);
                Assert.Single(reports, r => r.ScanAnswer == ScanStatus.Infected);

                while (reports.TryDequeue(out _)) { }
                aborting = 1;
                Av.Within(10, () => pool.ScanDirectory(files));
                Av.Within(10, () => abort.Wait());
                Assert.Empty(reports);
            }
        }

        [Fact]
        public void Update_InstallsNewSignatures_AndAScannerKeptOpenThroughTheReloadDetectsThem()
        {
            const string marker = "SECURITY-TEST-NEW-SIGNATURE";
            var file = Write("new.bin", marker);
            var signatures = File.ReadAllText(Path.Combine(sdk, "signatures.vdf")).Replace("version 1.0.0.1", "version 1.0.0.2")
                + "New-Test-Signature " + BitConverter.ToString(Encoding.ASCII.GetBytes(marker)).Replace("-", "") + "\n";
            var update = Path.Combine(TestEnvironment.NewFolder("update"), "signatures.vdf");
            File.WriteAllText(update, signatures);
            var results = new List<UpdateResult>();
            var reloaded = new ManualResetEventSlim();
            EventHandler<UpdateFinishedEventArgs> onFinished = (s, e) => results.Add(e.UpdateResult);
            EventHandler<EventArgs> onReloaded = (s, e) => reloaded.Set();
            Savapi.Updater.UpdateFinished += onFinished;
            Savapi.EngineReloaded += onReloaded;
            Savapi.Initialize(1, ProtectionCloud.Disabled, OnAccessScan.Disabled, EngineReloadHandling.AcceptEngineReload);
            var reports = new List<FileStatusData>();
            try
            {
                using (var scanner = Savapi.CreateScanner())
                {
                    scanner.OnReportFileStatus += (s, e) => reports.Add(e.FileStatusData);
                    scanner.Options.ArchiveMaxSize = 1024;
                    scanner.ScanFile(file);
                    Savapi.CreateScanner().Dispose(); // another scanner closes before the update

                    Savapi.Updater.UpdateEngine(Path.Combine(Shipped, "SavapiUpdate"), update);
                    Assert.True(reloaded.Wait(10000), "engine not reloaded");
                    scanner.ScanFile(file);

                    Assert.Equal(new Version(1, 0, 0, 2), scanner.Options.VdfVersion);
                    Assert.Equal(1024u, scanner.Options.ArchiveMaxSize); // replayed on the new instance
                }
            }
            finally
            {
                Savapi.Updater.UpdateFinished -= onFinished;
                Savapi.EngineReloaded -= onReloaded;
            }

            Assert.Equal(UpdateResult.UpdatedProductsSuccessfully, Assert.Single(results));
            Assert.Equal(new[] { ScanStatus.Clean, ScanStatus.Infected }, reports.Select(r => r.ScanAnswer).ToArray());
            Assert.Equal("New-Test-Signature", reports[1].MalwareInfo.Name);
        }

        [Fact]
        public void EngineModules_AreRegisteredOncePerStart_AndMovedOnByAReload()
        {
            Func<string[]> moduleFolders = () => Directory.GetDirectories(sdk, ModulesManager.Manager.DirTemplateName + "*");
            Savapi.Initialize(1, ProtectionCloud.Disabled, OnAccessScan.Disabled, EngineReloadHandling.AcceptEngineReload);
            var first = moduleFolders();
            Assert.Equal(2, first.Length);
            Assert.True(File.Exists(Path.Combine(ModulesManager.Manager.VdfDirectory, "signatures.vdf")));

            using (var scanner = Savapi.CreateScanner())
            {
                Savapi.ReloadEngine();
                var second = moduleFolders();
                Assert.Equal(2, second.Length);
                Assert.Empty(second.Intersect(first));
                Assert.Equal(Status.Ok, scanner.ScanFile(Write("eicar.com", Av.Eicar)));
            }
            Assert.Empty(moduleFolders());

            Savapi.Initialize(1);
            Assert.Equal(2, moduleFolders().Length);
        }
    }
}
