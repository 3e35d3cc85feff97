namespace SystemToolsWindows.StartupItems.Type
{
    /// <summary>
    /// Where a startup entry is kept: a registry Run value or a file in a startup folder.
    /// </summary>
    public enum StartupProgramType
    {
        Registry,
        File,
    }
}
