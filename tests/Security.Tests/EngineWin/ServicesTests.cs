using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
        /// <summary>
        /// Blocks until the call returns. Errors thrown in the call surface as an
        /// AggregateException around an IPCException.
        /// </summary>
        private static void Call<T>(Action<T> call) where T : class => IpcClients.EndInvoke(IpcClients.Invoke(call));

        /// <summary>
        /// Set on the first raise, and it stays set until Reset.
        /// </summary>
        private static ManualResetEventSlim Signal(Action<EventHandler> subscribe)
        {
            var signal = new ManualResetEventSlim();
            subscribe((s, e) => signal.Set());
            return signal;
        }

        /// <summary>
        /// Lays out under root, the Windows folder and the user's downloads old junk of each cleaner (dumps and error
        /// reports at any age) for the user sid, and gives it; kept is what the cleaners leave.
        /// </summary>
        private static string[] Junk(string sid, string root, string windows, string local, string downloads, out string[] kept)
        {
            // Points the dumps of app.exe for this user into root/AppDumps, so a dump there counts
            // as junk.
            using (var dumps = Registry.Users.CreateSubKey(sid + @"\Software\Microsoft\Windows\Windows Error Reporting\LocalDumps\app.exe"))
                dumps.SetValue("DumpFolder", Path.Combine(root, "AppDumps"));
            string Put(string folder, string relative, int bytes, int daysOld) => DiskCleanerTests.Put(folder, relative, bytes, daysOld);
            // Fourteen items. The byte total checked later is read back from the files on disk,
            // not taken from the sizes listed here.
            var junk = new[]
            {
                Put(windows, "SoftwareDistribution/Download/kb1.cab", 100, 30), Put(windows, "Logs/CBS/CBS.log", 110, 30),
                Put(downloads, "setup.zip", 120, 30), Put(root, "U/Temp/a.tmp", 130, 30), Put(windows, "Temp/sub/b.tmp", 140, 30),
                Put(windows, "MEMORY.DMP", 150, 1), Put(windows, "minidump/mini.dmp", 160, 1), Put(local, "CrashDumps/app.dmp", 170, 1),
                Put(root, "AppDumps/app.exe.dmp", 175, 1), Put(local, "Microsoft/Windows/WER/ReportArchive/AppCrash_1/Report.wer", 180, 1),
                Put(root, "ProgramData/Microsoft/Windows/WER/ReportArchive/AppCrash_2/Report.wer", 185, 1),
                Put(local, "microsoft/windows/explorer/thumbcache_32.db", 190, 30), Put(windows, "Logs/setupact.log", 200, 30),
                Put(windows, "INF/dpinst.log", 210, 30),
            };
            // Each kept file sits beside junk of its kind but differs from it. It is too new, is
            // not a dump, is outside the cleaned folder, or is at the Windows root rather than
            // under Logs.
            kept = new[]
            {
                Put(windows, "SoftwareDistribution/Download/kb2.cab", 10, 1), Put(root, "U/Temp/new.tmp", 10, 1), Put(downloads, "new.zip", 10, 1),
                Put(local, "CrashDumps/readme.txt", 10, 30), Put(local, "Microsoft/Windows/Themes/wallpaper.jpg", 10, 30),
                Put(local, "microsoft/windows/explorer/thumbcache_96.db", 10, 1), Put(windows, "setupact.log", 10, 30),
            };
            // This is done after every file is put, since adding a file updates its folder's write
            // time. Folders under root and the Windows folder are then old too.
            foreach (var dir in new[] { root, windows }.SelectMany(d => Directory.GetDirectories(d, "*", SearchOption.AllDirectories)))
                Directory.SetLastWriteTimeUtc(dir, DateTime.UtcNow.AddDays(-30));
            return junk;
        }

        [Fact]
        public void JunkScan_StreamsEachCleanersOldJunkToTheClient_AndCleaningAChunkDeletesExactlyIt()
        {
            TestEnvironment.CleanSlate();
            // Each test uses its own sid, so registry keys laid out by one test don't show up in
            // another's scan.
            const string sid = "S-1-5-21-1300";
            var root = TestEnvironment.NewFolder("junk-ipc");
            var windows = Environment.GetEnvironmentVariable("WINDIR");
            var local = Path.Combine(root, "U", "Local");
            var downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            var junk = Junk(sid, root, windows, local, downloads, out var kept);
            var info = new DiskCleanerInfo(sid, windows, Path.Combine(root, "U", "Temp"), local, Path.Combine(root, "U"), root, 2);
            var found = new List<DiskItemFoundEventArgs>();
            var deleted = new List<DiskItemDeletedEventArgs>();
            var callbacks = JunkShredderServiceCallbacks.Instance;
            // Found items arrive on the IPC callback thread, so the lists are only touched under a
            // lock.
            callbacks.DiskItemFound += (s, e) => { lock (found) found.Add(e); };
            callbacks.DiskItemDeleted += (s, e) => { lock (deleted) deleted.Add(e); };
            var scanned = Signal(h => callbacks.DiskScanComplete += h);
            var cleaned = Signal(h => callbacks.DiskCleanComplete += h);
            SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StartServer(StringResources.Text145());
            try
            {
                Call<IJunkShredderService>(j => j.Wrapper().StartScan(info, true));
                Assert.True(scanned.Wait(30000));
                // Paths come back with backslashes. They are turned to forward slashes and made
                // full so they compare with the paths laid out.
                string Norm(string p) => Path.GetFullPath(p.Replace('\\', '/'));
                Assert.Equal(junk.OrderBy(p => p), found.Select(e => Norm(e.Item.FilePath)).OrderBy(p => p));
                // The last found event carries the running totals over all cleaners.
                Assert.Equal((junk.Length, junk.Sum(p => new FileInfo(p).Length)), (found.Last().ItemCountTotalAllCleaners, found.Last().ItemByteCountTotalAllCleaners));

                // The first item found is left out of the chunk and must still be on disk
                // afterwards.
                var queued = found.Select(e => e.Item).Skip(1).ToList();
                Call<IJunkShredderService>(j =>
                {
                    j.Wrapper().QueueCleanChunk(queued);
                    j.Wrapper().StartClean(info);
                });
                Assert.True(cleaned.Wait(30000));
                Assert.All(queued, i => Assert.False(File.Exists(Norm(i.FilePath))));
                Assert.All(kept.Append(Norm(found[0].Item.FilePath)), p => Assert.True(File.Exists(p)));
                // The deleted totals cover only the queued chunk, with no failures.
                Assert.Equal((queued.Count, 0), (deleted.Last().ItemCountTotalAllCleaners, deleted.Last().ItemCountFailedTotalAllCleanerTypes));
            }
            finally
            {
                SingletonServiceHelper<JunkShredderService, IJunkShredderService, IJunkShredderServiceCallbacks>.StopServer();
                Directory.Delete(downloads, true);
            }
        }

        [Fact]
        public void StartupScan_ListsRunValuesAndStartupFiles_DisablingRemovesThem_AndEnablingPutsThemBack()
        {
            TestEnvironment.CleanSlate();
            const string sid = "S-1-5-21-1301", run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            var root = TestEnvironment.NewFolder("startup-ipc");
            var startup = Path.Combine(root, "Startup");
            // The user's Startup and the common Startup are both moved under root. The common one
            // is left empty.
            using (var key = Registry.Users.CreateSubKey(sid + @"\" + StartupProgramsTests.ShellFolders))
                key.SetValue("Startup", startup);
            using (var key = Registry.LocalMachine.CreateSubKey(StartupProgramsTests.ShellFolders))
                key.SetValue("Common Startup", Directory.CreateDirectory(Path.Combine(root, "Common")).FullName);
            // The quoted path and its argument must come back exactly as written once the entry is
            // enabled again.
            var command = "\"" + StartupProgramsTests.Program(Path.Combine(root, "app.exe")) + "\" /min";
            using (var key = Registry.Users.CreateSubKey(sid + @"\" + run))
                key.SetValue("App", command);
            using (var key = Registry.LocalMachine.CreateSubKey(run))
                key.SetValue("Tool", StartupProgramsTests.Program(Path.Combine(root, "TOOL.EXE")));
            StartupProgramsTests.Program(Path.Combine(startup, "helper.exe"));
            var link = Path.Combine(startup, "Link.lnk");
            StartupProgramsTests.Shortcut(link, StartupProgramsTests.Program(Path.Combine(root, "linked.exe")));
            // Not a program, so it is not listed.
            File.WriteAllText(Path.Combine(startup, "notes.txt"), "");
            var found = new Dictionary<string, StartupProgramEventArgs>();
            // Keyed by name, so the rescan after disabling replaces each entry. Enabling is then
            // given the disabled items.
            StartupProgramsServiceCallbacks.Instance.StartupProgramsItemFound += (s, e) => found[e.Name] = e;
            var scanned = Signal(h => StartupProgramsServiceCallbacks.Instance.StartupProgramsScanComplete += h);
            object App() => Registry.Users.OpenSubKey(sid + @"\" + run).GetValue("App");
            SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StartServer(StringResources.Text146());
            try
            {
                Call<IStartupProgramService>(s => s.Wrapper().Scan(sid));
                Assert.True(scanned.Wait(30000));
                // OrderBy uses the culture-aware comparer, so helper.exe sorts between App and
                // Link.lnk.
                Assert.Equal(new[] { "App", "helper.exe", "Link.lnk", "Tool" }, found.Keys.OrderBy(n => n));
                Assert.All(found.Values, e => Assert.True(e.IsEnabled));

                var changed = new List<bool>();
                Call<IStartupProgramService>(s =>
                {
                    changed.Add(s.Wrapper().ApplyStateChange(found["App"], false, sid));
                    changed.Add(s.Wrapper().ApplyStateChange(found["Link.lnk"], false, sid));
                });
                // Disabling removes the Run value and deletes the shortcut.
                Assert.Equal((null, false), (App(), File.Exists(link)));
                // Cleared so that the wait below is for the rescan, not the first scan.
                scanned.Reset();
                Call<IStartupProgramService>(s => s.Wrapper().Scan(sid));
                Assert.True(scanned.Wait(30000));
                Call<IStartupProgramService>(s =>
                {
                    changed.Add(s.Wrapper().ApplyStateChange(found["App"], true, sid));
                    changed.Add(s.Wrapper().ApplyStateChange(found["Link.lnk"], true, sid));
                });
                Assert.Equal(new[] { true, true, true, true }, changed);
                Assert.Equal((command, true), (App(), File.Exists(link)));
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
                // Three seconds are given for a second start, which is expected never to come.
                second.Wait(3000);
            };
            StartupProgramsServiceCallbacks.Instance.StartupProgramsScanStarted += heard;
            SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StartServer(StringResources.Text146());
            try
            {
                Call<IStartupProgramService>(p => p.Wrapper().Scan(sid));
                Assert.True(scanned.Wait(30000));
                // The task's AggregateException wraps the one Call throws, which in turn wraps the
                // IPCException. That is why the inner exception is taken twice.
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
        public void ApplicationsScan_ListsTheProgram_RefusesASecondWhileItRuns_AndTheUninstallWorkerRunsItsQuotedCommand()
        {
            TestEnvironment.CleanSlate();
            const string sid = "S-1-5-21-1302";
            // The path holds a space, so the uninstall command only works if the quotes are kept
            // together.
            var uninstaller = Path.Combine(TestEnvironment.NewFolder("apps"), "Program Files", "unins000.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(uninstaller));
            using (var entry = Registry.Users.CreateSubKey(sid + @"\Software\Microsoft\Windows\CurrentVersion\Uninstall\Ipc App"))
            {
                entry.SetValue("DisplayName", "Ipc App");
                entry.SetValue("DisplayVersion", "4.0");
                entry.SetValue("UninstallString", $"\"{uninstaller}\" /S");
            }
            // The uninstaller removes the program's entry when it is given its argument, as a real one does.
            var entryFolder = Directory.GetDirectories(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "ipc app", SearchOption.AllDirectories).Single();
            // The script removes the registry entry only when its first argument is exactly /S.
            // Success therefore also shows the argument was split off the quoted path.
            File.WriteAllText(uninstaller, "#!/bin/sh\n[ \"$1\" = /S ] && rm -r '" + entryFolder + "'\n");
            // Made executable so that it can be started as the uninstall command.
            System.Diagnostics.Process.Start("chmod", $"+x \"{uninstaller}\"").WaitForExit();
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
                // The first scan is still held inside its found callback here, so this second
                // request must be refused.
                Assert.ThrowsAny<Exception>(() => Call<IApplicationsService>(a => a.Wrapper().StartScan(sid)));
                release.Set();
                Assert.True(scanned.Wait(30000));
                // The refused request never started a scan.
                Assert.Equal(1, started);
                var app = found.Single(a => a.DisplayName == "Ipc App");

                Call<IApplicationsService>(a =>
                {
                    a.Wrapper().SetProgramsToUninstall(new List<ApplicationsEventArgs> { app });
                    // As the uninstall worker (Switches) runs the chosen programs.
                    new UninstallHelper(a.Wrapper().GetProgramsToUninstall()).StartUninstalling(null, item => a.Wrapper().SendItemUninstalled(item), false, sid, 30000);
                });
                var reported = uninstalled.Single();
                Assert.True(reported.DisplayName == "Ipc App" && reported.HasUninstalledSuccessfully);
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
            // No stored quarantine file may contain the EICAR text as written.
            Assert.DoesNotContain(Directory.GetFiles(Quarantine.QuarantineDir), f => File.ReadAllText(f).Contains("EICAR"));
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
                    // The quarantine is shared with other tests, so only this folder's items are
                    // taken. Ordering by path puts a/ before b/, so the first one is restored.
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
                // Allowed on access until it changes.
                Assert.True(OnAccessCache.IsWhitelisted(restored));
                File.WriteAllText(restored, "changed " + Av.Eicar);
                Assert.False(OnAccessCache.IsWhitelisted(restored));
                Assert.False(File.Exists(deleted));
                Assert.DoesNotContain(after, i => listed.Any(l => l.Id == i.Id));
                // Each restore raises progress 1, and only the second also raises a failure. The
                // delete raises its own progress.
                Assert.Equal(new[] { "restored 1", "restored 1", "failed 1", "deleted 1" }, heard);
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

            /// <summary>
            /// The constructor starts the service server. Each caller stops it in a finally.
            /// </summary>
            public OnDemandScan(string folder, EventHandler<OnDemandScanProgressEventArgs> progress = null, List<string> excludedFiles = null)
            {
                _ = Av.Antivirus;
                Info = new OnDemandScanInfo { ScannerId = Guid.NewGuid(), ScanFolders = new List<string> { folder }, ExcludedFiles = excludedFiles };
                var callbacks = AntivirusServiceCallbacks.Instance;
                // Handlers added here are never removed, and earlier tests' scans keep theirs, so
                // every handler filters on this scan's id.
                callbacks.ScannerFoundItem += (s, e) => { if (e.GUID == Info.ScannerId) Found.Enqueue(e); };
                callbacks.ScannerProgress += (s, e) => { if (e.GUID == Info.ScannerId) { Last = e; progress?.Invoke(s, e); } };
                callbacks.ScanComplete += (s, e) => { if (e.GUID == Info.ScannerId) { Complete = e; Ended.Set(); } };
                SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringResources.Text143());
                Call<IAntivirusService>(av =>
                {
                    // The SDK is initialised before the scan is started.
                    av.Wrapper().InitializeAntivirusSDK(new InitAvSdkInfo());
                    av.Wrapper().StartCustomScan(Info);
                });
            }
        }

        [Fact]
        public void OnDemandScan_ACustomScanReportsEachEicarFileOnceAndEnds_LeavingOutTheExcludedOne_QuarantiningOrAllowingAFindDealsWithIt_AndAPathItDidntFindFails()
        {
            var folder = TestEnvironment.NewFolder("av-scan-ipc");
            var eicar = Av.Write(folder, "eicar.com", Av.Eicar);
            var allowed = Av.Write(folder, "allowed/eicar.com", Av.Eicar);
            var clean = Av.Write(folder, "sub/clean.txt", "nothing to see");
            var excluded = Av.Write(folder, "excluded.com", Av.Eicar);
            try
            {
                var scan = new OnDemandScan(folder, excludedFiles: new List<string> { excluded });
                Assert.True(scan.Ended.Wait(30000));
                Assert.Equal((false, null), (scan.Complete.Aborted, scan.Complete.Error));
                // Ordered, allowed/eicar.com comes before eicar.com. Neither the clean file nor
                // the excluded one is among the finds.
                Assert.Equal(new[] { allowed, eicar }, scan.Found.Select(f => f.FilePath).OrderBy(p => p));
                var find = scan.Found.Single(f => f.FilePath == eicar);
                Assert.Equal(("Eicar-Test-Signature", ScanItemCategory.MALWARE), (find.MalwareName, find.Category));
                // Every file scanned is counted, the excluded one not.
                Assert.Equal((3L, 2, 2), (scan.Last.FilesScanned, scan.Last.InfectedCount, scan.Last.TotalThreatCount));

                OnDemandItemsProcessedResult result = null;
                long before = 0, after = 0;
                List<QuarantineItem> quarantined = null;
                Call<IAntivirusService>(av =>
                {
                    before = av.Wrapper().OnDemandItemsFound();
                    // The clean file was never found, so asking to quarantine it fails and it
                    // comes back as a failed path. None on the allowed file adds it to the
                    // on-demand exclusions.
                    result = av.Wrapper().ProcessOnDemandItemsFound(scan.Info.ScannerId, new Dictionary<string, JDIScanAction> { [eicar] = JDIScanAction.Quarntine, [allowed] = JDIScanAction.None, [clean] = JDIScanAction.Quarntine });
                    after = av.Wrapper().OnDemandItemsFound();
                    quarantined = av.Wrapper().GetQuarantineItems();
                });
                Assert.Equal(new[] { clean }, result.FailedPaths);
                Assert.False(File.Exists(eicar));
                Assert.True(File.Exists(clean));
                Assert.Contains(quarantined, i => i.OriginalPath == eicar);
                Assert.Contains(allowed, Filter.GetOnDemandExcludedFiles());
                // Two files were found, but the count drops by one.
                Assert.Equal(1, before - after);
            }
            finally { SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer(); }
        }

        [Fact]
        public void OnDemandScan_PausedAndAborted_EndsAndTellsTheClientSo()
        {
            var folder = TestEnvironment.NewFolder("av-abort-ipc");
            // Twenty files are written, so a scan held at its first progress has files left when
            // aborted.
            for (var i = 0; i < 20; i++)
                Av.Write(folder, i + ".txt", "file " + i);
            var held = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            try
            {
                // The first progress holds the scan until it has been paused, as the page's Pause does, and aborted.
                var scan = new OnDemandScan(folder, (s, e) => { if (!held.IsSet) { held.Set(); release.Wait(30000); } });
                Assert.True(held.Wait(30000));
                Call<IAntivirusService>(av =>
                {
                    // Paused first and then aborted, in that order.
                    av.Wrapper().PauseResumeScan(true, scan.Info.ScannerId);
                    av.Wrapper().AbortScan(scan.Info.ScannerId);
                });
                release.Set();
                Assert.True(scan.Ended.Wait(30000));
                Assert.True(scan.Complete.Aborted);
                // The abort took effect before all twenty files were scanned.
                Assert.True(scan.Last.FilesScanned < 20);
            }
            finally { SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer(); }
        }

        [Fact]
        public void WebShield_EnablesAndKeepsItsWhitelist_AndItsErrorsReachTheCaller()
        {
            var connected = Signal(h => IpcClients.WebShieldConnected += h);
            var enabled = Signal(h => UrlBlockerServiceCallbacks.Instance.Enabled += h);
            SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.StartServer(StringResources.Text148());
            try
            {
                UserDomainsModificationResult added = null, again = null;
                GetListResult list = null;
                Call<IUrlBlockerService>(u =>
                {
                    Assert.Null(u.Wrapper().Enable());
                    Assert.True(u.Wrapper().GetState().IsEnabled);
                    // The scheme, path and case are stripped, so the domain stored is example.com.
                    // Adding the bare domain afterwards changes nothing.
                    added = u.Wrapper().WhitelistUrl("https://Example.COM/page");
                    again = u.Wrapper().WhitelistUrl("example.com");
                    list = u.Wrapper().GetWhitelist();
                });
                // The connect has happened by the time the calls return, so it is checked without
                // waiting.
                Assert.True(connected.IsSet && enabled.Wait(5000));
                Assert.True(added.ChangeApplied && again.AlreadyExists && !again.ChangeApplied);
                Assert.Equal("example.com", added.ModifiedDomain);
                Assert.Contains("example.com", list.Urls);

                // A URL with no host. The service's error reaches the caller as an IPCException
                // whose message names the URI.
                var ex = Assert.Throws<AggregateException>(() => Call<IUrlBlockerService>(u => u.Wrapper().WhitelistUrl("http://")));
                Assert.Contains("URI", Assert.IsType<IPCException>(ex.InnerException).Message);
            }
            finally { SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.StopServer(); }
        }

        [Fact]
        public void CheckForUpdates_AnswersFromTheUpdateServersVersions()
        {
            var config = Loadable<Config>.Instance;
            var apiUrl = config.ApiServiceUrl;
            // Points the service at StandIn's server for this test. The old value is put back in
            // the finally.
            config.ApiServiceUrl = StandIn.Url + "api/";
            var heard = new List<string>();
            // The flag heard back is the second argument of each check.
            SSAppServiceCallbacks.Instance.NoUpdateRequired += user => heard.Add("none " + user);
            SSAppServiceCallbacks.Instance.UpdateFound += user => heard.Add("found " + user);
            SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.StartServer(StringResources.Text142());
            try
            {
                Call<ISSAppService>(s => s.Wrapper().CheckForUpdates("test", true, false));
                // Changed between the checks, so only the second check sees version 99.0.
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
