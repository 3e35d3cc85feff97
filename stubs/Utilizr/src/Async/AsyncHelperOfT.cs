// Stand-in for Utilizr.Async.AsyncHelper<T> (the maker's background-work helper for work with a result).
using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Utilizr.Async
{
    public static class AsyncHelper<T>
    {
        public static IAsyncResult BeginExecute(Func<T> func, AsyncCallback callback = null, bool asyncComplete = false, object state = null)
        {
            var result = new WorkResult(state);
            var thread = new Thread(() =>
            {
                try { result.Value = func(); }
                catch (Exception e) { result.Error = e; }
                result.Complete();
                if (callback == null)
                    return;
                if (asyncComplete)
                    ThreadPool.QueueUserWorkItem(_ => callback(result));
                else
                    callback(result);
            }) { IsBackground = true };
            thread.Start();
            return result;
        }

        /// <summary>
        /// Waits for the work and throws what it threw, as it was thrown.
        /// </summary>
        public static T EndExecute(IAsyncResult result)
        {
            var work = (WorkResult)result;
            work.AsyncWaitHandle.WaitOne();
            if (work.Error != null)
                ExceptionDispatchInfo.Capture(work.Error).Throw();
            return work.Value;
        }

        private sealed class WorkResult : IAsyncResult
        {
            private readonly ManualResetEvent _done = new ManualResetEvent(false);

            public WorkResult(object state) { AsyncState = state; }

            public T Value;
            public Exception Error;

            public object AsyncState { get; }
            public WaitHandle AsyncWaitHandle => _done;
            public bool CompletedSynchronously => false;
            public bool IsCompleted { get; private set; }

            public void Complete()
            {
                IsCompleted = true;
                _done.Set();
            }
        }
    }
}
