using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SavapiNET;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using JalleLix;
using Localization;
using Security.Tests.JalleLix;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.EngineWin
{
    /// <summary>
    /// Realtime protection turned on over IPC as the GUI does it: the engine stand-in's driver watches a folder of the
    /// test's own (named in its setting file beside the engine) and the service handles each file written there. A file
    /// that must not be reported is written before one that must: the driver hands files over in the order written, so
    /// hearing the second means the first was passed.
    /// </summary>
    public class RealtimeTests
    {
        private sealed class Realtime : IDisposable
        {
            /// <summary>
            /// Each instance gets a folder of its own, so finds from another test's files can't be
            /// heard here.
            /// </summary>
            public readonly string Folder = TestEnvironment.NewFolder("realtime");
            /// <summary>
            /// The service's callback thread adds to this and the test thread takes from it, with a
            /// timeout, so no polling is needed.
            /// </summary>
            private readonly BlockingCollection<Tuple<ScanItemFoundArgs, JDIScanAction>> _heard = new BlockingCollection<Tuple<ScanItemFoundArgs, JDIScanAction>>();
            private readonly string _settings;

            public Realtime(JDIScanAction action, params string[] subfolders)
            {
                // Read only for what getting it sets up. The value is discarded.
                _ = Av.Antivirus;
                foreach (var subfolder in subfolders)
                    Directory.CreateDirectory(Path.Combine(Folder, subfolder));
                // The settings file names only this folder. It is written before the SDK is
                // reloaded with its driver below.
                _settings = Path.Combine(Savapi.SavapiSdkBinPath, "onaccess.conf");
                File.WriteAllText(_settings, Folder + "\n");
                // This is assigned, not added to, so it replaces whatever handler an earlier test
                // left. It is set before the server starts so that no find is missed.
                AntivirusServiceCallbacks.Instance.RealtimeVirusFoundAutoHandled = (found, taken) => _heard.Add(Tuple.Create(found, taken));
                SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringResources.Text143());
                Call(av =>
                {
                    av.ReloadAntivirusSDKWithDriverInstall();
                    av.SetOnAccessDefaultDetectedAction(action);
                    Assert.True(av.EnableRealtimeScanner(true, true).Successful);
                });
            }

            /// <summary>
            /// This blocks until the call returns. A failure inside the call comes back out of
            /// EndInvoke as an AggregateException.
            /// </summary>
            public void Call(Action<IAntivirusServiceWrapper> call) => IpcClients.EndInvoke(IpcClients.Invoke<IAntivirusService>(av => call(av.Wrapper())));

            public Tuple<ScanItemFoundArgs, JDIScanAction> Next()
            {
                // Twenty seconds, after which the test fails with a message instead of hanging.
                Assert.True(_heard.TryTake(out var heard, 20000), "no find heard");
                return heard;
            }

            /// <summary>
            /// The next find heard is the file's, quarantined.
            /// </summary>
            public void Quarantined(string path)
            {
                var heard = Next();
                // The path and the action are compared as one tuple, so a failure shows both.
                Assert.Equal(Tuple.Create(path, JDIScanAction.Quarntine), Tuple.Create(heard.Item1.FilePath, heard.Item2));
            }

            public void Dispose()
            {
                // The pause is in a try so that the server is stopped and the settings file
                // removed even when pausing fails.
                try
                {
                    Call(av => av.PauseRealtimeScanner(true, false, false));
                }
                finally
                {
                    SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer();
                    File.Delete(_settings);
                }
            }
        }

        [Fact]
        public void AnInfectedFileWritten_IsQuarantined_AndTheClientHearsIt()
        {
            var updated = new ManualResetEventSlim();
            AntivirusServiceCallbacks.Instance.QuarantineUpdated += (s, e) => updated.Set();
            // Asked to delete and report, the service reports the file as quarantined, and the
            // file is gone.
            using (var realtime = new Realtime(JDIScanAction.JDIActionDeleteAndReport))
            {
                var path = Av.Write(realtime.Folder, "eicar.com", Av.Eicar);
                var heard = realtime.Next();
                Assert.Equal((path, "Eicar-Test-Signature", JDIScanAction.Quarntine), (heard.Item1.FilePath, heard.Item1.MalwareName, heard.Item2));
                Assert.False(File.Exists(path));
                Assert.True(updated.Wait(5000));
            }
        }

        [Fact]
        public void ReportOnly_LeavesTheFileAndReportsIt_CountedForSecurityCenterWhileItStays_WhateverWasDoneAtThatPathBefore()
        {
            using (var realtime = new Realtime(JDIScanAction.JDIActionDeleteAndReport))
            {
                long before = 0, found = 0, gone = 0;
                // The first file at this path is quarantined. The same path is then reused under
                // report-only.
                realtime.Quarantined(Av.Write(realtime.Folder, "eicar.com", Av.Eicar));
                realtime.Call(av =>
                {
                    av.SetOnAccessDefaultDetectedAction(JDIScanAction.JDIActionJustReport);
                    // This is read after the action changes, so the quarantined file above is
                    // already reflected in it.
                    before = av.OnDemandItemsFound();
                });
                var path = Av.Write(realtime.Folder, "eicar.com", Av.Eicar);
                var heard = realtime.Next();
                Assert.Equal(Tuple.Create(path, JDIScanAction.JDIActionJustReport), Tuple.Create(heard.Item1.FilePath, heard.Item2));
                Assert.Equal(Av.Eicar, File.ReadAllText(path));
                realtime.Call(av => found = av.OnDemandItemsFound());
                File.Delete(path);
                realtime.Call(av => gone = av.OnDemandItemsFound());
                // The count is one higher while the reported file stays, and back to where it was
                // once the file is deleted.
                Assert.Equal(new[] { before + 1, before }, new[] { found, gone });
            }
        }

        [Fact]
        public void AFileInAnExcludedFolder_OrWithAnExtensionTheSelectionLeavesOut_IsNotReported()
        {
            using (var realtime = new Realtime(JDIScanAction.JDIActionDeleteAndReport, "excluded"))
            {
                var excluded = Path.Combine(realtime.Folder, "excluded");
                realtime.Call(av =>
                {
                    Assert.True(av.AddFoldersOnAccessExclusions(excluded));
                    av.SetOnAccessFileExtensionSelection(ScanFileExtensionSelection.Smart);
                });
                // Both of these are written before the watched file, so hearing that file's find
                // means these two were passed.
                var skipped = Av.Write(excluded, "eicar.com", Av.Eicar);
                var text = Av.Write(realtime.Folder, "eicar.txt", Av.Eicar);
                var watched = Av.Write(realtime.Folder, "eicar.com", Av.Eicar);
                realtime.Quarantined(watched);
                Assert.True(File.Exists(skipped) && File.Exists(text));
            }
        }

        [Fact]
        public void WithRealtimeOff_NothingIsReported_AndTheClientsHearItOffAndOn()
        {
            var broadcast = new List<bool>();
            EventHandler<RealtimeBroadcastEventArgs> heard = (s, e) => broadcast.Add(e.IsRealtimeEnabled);
            using (var realtime = new Realtime(JDIScanAction.JDIActionDeleteAndReport))
            {
                // This is subscribed only after the constructor's enable and removed before
                // Dispose pauses, so just the off and on in between are recorded.
                AntivirusServiceCallbacks.Instance.BroadcastRealtimeState += heard;
                realtime.Call(av => av.PauseRealtimeScanner(true, false, false));
                var skipped = Av.Write(realtime.Folder, "off.com", Av.Eicar);
                realtime.Call(av => Assert.True(av.EnableRealtimeScanner(true, true).Successful));
                var watched = Av.Write(realtime.Folder, "on.com", Av.Eicar);
                realtime.Quarantined(watched);
                Assert.True(File.Exists(skipped));
                AntivirusServiceCallbacks.Instance.BroadcastRealtimeState -= heard;
            }
            Assert.Equal(new[] { false, true }, broadcast);
        }

        [Fact]
        public void ACleanFile_InTheScanCompleteNotifyFilter_IsAnnounced_OthersAreNot()
        {
            var safe = new BlockingCollection<SafeFileNotificationArgs>();
            // This is assigned before the service starts, replacing any earlier handler.
            AntivirusServiceCallbacks.Instance.SafeFileScannedHandler = safe.Add;
            using (var realtime = new Realtime(JDIScanAction.JDIActionDeleteAndReport, "Downloads"))
            {
                var downloads = Path.Combine(realtime.Folder, "Downloads");
                realtime.Call(av => av.SetScanCompleteNotifyFilter(new[] { downloads }, new[] { ".exe" }));
                // The two files that must not be announced are written first. An announcement of
                // setup.exe therefore shows that they were passed.
                File.WriteAllText(Path.Combine(realtime.Folder, "outside.exe"), "clean");
                File.WriteAllText(Path.Combine(downloads, "notes.txt"), "clean");
                File.WriteAllText(Path.Combine(downloads, "setup.exe"), "clean");
                Assert.True(safe.TryTake(out var announced, 20000), "nothing announced");
                Assert.Equal("setup.exe", announced.FileName);
            }
        }
    }
}
