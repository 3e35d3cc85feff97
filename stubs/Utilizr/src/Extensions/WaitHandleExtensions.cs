// Stand-in for the maker's wait-handle extensions (Utilizr.Extensions).
using System.Threading;

namespace Utilizr.Extensions
{
    public static class WaitHandleExtensions
    {
        /// <summary>
        /// WaitOne that also counts a mutex abandoned by a thread that ended as acquired.
        /// </summary>
        public static bool SafeWaitOne(this WaitHandle handle, int millisecondsTimeout = Timeout.Infinite, bool exitContext = false)
        {
            try
            {
                return handle.WaitOne(millisecondsTimeout, exitContext);
            }
            catch (AbandonedMutexException)
            {
                return true;
            }
        }
    }
}
