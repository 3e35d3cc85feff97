namespace PasswordExtension.IPC
{
    /// <summary>
    /// Arguments the vault service starts the GUI with.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Opens the vault's lock screen on setting up the master password (and its recovery codes).
        /// </summary>
        public const string LockScreenOpenTarget_CreateRecoveryCodes = "--create-recovery-codes";
    }
}
