using System;
using System.IO;
using SystemToolsWindows.DiskCleaner;
using SystemToolsWindows.DiskCleaner.Cleaners;
using Xunit;

namespace Security.Tests.SystemToolsWindows
{
    public class RecycleBinTests
    {
        [Fact]
        public void RecycleBinCleaner_ReportsTheTrashAsOneItem_AndEmptiesIt()
        {
            var data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // This is the trash folder under XDG_DATA_HOME, or under ~/.local/share when
            // XDG_DATA_HOME is unset or empty.
            var trash = Path.Combine(string.IsNullOrEmpty(data) ? Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".local", "share") : data, "Trash");
            DiskCleanerTests.Put(trash, "files/a.txt", 10, 0);
            DiskCleanerTests.Put(trash, "files/folder/b.bin", 20, 0);
            DiskCleanerTests.Put(trash, "info/a.txt.trashinfo", 5, 0);
            var info = new DiskCleanerInfo("S-1-5-21-1000", "", "", "", "", "/");
            var bin = new RecycleBinCleaner { RunningTotals = new DiskCleanerRunningTotalsInfo() };
            DiskItem found = null;
            DiskItemDeletedEventArgs deleted = null;
            bin.ItemFound += (s, e) => found = e.Item;
            bin.ItemDeleted += (s, e) => deleted = e;

            bin.StartScan(info);
            // Only the two files under files/ are counted, 10 + 20 = 30 bytes; the .trashinfo file
            // is not.
            Assert.Equal(2, found.Represents);
            Assert.Equal(30, found.Bytes);

            bin.StartClean(info, new[] { found });
            Assert.True(deleted.ItemDeleted);
            // Emptying the trash clears both the files and their info records.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(trash, "files")));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(trash, "info")));
        }
    }
}
