using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using GUI.Win.Model;
using JalleLix;
using Localization;
using Security.Tests.JalleLix;
using SharedDesktop;
using Xunit;

namespace Security.Tests.GUIWin
{
    /// <summary>
    /// The malware page (a WPF view model, which can't load here) runs its scans through MalwareScanSession, called here
    /// as the page calls it, against the antivirus service over a real pipe.
    /// </summary>
    public class SecurityTests
    {
        [Fact]
        public void ACustomScanHandedOn_IsTakenUpOnce_WithItsIgnoredFolder()
        {
            var folder = TestEnvironment.NewFolder("gui-malware-scan");
            var ignored = Path.Combine(folder, "ignored");
            ScanStoredSwitches.Instance.CustomScanFolders.Add(folder);
            ScanStoredSwitches.Instance.CustomScanIgnoredFolders.Add(ignored);
            ScanStoredSwitches.SaveInstance();

            var info = MalwareScanSession.TakeStoredCustomScan();
            Assert.Contains(folder, info.ScanFolders);
            Assert.Contains(ignored, info.ExcludedFolders);
            // Taken up once: the next hand-off finds nothing stored.
            Assert.Null(MalwareScanSession.TakeStoredCustomScan());
        }

        [Fact]
        public void AFileFoundTwice_IsQuarantinedOnce_AsThePageQuarantinesItsFinds()
        {
            _ = Av.Antivirus;
            var folder = TestEnvironment.NewFolder("gui-malware-twice");
            var eicar = Av.Write(folder, "eicar.com", Av.Eicar);
            SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringResources.Text143());
            try
            {
                IpcClients.EndInvoke(IpcClients.Invoke<IAntivirusService>(av => av.Wrapper().InitializeAntivirusSDK(new InitAvSdkInfo())));
                // The user chose the folder and the file in it (the page's custom scan), so the file is found twice.
                var session = new MalwareScanSession(MalwareScanKind.Custom, MalwareScanSession.CustomScanInfo(new[] { folder }, new[] { eicar }, ScanStoredSwitches.Instance));
                var ended = new ManualResetEventSlim();
                session.Completed += (s, e) => ended.Set();
                IpcClients.EndInvoke(session.Start());
                Assert.True(ended.Wait(30000));
                var results = session.Finds.Select(f => new MalwareScanResultItem(f)).ToList();
                Assert.Equal(new[] { eicar, eicar }, results.Select(r => r.FilePath));

                session.Process(results, JDIScanAction.Quarntine, out var failed);
                Assert.Empty(failed);
                Assert.False(File.Exists(eicar));
            }
            finally { SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer(); }
        }
    }
}
