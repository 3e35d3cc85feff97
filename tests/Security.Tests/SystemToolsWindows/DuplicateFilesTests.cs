using System;
using System.IO;
using System.Linq;
using System.Threading;
using SystemToolsWindows.DuplicateFiles;
using Xunit;

namespace Security.Tests.SystemToolsWindows
{
    public class DuplicateFilesTests
    {
        [Fact]
        public void Scan_GroupsFilesEqualInFull_AndCleanDeletesTheChosenCopy()
        {
            var dir = TestEnvironment.NewFolder("duplicates");
            // The bytes are 0 to 255 repeated, 20000 in all.
            var bytes = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "a.jpg"), bytes);
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllBytes(Path.Combine(dir, "sub", "b.jpg"), bytes);
            // c.jpg has the same size as the others and the same first 15000 bytes, so only a full
            // comparison sets it apart.
            bytes[15000]++;
            File.WriteAllBytes(Path.Combine(dir, "c.jpg"), bytes);
            var manager = new WinFileDuplicatesManagement(true, 2);
            // An AutoResetEvent resets on each wait, so the same event serves the scan and then
            // the clean.
            var done = new AutoResetEvent(false);
            manager.ScanCompleted += (s, e) => done.Set();
            manager.CleanCompleted += (s, e) => done.Set();

            manager.StartScanAsync(new[] { dir });
            Assert.True(done.WaitOne(30000));

            var group = (WinFileDuplicateGroup)Assert.Single(manager.DuplicateGroups);
            // b.jpg sits in a subfolder, so the scan must go into subfolders.
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, group.AllItems.Select(i => Path.GetFileName(i.FilePath)));
            var pendingChanges = 0;
            group.PendingDeleteCountChanged += (s, e) => pendingChanges++;
            foreach (var item in group.AllItems)
                item.IsDeletePending = true;
            // Each item's change is reported once.
            Assert.Equal(2, pendingChanges);

            var chosen = group.AllItems.Single(i => i.FilePath.EndsWith("b.jpg"));
            manager.StartCleanAsync(new[] { chosen });
            Assert.True(done.WaitOne(30000));
            Assert.False(File.Exists(chosen.FilePath));
            Assert.True(File.Exists(Path.Combine(dir, "a.jpg")) && File.Exists(Path.Combine(dir, "c.jpg")));
            Assert.Equal(1, manager.TotalDeletedCount);
        }
    }
}
