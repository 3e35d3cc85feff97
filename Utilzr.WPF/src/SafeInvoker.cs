using System;
using System.Windows.Threading;

namespace Utilzr.WPF
{
    /// <summary>
    /// Runs an action on a dispatcher's thread: at once when already on it, else through the dispatcher. Nothing runs
    /// once the dispatcher is shutting down (the application is closing).
    /// </summary>
    public static class SafeInvoker
    {
        public static void SafeInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.HasShutdownStarted)
                return;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>
        /// Queues the action on the dispatcher's thread and returns without waiting for it.
        /// </summary>
        public static void SafeBeginInvoke(Dispatcher dispatcher, Action action)
        {
            if (!dispatcher.HasShutdownStarted)
                dispatcher.BeginInvoke(action);
        }
    }
}
