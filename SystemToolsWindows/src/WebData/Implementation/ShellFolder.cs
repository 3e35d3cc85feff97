namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// The user's Explorer shell folders a browser keeps its data in.
    /// </summary>
    public enum ShellFolder
    {
        RoamingAppData,
        LocalAppData,
        CommonAppData,
    }
}
