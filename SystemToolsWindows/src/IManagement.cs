namespace SystemToolsWindows
{
    /// <summary>
    /// Marks the system-tool managers (disk cleaner, duplicates, startup programs, applications, browser data); no
    /// caller uses them through it.
    /// </summary>
    public interface IManagement
    {
    }
}
