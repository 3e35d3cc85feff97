namespace SystemToolsWindows.StartupItems
{
    /// <summary>
    /// A registry location to scan and whether both registry views share it.
    /// </summary>
    public class Tup<TPath, TShared>
    {
        public Tup(TPath path, TShared shared)
        {
            Path = path;
            Shared = shared;
        }

        public TPath Path { get; }
        public TShared Shared { get; }
    }
}
