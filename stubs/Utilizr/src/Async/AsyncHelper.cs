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

        public static void EndExecute(IAsyncResult result)
        {
            AsyncHelper<object>.EndExecute(result);
        }
    }
}
