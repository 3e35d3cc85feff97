using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SystemToolsWindows.DiskCleaner;
using Xunit;

namespace Security.Tests.SystemToolsWindows
{
    public class DiskCleanerTests
    {
        private const string Sid = "S-1-5-21-1000";

        /// <summary>
        /// Writes a file of the given size, last written the given number of days ago.
        /// </summary>
        internal static string Put(string root, string relative, int bytes, int daysOld)
        {
            var path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[bytes]);
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddDays(-daysOld));
            return path;
        }

        [Fact]
        public void StartDiskScan_FindsOldJunkOfEveryCleaner_AndStartDiskClean_DeletesExactlyTheQueued()
        {
            TestEnvironment.CleanSlate();
            var root = TestEnvironment.NewFolder("junk");
            var windows = Environment.GetEnvironmentVariable("WINDIR");
            var local = Path.Combine(root, "U", "Local");
            var downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            using (var dumps = Registry.Users.CreateSubKey(Sid + @"\Software\Microsoft\Windows\Windows Error Reporting\LocalDumps\app.exe"))
                dumps.SetValue("DumpFolder", Path.Combine(root, "AppDumps"));

            var junk = new[]
            {
                Put(windows, "SoftwareDistribution/Download/kb1.cab", 100, 30),
                Put(windows, "Logs/CBS/CBS.log", 110, 30),
                Put(downloads, "setup.zip", 120, 30),
                Put(root, "U/Temp/a.tmp", 130, 30),
                Put(windows, "Temp/sub/b.tmp", 140, 30),
                Put(windows, "MEMORY.DMP", 150, 1),
                Put(windows, "minidump/mini.dmp", 160, 1),
                Put(local, "CrashDumps/app.dmp", 170, 1),
                Put(root, "AppDumps/app.exe.dmp", 175, 1),
                Put(local, "Microsoft/Windows/WER/ReportArchive/AppCrash_1/Report.wer", 180, 1),
                Put(root, "ProgramData/Microsoft/Windows/WER/ReportArchive/AppCrash_2/Report.wer", 185, 1),
                Put(local, "microsoft/windows/explorer/thumbcache_32.db", 190, 30),
                Put(windows, "Logs/setupact.log", 200, 30),
                Put(windows, "INF/dpinst.log", 210, 30),
            };
            var kept = new[]
            {
                Put(windows, "SoftwareDistribution/Download/kb2.cab", 10, 1),
                Put(root, "U/Temp/new.tmp", 10, 1),
                Put(downloads, "new.zip", 10, 1),
                Put(local, "CrashDumps/readme.txt", 10, 30),
                Put(local, "Microsoft/Windows/Themes/wallpaper.jpg", 10, 30),
                Put(local, "microsoft/windows/explorer/thumbcache_96.db", 10, 1),
                Put(windows, "setupact.log", 10, 30),
            };
            foreach (var dir in new[] { root, windows }.SelectMany(d => Directory.GetDirectories(d, "*", SearchOption.AllDirectories)))
                Directory.SetLastWriteTimeUtc(dir, DateTime.UtcNow.AddDays(-30));

            var info = new DiskCleanerInfo(Sid, windows, Path.Combine(root, "U", "Temp"), local, Path.Combine(root, "U"), root, 2);
            var manager = new DiskCleanerManagement();
            var found = new List<DiskItemFoundEventArgs>();
            var deleted = new List<DiskItemDeletedEventArgs>();
            manager.ItemFound += (s, e) => { lock (found) found.Add(e); };
            manager.ItemDeleted += (s, e) => { lock (deleted) deleted.Add(e); };

            manager.StartDiskScan(info, true).AsyncWaitHandle.WaitOne();

            string Norm(string p) => Path.GetFullPath(p.Replace('\\', '/'));
            Assert.Equal(junk.OrderBy(p => p), found.Select(e => Norm(e.Item.FilePath)).OrderBy(p => p));
            Assert.Equal(junk.Length, found.Last().ItemCountTotalAllCleaners);
            Assert.Equal(junk.Sum(p => new FileInfo(p).Length), found.Last().ItemByteCountTotalAllCleaners);

            var queued = found.Select(e => e.Item).Where(i => !i.FilePath.EndsWith("kb1.cab")).ToList();
            manager.QueueDiskCleanChunk(queued);
            manager.StartDiskClean(info).AsyncWaitHandle.WaitOne();

            Assert.All(queued, i => Assert.False(File.Exists(Norm(i.FilePath))));
            Assert.All(kept.Append(junk[0]), p => Assert.True(File.Exists(p)));
            Assert.Equal(queued.Count, deleted.Last().ItemCountTotalAllCleaners);
            Assert.Equal(queued.Sum(i => i.Bytes), deleted.Last().ItemByteCountTotalAllCleaners);
            Assert.Equal(0, deleted.Last().ItemCountFailedTotalAllCleanerTypes);
            Directory.Delete(downloads, true);
        }
    }
}
