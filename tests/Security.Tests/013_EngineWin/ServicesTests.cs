using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Branding.Desktop;
using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.Applications;
using Engine.Win.ipc.JunkShredder;
using Engine.Win.ipc.SSApp;
using Engine.Win.ipc.StartupPrograms;
using Engine.Win.ipc.UrlBlock;
using JalleLix;
using Localization;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Security.Tests.CyleRia;
using Security.Tests.JalleLix;
using Security.Tests.SystemToolsWindows;
using SystemToolsWindows.Applications;
using SystemToolsWindows.DiskCleaner;
using SystemToolsWindows.StartupItems;
using Utilizr;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.EngineWin
{
    /// <summary>
    /// Each service is started as the service host starts it and called as the GUI calls it, over a real pipe; both
    /// ends are in this process.
    /// </summary>
    public class ServicesTests
    {
        private static void Call<T>(Action<T> call) where T : class => IpcClients.EndInvoke(IpcClients.Invoke(call));

        private static ManualResetEventSlim Signal(Action<EventHandler> subscribe)
        {
            var signal = new ManualResetEventSlim();
            subscribe((s, e) => signal.Set());
            return signal;
        }

        [Fact]
        public void JunkScan_StreamsFoundItemsToTheClient_AndCleaningAChunkDeletesThem()
        {
            TestEnvironment.CleanSlate();
            var root = TestEnvironment.NewFolder("junk-ipc");
            var old = new[] { DiskCleanerTests.Put(root, "U/Temp/a.tmp", 100, 30), DiskCleanerTests.Put(root, "U/Temp/sub/b.log", 200, 30) };
            var fresh = DiskCleanerTests.Put(root, "U/Temp/new.tmp", 10, 1);
            var info = new DiskCleanerInfo("S-1-5-21-1300", Path.Combine(root, "Windows"), Path.Combine(root, "U", "Temp"), Path.Combine(root, "U", "Local"), Path.Combine(root, "U"), root, 2);
            var found = new List<DiskItem>();
            var deleted = new List<DiskItemDeletedEventArgs>();
            var callbacks = JunkShredderServiceCallbacks.Instance;
            callbacks.DiskItemFound += (s, e) => { lock (found) found.Add(e.Item); };
            callbacks.DiskItemDeleted += (s, e) => { lock (deleted) deleted.Add(e); };
            var scanned = Signal(h => callbacks.DiskScanComplete += h);
            var cleaned = Signal(h => callbacks.DiskCleanComplete += h);
            SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StartServer(StringResources.Text145());
            try
            {
                Call<IJunkShredderService>(j => j.Wrapper().StartScan(info, false));
                Assert.True(scanned.Wait(30000));
                string Norm(string p) => Path.GetFullPath(p.Replace('\\', '/'));
                var ours = found.Where(i => Norm(i.FilePath).StartsWith(root)).ToList();
                Assert.Equal(old.OrderBy(p => p), ours.Select(i => Norm(i.FilePath)).OrderBy(p => p));
                Assert.Equal(new long[] { 100, 200 }, ours.Select(i => i.Bytes).OrderBy(b => b));

                Call<IJunkShredderService>(j =>
                {
                    j.Wrapper().QueueCleanChunk(ours);
                    j.Wrapper().StartClean(info);
                });
                Assert.True(cleaned.Wait(30000));
                Assert.All(old, p => Assert.False(File.Exists(p)));
                Assert.True(File.Exists(fresh));
                Assert.Equal(2, deleted.Count(e => e.ItemDeleted));
            }
            finally { SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StopServer(); }
        }

        [Fact]
        public void StartupScan_ListsTheRunValue_AndDisablingItRemovesIt()
        {
            TestEnvironment.CleanSlate();
            const string sid = "S-1-5-21-1301", run = sid + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            var command = "\"" + StartupProgramsTests.Program(Path.Combine(TestEnvironment.NewFolder("startup-ipc"), "ipc.exe")) + "\" /min";
            using (var key = Registry.Users.CreateSubKey(run))
                key.SetValue("IpcApp", command);
            var found = new Dictionary<string, StartupProgramEventArgs>();
            StartupProgramsServiceCallbacks.Instance.StartupProgramsItemFound += (s, e) => found[e.Name] = e;
            var scanned = Signal(h => StartupProgramsServiceCallbacks.Instance.StartupProgramsScanComplete += h);
            SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StartServer(StringResources.Text146());
            try
            {
                Call<IStartupProgramService>(s => s.Wrapper().Scan(sid));
                Assert.True(scanned.Wait(30000));
                Assert.True(found["IpcApp"].IsEnabled);

                var disabled = false;
                Call<IStartupProgramService>(s => disabled = s.Wrapper().ApplyStateChange(found["IpcApp"], false, sid));
                Assert.True(disabled);
                Assert.Null(Registry.Users.OpenSubKey(run).GetValue("IpcApp"));
            }
            finally { SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StopServer(); }
        }

        [Fact]
        public void StartupScan_AskedTwiceAtOnce_StartsOnce_AndTheClientHearsOneStart()
        {
            const string sid = "S-1-5-21-1303";
            var started = 0;
            var second = new ManualResetEventSlim();
            System.Threading.Tasks.Task secondCall = null;
            var scanned = Signal(h => StartupProgramsServiceCallbacks.Instance.StartupProgramsScanComplete += h);
            EventHandler heard = (s, e) =>
            {
                if (Interlocked.Increment(ref started) > 1)
                {
                    second.Set();
                    return;
                }
                // The second request comes while the client hears of the first start; the first starts before it is answered.
                secondCall = System.Threading.Tasks.Task.Run(() => Call<IStartupProgramService>(p => p.Wrapper().Scan(sid)));
                second.Wait(3000);
            };
            StartupProgramsServiceCallbacks.Instance.StartupProgramsScanStarted += heard;
            SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StartServer(StringResources.Text146());
            try
            {
                Call<IStartupProgramService>(p => p.Wrapper().Scan(sid));
                Assert.True(scanned.Wait(30000));
                Assert.IsType<IPCException>(Assert.Throws<AggregateException>(() => secondCall.Wait(30000)).InnerException.InnerException);
                Assert.Equal(1, started);
            }
            finally
            {
                StartupProgramsServiceCallbacks.Instance.StartupProgramsScanStarted -= heard;
                SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StopServer();
            }
        }

        [Fact]
        public void ApplicationsScan_ListsTheProgram_RefusesASecondWhileItRuns_AndTheUninstallWorkersReportReachesTheClient()
        {
            TestEnvironment.CleanSlate();
            const string sid = "S-1-5-21-1302";
            using (var entry = Registry.Users.CreateSubKey(sid + @"\Software\Microsoft\Windows\CurrentVersion\Uninstall\Ipc App"))
            {
                entry.SetValue("DisplayName", "Ipc App");
                entry.SetValue("DisplayVersion", "4.0");
                entry.SetValue("UninstallString", "ipc-uninst.exe /S");
            }
            var found = new List<ApplicationsEventArgs>();
            var uninstalled = new List<ApplicationsEventArgs>();
            var callbacks = ApplicationsServiceCallbacks.Instance;
            var started = 0;
            var scanning = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            callbacks.ApplicationsScanStarted += (s, e) => Interlocked.Increment(ref started);
            // The first item holds the scan until the second has been refused.
            callbacks.ApplicationsItemFound += (s, e) => { found.Add(e); scanning.Set(); release.Wait(30000); };
            callbacks.ApplicationsItemUninstalled += (s, e) => uninstalled.Add(e);
            var scanned = Signal(h => callbacks.ApplicationsScanComplete += h);
            SingletonServiceHelper<ApplicationsService, IApplicationsService, IApplicationsServiceCallbacks>.StartServer(StringResources.Text144());
            try
            {
                Call<IApplicationsService>(a => a.Wrapper().StartScan(sid));
                Assert.True(scanning.Wait(30000));
                Assert.ThrowsAny<Exception>(() => Call<IApplicationsService>(a => a.Wrapper().StartScan(sid)));
                release.Set();
                Assert.True(scanned.Wait(30000));
                Assert.Equal(1, started);
                var app = found.Single(a => a.DisplayName == "Ipc App");
                Assert.Equal("ipc-uninst.exe /S", app.UninstallStringOptimal);

                List<ApplicationsEventArgs> chosen = null;
                Call<IApplicationsService>(a =>
                {
                    a.Wrapper().SetProgramsToUninstall(new List<ApplicationsEventArgs> { app });
                    chosen = a.Wrapper().GetProgramsToUninstall();
                    a.Wrapper().SendItemUninstalled(chosen[0]);
                });
                Assert.Equal(1, chosen.Single().OverallSteps);
                Assert.Equal("Ipc App", uninstalled.Single().DisplayName);
            }
            finally { SingletonServiceHelper<ApplicationsService, IApplicationsService, IApplicationsServiceCallbacks>.StopServer(); }
        }

        [Fact]
        public void Quarantine_TheItemsAScanFoundAreListed_OneRestoredOnceAndAnotherDeleted()
        {
            _ = Av.Antivirus;
            var folder = TestEnvironment.NewFolder("av-ipc");
            var restored = Av.Write(folder, "a/eicar.com", Av.Eicar);
            var deleted = Av.Write(folder, "b/eicar.com", Av.Eicar);
            var scans = new Av.Scans();
            var info = new OnDemandScanInfo { ScannerId = Guid.NewGuid(), ScanFolders = new List<string> { folder } };
            Av.Within(30, () => scans.Manager.EndCustomScan(scans.Manager.BeginCustomScan(info)));
            scans.Manager.ClearOnDemandItemsFound(info.ScannerId);
            foreach (var found in scans.Found)
                Quarantine.Instance.MoveFileToQuarantine(found.FilePath, found.MalwareName, found.MalwareType);
            var heard = new List<string>();
            var callbacks = AntivirusServiceCallbacks.Instance;
            callbacks.QuarantineRestoreProgress += (s, e) => heard.Add("restored " + e.Progress);
            callbacks.QuarantineDeleteProgress += (s, e) => heard.Add("deleted " + e.Progress);
            callbacks.QuarantineRestoreFailure += (s, e) => heard.Add("failed " + e.FailureCount);
            SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringResources.Text143());
            try
            {
                List<QuarantineItem> listed = null, after = null;
                Call<IAntivirusService>(av =>
                {
                    listed = av.Wrapper().GetQuarantineItems().Where(i => i.OriginalPath.StartsWith(folder)).OrderBy(i => i.OriginalPath).ToList();
                    var desktop = TestEnvironment.NewFolder("desktop");
                    av.Wrapper().RestoreQuarantineItems(listed.Take(1).ToList(), desktop);
                    // Restored already, so no longer in the quarantine: it fails.
                    av.Wrapper().RestoreQuarantineItems(listed.Take(1).ToList(), desktop);
                    av.Wrapper().DeleteQuarantineItems(listed.Skip(1).ToList());
                    after = av.Wrapper().GetQuarantineItems();
                });
                Assert.Equal(new[] { restored, deleted }, listed.Select(i => i.OriginalPath));
                Assert.All(listed, i => Assert.Equal("Eicar-Test-Signature", i.MalwareName));
                Assert.Equal(Av.Eicar, File.ReadAllText(restored));
                Assert.False(File.Exists(deleted));
                Assert.DoesNotContain(after, i => listed.Any(l => l.Id == i.Id));
                Assert.Equal(new[] { "restored 1", "restored 1", "failed 1", "deleted 1" }, heard);
            }
            finally { SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer(); }
        }

        [Fact]
        public void Realtime_NeedsTheDriver_IsOnWhenEnabledAndOffWhenPaused_AndAnOnAccessExclusionIsKept()
        {
            _ = Av.Antivirus;
            Loadable<DriverState>.Instance.OnAccessDriverInstalled = false;
            var broadcast = new List<bool>();
            AntivirusServiceCallbacks.Instance.BroadcastRealtimeState += (s, e) => broadcast.Add(e.IsRealtimeEnabled);
            var excluded = Path.Combine(TestEnvironment.NewFolder("av-exclusion"), "tool.exe");
            SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringResources.Text143());
            try
            {
                AvOperationResult withoutDriver = null, enabled = null;
                var states = new List<bool>();
                var added = false;
                List<string> files = null;
                Call<IAntivirusService>(av =>
                {
                    av.Wrapper().InitializeAntivirusSDK(new InitAvSdkInfo());
                    withoutDriver = av.Wrapper().EnableRealtimeScanner(silent: false, unpause: true);
                    av.Wrapper().ReloadAntivirusSDKWithDriverInstall();
                    enabled = av.Wrapper().EnableRealtimeScanner(silent: false, unpause: true);
                    states.Add(av.Wrapper().IsRealtimeEnabled());
                    av.Wrapper().PauseRealtimeScanner(false, false, false);
                    states.Add(av.Wrapper().IsRealtimeEnabled());
                    added = av.Wrapper().AddFilesOnAccessExclusions(excluded);
                    files = av.Wrapper().GetOnAccessExcludedFiles();
                });
                Assert.False(withoutDriver.Successful);
                Assert.Equal(AvOperationError.AV_REALTIME_ACTIVATION_FAIL_DRIVER_NOT_RUNNING, withoutDriver.ErrorFlags);
                Assert.True(enabled.Successful);
                Assert.Equal(new[] { true, false }, states);
                Assert.Equal(new[] { true, false }, broadcast);
                Assert.True(added);
                Assert.Contains(excluded, files);
            }
            finally { SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer(); }
        }

        /// <summary>
        /// The malware page's scan over IPC: the client hears the scan of its id only.
        /// </summary>
        private sealed class OnDemandScan
        {
            public readonly OnDemandScanInfo Info;
            public readonly ConcurrentQueue<OnDemandScanItemFoundArgs> Found = new ConcurrentQueue<OnDemandScanItemFoundArgs>();
            public readonly ManualResetEventSlim Ended = new ManualResetEventSlim();
            public OnDemandScanProgressEventArgs Last;
            public OnDemandScanCompleteEventArgs Complete;

            public OnDemandScan(string folder, EventHandler<OnDemandScanProgressEventArgs> progress = null)
            {
                _ = Av.Antivirus;
                Info = new OnDemandScanInfo { ScannerId = Guid.NewGuid(), ScanFolders = new List<string> { folder } };
                var callbacks = AntivirusServiceCallbacks.Instance;
                callbacks.ScannerFoundItem += (s, e) => { if (e.GUID == Info.ScannerId) Found.Enqueue(e); };
                callbacks.ScannerProgress += (s, e) => { if (e.GUID == Info.ScannerId) { Last = e; progress?.Invoke(s, e); } };
                callbacks.ScanComplete += (s, e) => { if (e.GUID == Info.ScannerId) { Complete = e; Ended.Set(); } };
                SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringResources.Text143());
                Call<IAntivirusService>(av =>
                {
                    av.Wrapper().InitializeAntivirusSDK(new InitAvSdkInfo());
                    av.Wrapper().StartCustomScan(Info);
                });
            }
        }

        [Fact]
        public void OnDemandScan_ACustomScanReportsTheEicarFileAndEnds_QuarantiningTheFindDealsWithIt_AndAPathItDidntFindFails()
        {
            var folder = TestEnvironment.NewFolder("av-scan-ipc");
            var eicar = Av.Write(folder, "eicar.com", Av.Eicar);
            var clean = Av.Write(folder, "sub/clean.txt", "nothing to see");
            try
            {
                var scan = new OnDemandScan(folder);
                Assert.True(scan.Ended.Wait(30000));
                Assert.Equal((false, null), (scan.Complete.Aborted, scan.Complete.Error));
                var find = Assert.Single(scan.Found);
                Assert.Equal((eicar, "Eicar-Test-Signature"), (find.FilePath, find.MalwareName));
                Assert.Equal(2L, scan.Last.FilesScanned);

                OnDemandItemsProcessedResult result = null;
                long before = 0, after = 0;
                List<QuarantineItem> quarantined = null;
                Call<IAntivirusService>(av =>
                {
                    before = av.Wrapper().OnDemandItemsFound();
                    result = av.Wrapper().ProcessOnDemandItemsFound(scan.Info.ScannerId, new Dictionary<string, JDIScanAction> { [find.FilePath] = JDIScanAction.Quarntine, [clean] = JDIScanAction.Quarntine });
                    after = av.Wrapper().OnDemandItemsFound();
                    quarantined = av.Wrapper().GetQuarantineItems();
                });
                Assert.Equal(new[] { clean }, result.FailedPaths);
                Assert.False(File.Exists(eicar));
                Assert.True(File.Exists(clean));
                Assert.Contains(quarantined, i => i.OriginalPath == eicar);
                Assert.Equal(1, before - after);
            }
            finally { SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer(); }
        }

        [Fact]
        public void OnDemandScan_AbortedWhileItRuns_EndsAndTellsTheClientSo()
        {
            var folder = TestEnvironment.NewFolder("av-abort-ipc");
            for (var i = 0; i < 20; i++)
                Av.Write(folder, i + ".txt", "file " + i);
            var held = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            try
            {
                // The first progress holds the scan until it has been aborted.
                var scan = new OnDemandScan(folder, (s, e) => { if (!held.IsSet) { held.Set(); release.Wait(30000); } });
                Assert.True(held.Wait(30000));
                Call<IAntivirusService>(av => av.Wrapper().AbortScan(scan.Info.ScannerId));
                release.Set();
                Assert.True(scan.Ended.Wait(30000));
                Assert.True(scan.Complete.Aborted);
                Assert.True(scan.Last.FilesScanned < 20);
            }
            finally { SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer(); }
        }

        [Fact]
        public void WebShield_EnablesAndKeepsItsWhitelist_ItsErrorsReachTheCaller_AndAStoppedServerFailsCleanly()
        {
            var connected = Signal(h => IpcClients.WebShieldConnected += h);
            var enabled = Signal(h => UrlBlockerServiceCallbacks.Instance.Enabled += h);
            var disconnected = Signal(h => IpcClients.WebShieldDisconnected += h);
            SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.StartServer(StringResources.Text148());
            try
            {
                Exception error = new Exception();
                UrlBlockerState state = null;
                UserDomainsModificationResult added = null, again = null;
                GetListResult list = null;
                Call<IUrlBlockerService>(u =>
                {
                    error = u.Wrapper().Enable();
                    state = u.Wrapper().GetState();
                    added = u.Wrapper().WhitelistUrl("https://Example.COM/page");
                    again = u.Wrapper().WhitelistUrl("example.com");
                    list = u.Wrapper().GetWhitelist();
                });
                Assert.Null(error);
                Assert.True(connected.IsSet && enabled.Wait(5000) && state.IsEnabled);
                Assert.True(added.ChangeApplied && again.AlreadyExists && !again.ChangeApplied);
                Assert.Equal("example.com", added.ModifiedDomain);
                Assert.Contains("example.com", list.Urls);

                var ex = Assert.Throws<AggregateException>(() => Call<IUrlBlockerService>(u => u.Wrapper().WhitelistUrl("http://")));
                Assert.IsType<IPCException>(ex.InnerException);
                Assert.Contains("URI", ex.InnerException.Message);
            }
            finally { SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.StopServer(); }

            Assert.True(disconnected.Wait(5000));
            var watch = Stopwatch.StartNew();
            var failure = Assert.Throws<AggregateException>(() => Call<IUrlBlockerService>(u => u.Wrapper().GetState()));
            Assert.IsType<IPCException>(failure.InnerException);
            Assert.True(watch.ElapsedMilliseconds < 10000);
        }

        [Fact]
        public void CheckForUpdates_AnswersFromTheUpdateServersVersions()
        {
            var config = Loadable<Config>.Instance;
            var apiUrl = config.ApiServiceUrl;
            config.ApiServiceUrl = StandIn.Url + "api/";
            var heard = new List<string>();
            SSAppServiceCallbacks.Instance.NoUpdateRequired += user => heard.Add("none " + user);
            SSAppServiceCallbacks.Instance.UpdateFound += user => heard.Add("found " + user);
            SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.StartServer(StringResources.Text142());
            try
            {
                Call<ISSAppService>(s => s.Wrapper().CheckForUpdates("test", true, false));
                StandIn.Server.UpdateApi.Versions = JObject.FromObject(new { versions = new[] { new { version = "99.0" } } });
                Call<ISSAppService>(s => s.Wrapper().CheckForUpdates("test", false, false));
                Assert.Equal(new[] { "none True", "found False" }, heard);
            }
            finally
            {
                config.ApiServiceUrl = apiUrl;
                SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.StopServer();
            }
        }
    }
}
