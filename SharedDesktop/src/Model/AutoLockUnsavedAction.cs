namespace SharedDesktop.Model
{
    /// <summary>
    /// Notify is the default value of this enum.
    /// </summary>
    public enum AutoLockUnsavedAction
    {
        Notify,
        Unlocked,
        Discard,
        // The choices the GUI offers.
        Cancel,
        Ignore,
        Skip,
        Autoclick
    }
}
