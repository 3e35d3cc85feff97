using System.Threading;
using PWM;
using SharedDesktop;
using Utilizr;

namespace PasswordManager
{
    /// <summary>
    /// Locks the vault once it has gone unused for the auto-lock time: the one last set, else the setting
    /// PwdVaultAutoLockMilliseconds. Zero or less never locks.
    /// </summary>
    public static class PwdAutoLock
    {
        private static readonly object _lock = new object();
        private static readonly Timer _timer = new Timer(state => PwdManager.Lock());
        private static long? _milliseconds;

        public static void SetAutoLock(long milliseconds)
        {
            lock (_lock)
            {
                _milliseconds = milliseconds;
                InvalidateAutoLock();
            }
        }

        /// <summary>
        /// The vault was used: the time starts again.
        /// </summary>
        public static void InvalidateAutoLock()
        {
            lock (_lock)
            {
                var milliseconds = _milliseconds ?? Loadable<Settings>.Instance.PwdVaultAutoLockMilliseconds;
                _timer.Change(milliseconds > 0 ? milliseconds : Timeout.Infinite, Timeout.Infinite);
            }
        }
    }
}
