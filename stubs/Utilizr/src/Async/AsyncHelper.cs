// Stand-in for Utilizr.Async.AsyncHelper (the maker's background-work helper, in the Begin/End pattern).
using System;

namespace Utilizr.Async
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the work on a background thread of its own (callers start workers that wait on each other, so a
        /// shared pool could starve). The result completes before the callback runs; with asyncComplete the callback
        /// runs on the thread pool instead of the work's thread. What the work throws is kept for EndExecute, which
        /// rethrows it with its own stack trace (so enhanceStackTrace always holds); with addExceptionHandler it is also
        /// logged as it happens, for work that nobody ends. There is no synchronisation context to keep the work apart
        /// from here, whatever ignoreMultiContext asks.
        /// </summary>
        public static IAsyncResult BeginExecute(Action execute, AsyncCallback asyncCallback = null, bool asyncComplete = false, object state = null,
                                                bool ignoreMultiContext = false, bool enhanceStackTrace = false, bool addExceptionHandler = false)
        {
            return AsyncHelper<object>.BeginExecute(() =>
            {
                try
                {
                    execute();
                }
                catch (Exception ex) when (addExceptionHandler && Logged(ex))
                {
                }
                return null;
            }, asyncCallback, asyncComplete, state);
        }

        private static bool Logged(Exception ex)
        {
            Logging.Log.Exception("async", ex);
            return false;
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
