namespace SharedDesktop.Model
{
    /// <summary>
    /// Notify is the default value of this enum.
    /// </summary>
    public enum AutoLockUnsavedAction
    {
        Notify,
        Unlocked,
        Discard
    }
}
