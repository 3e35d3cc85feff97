using System.Collections.Generic;
using System.IO;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// A folder waiting to be searched.
    /// </summary>
    public interface IQueuedDirectory
    {
        string Name { get; }
        string FullName { get; }
        FileAttributes Attributes { get; }

        IEnumerable<string> GetDirectories();
        IEnumerable<string> GetFiles();
    }
}
