// Stand-in for Utilizr.Threading.GlobalEventWaitHandle (the maker's machine-wide named event) over a named
// System.Threading.EventWaitHandle.
using System.Threading;
using Utilizr.Extensions;

namespace Utilizr.Threading
{
    public class GlobalEventWaitHandle : EventWaitHandle
    {
        private GlobalEventWaitHandle(bool initialState, string name, EventResetMode mode) : base(initialState, mode, name)
        {
        }

        /// <summary>
        /// Opens the named event, making it in the given state when it doesn't exist yet.
        /// </summary>
        public static GlobalEventWaitHandle New(bool initialState, string name, EventResetMode mode) => new GlobalEventWaitHandle(initialState, name, mode);

        /// <summary>
        /// The event itself, for waits on several handles.
        /// </summary>
        public WaitHandle WaitHandle => this;

        public bool SafeWaitOne(int millisecondsTimeout = Timeout.Infinite, bool exitContext = false) => Extensions.WaitHandleExtensions.SafeWaitOne(this, millisecondsTimeout, exitContext);
    }
}
