using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CyleRia.User;
using System.Data.SQLite;
using JalleLix;
using Microsoft.Win32;
using SharedDesktop;
using Security.Tests.CyleRia;
using Utilizr.Crypto;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.JalleLix
{
    public class OnDemandScanTests
    {
        private readonly string files = TestEnvironment.NewFolder("ondemand");

        [Fact]
        public void QuickScan_OfTheRunningProcesses_ReportsAnInfectedExecutable()
        {
            // A program that runs with the test signature appended to it.
            var program = Path.Combine(files, "infected-sleep");
            // A copy of a real program, so it still runs with the signature appended.
            File.Copy("/bin/sleep", program);
            File.AppendAllText(program, Av.Eicar);
            var scans = new Av.Scans();
            var info = new OnDemandScanInfo { ScannerId = Guid.NewGuid(), ScanRunningProcesses = true };
            // Asked to sleep 60 s, so it is still running during the scan, which is given 60 s.
            using (var process = Process.Start(new ProcessStartInfo(program, "60") { UseShellExecute = false }))
            {
                try
                {
                    Av.Within(60, () => scans.Manager.EndQuickScan(scans.Manager.BeginQuickScan(info)));
                    // Clear this scan's found items, so they don't carry over into other scans.
                    scans.Manager.ClearOnDemandItemsFound(info.ScannerId);
                }
                finally { process.Kill(); }
            }

            Assert.Contains(program, scans.Found.Select(f => f.FilePath));
        }

        [Fact]
        public void WithApcOn_AFileTheEngineAsksTheCloudAbout_IsReportedWithTheCloudsVerdict()
        {
            // No engine signature and 2048 bytes of padding, over the 1 KiB lookup floor, so the
            // engine has to ask the cloud.
            var file = Av.Write(files, "unknown.bin", "no signature of the engine" + new string(' ', 2048));
            // No backoff, so this lookup isn't held off.
            StandIn.Server.HashLookup.Backoff = 0;
            StandIn.Server.HashLookup.Tell(Hash.SHA256(File.ReadAllBytes(file)), "Cloud-Test-Verdict");
            var scans = new Av.Scans();
            var info = new OnDemandScanInfo { ScannerId = Guid.NewGuid(), ScanFiles = new List<string> { file } };
            // All three are needed for a cloud check. They are put back and saved in finally, so
            // other tests start with them off.
            Settings.Instance.OnDemandScanCloudFiles = Account.Instance.CanUseApc = Account.Instance.ApcMax = true;
            try
            {
                // Saved before APC is enabled, so the manager enables it on the saved settings.
                Settings.SaveInstance();
                Account.SaveInstance();
                scans.Manager.SetOnDemandApcEnabled(true);
                Av.Within(30, () => scans.Manager.EndCustomScan(scans.Manager.BeginCustomScan(info)));
            }
            finally
            {
                Settings.Instance.OnDemandScanCloudFiles = Account.Instance.CanUseApc = Account.Instance.ApcMax = false;
                Settings.SaveInstance();
                Account.SaveInstance();
                scans.Manager.ClearOnDemandItemsFound(info.ScannerId);
            }

            Assert.Equal((file, "Cloud-Test-Verdict"), (scans.Found.Single().FilePath, scans.Found.Single().MalwareName));
        }

        [Fact]
        public void Exclusions_AreSavedEncrypted_ReadBackAfterAReload_AndScansLeaveWhitelistedPathsOut()
        {
            var scans = new Av.Scans();
            var excluded = Path.Combine(files, "excluded");
            var inExcluded = Av.Write(excluded, "eicar.com", Av.Eicar);
            // excluded2 starts like excluded, which shows the exclusion covers the folder and not
            // every path with its name as a prefix.
            var beside = Av.Write(files, "excluded2/eicar.com", Av.Eicar);
            Av.Write(files, "eicar.txt", Av.Eicar);
            try
            {
                Assert.True(Filter.AddFolderToOnDemandExclusions(excluded));
                // Adding the same folder again is refused.
                Assert.False(Filter.AddFolderToOnDemandExclusions(excluded));
                // Only .com files are scanned, so eicar.txt is skipped in the folder walk.
                Assert.True(Filter.SetOnDemandFileExtensionsCustom(new[] { "com" }));
                Assert.True(Filter.SetOnDemandFileExtensionSelection(ScanFileExtensionSelection.Custom));
                // The settings file, named by the hidden table's slot 242.
                Assert.DoesNotContain("excluded", File.ReadAllText(Path.Combine(AppInfo.DataDirectory, "s242")));
                Assert.Contains(excluded, Filter.GetOnDemandExcludedFolders());

                // The file in the excluded folder is named on its own too, so the engine reports it and the whitelist
                // leaves it out; the folder walk skips the folder and the file of another extension.
                var info = new OnDemandScanInfo { ScannerId = Guid.NewGuid(), ScanFolders = new List<string> { files }, ScanFiles = new List<string> { inExcluded } };
                Av.Within(30, () => scans.Manager.EndQuickScan(scans.Manager.BeginQuickScan(info)));
                scans.Manager.ClearOnDemandItemsFound(info.ScannerId);

                Assert.Equal(new[] { beside }, scans.Found.Select(f => f.FilePath).ToArray());
                // 2 scanned (the named file and beside), 1 infected (beside), 1 whitelisted (the
                // named file), 1 threat in all.
                Assert.Equal((2L, 1, 1, 1), (scans.Last.FilesScanned, scans.Last.InfectedCount, scans.Last.WhitelistCount, scans.Last.TotalThreatCount));
            }
            finally
            {
                // Remove the exclusion and set all extensions back, so other tests scan without
                // them.
                Assert.True(Filter.RemoveFromOnDemandExclusions(excluded, false));
                Assert.True(Filter.SetOnDemandFileExtensionSelection(ScanFileExtensionSelection.All));
            }
            Assert.DoesNotContain(excluded, Filter.GetOnDemandExcludedFolders());
        }
    

        [Fact]
        public void QuickScanWithCookies_ReportsTheCookieOfAListedTrackingHost_FromTheUsersBrowserProfile()
        {
            const string sid = "S-1-5-21-1001";
            var scans = new Av.Scans();
            // Program Files points into the test folder, where a Chrome folder is made.
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(files, "PF"));
            Directory.CreateDirectory(Path.Combine(files, "PF/Google/Chrome"));
            // The user's Local AppData leads to the Chrome profile built below.
            using (var key = Registry.Users.CreateSubKey(sid + @"\" + SystemToolsWindows.StartupProgramsTests.ShellFolders))
                key.SetValue("Local AppData", Path.Combine(files, "Local"));
            var cookies = Path.Combine(files, "Local/Google/Chrome/User Data/Default/Network/Cookies");
            Directory.CreateDirectory(Path.GetDirectoryName(cookies));
            using (var connection = new SQLiteConnection("Data Source=" + cookies))
            {
                connection.Open();
                // Two cookies: only the doubleclick.net host is reported, so the other must pass.
                new SQLiteCommand("CREATE TABLE cookies(host_key, name, path); INSERT INTO cookies VALUES ('.doubleclick.net', 'id', '/'), ('.a.example', 'sid', '/');", connection).ExecuteNonQuery();
            }
            var info = new OnDemandScanInfo { ScannerId = Guid.NewGuid(), IncludeCookieScan = true, UserSID = sid, KnownQuantity = true };

            Av.Within(30, () => scans.Manager.EndQuickScan(scans.Manager.BeginQuickScan(info)));
            scans.Manager.ClearOnDemandItemsFound(info.ScannerId);

            var found = Assert.Single(scans.Found);
            // FileName holds the cookie's name.
            Assert.Equal((ScanItemCategory.TRACKING_COOKIE, "id", ".doubleclick.net"), (found.Category, found.FileName, found.CookieData.Info.Host));
            // Both cookies are counted as scanned; only one is suspicious.
            Assert.Equal((2L, 1), (scans.Last.FilesScanned, scans.Last.SuspiciousCount));
        }
    }
}
