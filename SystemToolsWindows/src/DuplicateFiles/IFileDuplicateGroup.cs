using System.Collections.ObjectModel;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// The files that share one content hash.
    /// </summary>
    public interface IFileDuplicateGroup
    {
        bool HasDuplicates { get; }
        int AllItemsCount { get; }
        ReadOnlyCollection<IFileDuplicateItem> AllItems { get; }

        bool AddDuplicate(IFileDuplicateItem item);
    }
}
