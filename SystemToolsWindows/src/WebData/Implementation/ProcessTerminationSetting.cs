namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// What the user chose for a browser that is running when its data is to be cleared. None is the GUI's name for
    /// Undefined.
    /// </summary>
    public enum ProcessTerminationSetting
    {
        Undefined,
        Terminate,
        Skip,
        None = Undefined,
    }
}
