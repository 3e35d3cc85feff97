using System.Threading;
using Branding.Desktop;
using Utilizr;

namespace Engine.Win
{
    /// <summary>
    /// The system-wide events by which the service's processes and the testers' tools signal each other.
    /// </summary>
    public static class ServiceMutex
    {
        /// <summary>
        /// Set by the service worker once its IPC servers are up.
        /// </summary>
        public static EventWaitHandle ServiceImplRunning { get; } = New(nameof(ServiceImplRunning), EventResetMode.ManualReset);

        /// <summary>
        /// Set by a tester's tool to make the service take up changed settings.
        /// </summary>
        public static EventWaitHandle TesterInvalidateService { get; } = New(nameof(TesterInvalidateService), EventResetMode.AutoReset);

        private static EventWaitHandle New(string name, EventResetMode mode)
        {
            return new EventWaitHandle(false, mode, @"Global\" + Loadable<Config>.Instance.BrandName + "$" + name);
        }
    }
}
