using System;
using System.IO;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// A file waiting to be hashed, with its metadata as read when it was queued.
    /// </summary>
    public interface IQueuedFile
    {
        string Name { get; }
        string FullName { get; }
        string Extension { get; }
        long Length { get; }
        FileAttributes Attributes { get; }
        DateTime CreationTimeUtc { get; }
        DateTime ModifiedTimeUtc { get; }
    }
}
