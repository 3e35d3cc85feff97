// Stand-in for Utilizr.RateLimiter (the maker's throttle for frequent UI updates).
using System;
using System.Threading;
using Action = Utilizr.Async.Action;

namespace Utilizr
{
    public class RateLimiter
    {
        private readonly object _lock = new object();
        private readonly int _intervalMs;
        private DateTime _last = DateTime.MinValue;
        private Action _pending;
        private Timer _timer;

        public RateLimiter(int intervalMs)
        {
            _intervalMs = intervalMs;
        }

        /// <summary>
        /// Runs the action now unless one ran within the interval; then it is dropped.
        /// </summary>
        public void ExecuteActionDrop(Action action)
        {
            lock (_lock)
            {
                if (!Due())
                    return;
                _last = DateTime.UtcNow;
            }
            action();
        }

        /// <summary>
        /// Drops the actions asked for within the interval but the last, which is guaranteed to run (as ExecuteActionWait).
        /// </summary>
        public void ExecuteActionDropGuarantee(Action action) => ExecuteActionWait(action);

        /// <summary>
        /// Runs the action now unless one ran within the interval; then it waits for the interval's end and replaces
        /// any action still waiting, so the last one always runs.
        /// </summary>
        public void ExecuteActionWait(Action action)
        {
            lock (_lock)
            {
                if (!Due() || _pending != null)
                {
                    _pending = action;
                    var wait = _last.AddMilliseconds(_intervalMs) - DateTime.UtcNow;
                    _timer ??= new Timer(_ => RunPending(), null, Math.Max(0, (int)wait.TotalMilliseconds), Timeout.Infinite);
                    return;
                }
                _last = DateTime.UtcNow;
            }
            action();
        }

        private bool Due() => (DateTime.UtcNow - _last).TotalMilliseconds >= _intervalMs;

        private void RunPending()
        {
            Action action;
            lock (_lock)
            {
                action = _pending;
                _pending = null;
                _timer.Dispose();
                _timer = null;
                _last = DateTime.UtcNow;
            }
            action?.Invoke();
        }
    }
}
