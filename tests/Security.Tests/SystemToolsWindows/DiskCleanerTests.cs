using System;
using System.IO;

namespace Security.Tests.SystemToolsWindows
{
    /// <summary>
    /// The disk cleaner's junk scan and clean run through the junk service (ServicesTests).
    /// </summary>
    public class DiskCleanerTests
    {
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
    }
}
