// Stand-in for Utilizr.Async.AsyncHelper (the maker's background-work helper, in the Begin/End pattern).
using System;

namespace Utilizr.Async
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the work on a background thread of its own (callers start workers that wait on each other, so a
        /// shared pool could starve). The result completes before the callback runs; with asyncComplete the callback
        /// runs on the thread pool instead of the work's thread.
        /// </summary>
        public static IAsyncResult BeginExecute(Action action, AsyncCallback callback = null, bool asyncComplete = false, object state = null)
        {
            return AsyncHelper<object>.BeginExecute(() => { action(); return null; }, callback, asyncComplete, state);
        }

        /// <summary>
        /// Work runs on background threads here, which never keep the process running, whatever keepThread asks.
        /// </summary>
        public static IAsyncResult BeginExecute(Action action, bool keepThread) => BeginExecute(action);

        public static void EndExecute(this IAsyncResult result)
        {
            AsyncHelper<object>.EndExecute(result);
        }

        /// <summary>
        /// Waits until every piece of work has finished.
        /// </summary>
        public static void WaitComplete(IAsyncResult[] results)
        {
            foreach (var result in results)
                result?.AsyncWaitHandle.WaitOne();
        }
    }
}
