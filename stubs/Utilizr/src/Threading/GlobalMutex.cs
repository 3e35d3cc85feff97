// Stand-in for Utilizr.Threading.GlobalMutex (the maker's machine-wide named mutex) over a named System.Threading.Mutex.
using System;
using System.Threading;
using Utilizr.Extensions;

namespace Utilizr.Threading
{
    public class GlobalMutex
    {
        private readonly Mutex _mutex;

        private GlobalMutex(Mutex mutex)
        {
            _mutex = mutex;
        }

        /// <summary>
        /// Opens the named mutex, making it when it doesn't exist yet; initiallyOwned only takes effect when it is made.
        /// </summary>
        public static GlobalMutex New(bool initiallyOwned, string name) => new GlobalMutex(new Mutex(initiallyOwned, name));

        /// <summary>
        /// True when this thread now holds the mutex (also when its last holder ended without releasing it).
        /// </summary>
        public bool SafeWaitOne(int millisecondsTimeout = Timeout.Infinite) => _mutex.SafeWaitOne(millisecondsTimeout);

        public void ReleaseMutex() => _mutex.ReleaseMutex();

        /// <summary>
        /// Runs the action while holding the mutex.
        /// </summary>
        public void ExecuteSynchronized(Action action)
        {
            SafeWaitOne();
            try
            {
                action();
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }
    }
}
