namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// Marks what the duplicates list shows (groups and their files); no caller uses them through it.
    /// </summary>
    public interface IFileDuplicateListViewItem
    {
    }
}
