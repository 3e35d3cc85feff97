using System;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// One file of a duplicate group; timestamps are Unix seconds (UTC).
    /// </summary>
    public interface IFileDuplicateItem
    {
        event EventHandler IsDeletePendingChanged;

        string FilePath { get; }
        long Size { get; }
        int CreationTimestampUtc { get; }
        int ModifiedTimestampUtc { get; }
        bool IsDeletePending { get; set; }
        bool WarnAllCopiesPendingDelete { get; set; }

        bool Exists();
        void Delete();
    }
}
