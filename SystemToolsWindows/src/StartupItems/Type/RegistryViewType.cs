namespace SystemToolsWindows.StartupItems.Type
{
    /// <summary>
    /// The registry view a startup value was read in.
    /// </summary>
    public enum RegistryViewType
    {
        Default,
        x86View,
        x64View,
    }
}
