using System;
using System.Threading.Tasks;
using SystemToolsWindows.Applications;

namespace Engine.Win.ipc.Applications
{
    public class ApplicationsServiceCallbacks : ServiceCallbacks<ApplicationsServiceCallbacks>, IApplicationsServiceCallbacks
    {
        public event EventHandler ApplicationsScanStarted;
        public event EventHandler<ApplicationsEventArgs> ApplicationsItemFound;
        public event EventHandler ApplicationsScanComplete;
        public event EventHandler<ApplicationsEventArgs> ApplicationsItemStartingUninstall;
        public event EventHandler<ApplicationsEventArgs> ApplicationsItemUninstalled;
        public event EventHandler ApplicationsUninstallWorkerCompleting;
        /// <summary>
        /// Never raised here: the uninstall runs in the worker on every Windows this program supports.
        /// </summary>
        public event EventHandler ApplicationsUninstallForXpAndLowerComplete { add { } remove { } }

        /// <summary>
        /// Private, so no other class can construct it with new.
        /// </summary>
        private ApplicationsServiceCallbacks() { }

        /// <summary>
        /// Handlers run synchronously inside this call, and with none attached nothing happens. An
        /// exception from a handler faults the returned task instead of being thrown.
        /// </summary>
        public async Task OnApplicationsScanStarted() => ApplicationsScanStarted?.Invoke(this, EventArgs.Empty);

        public async Task OnApplicationsItemFound(ApplicationsEventArgs e) => ApplicationsItemFound?.Invoke(this, e);

        public async Task OnApplicationsScanComplete() => ApplicationsScanComplete?.Invoke(this, EventArgs.Empty);

        public async Task OnApplicationsItemStartingUninstall(ApplicationsEventArgs e) => ApplicationsItemStartingUninstall?.Invoke(this, e);

        public async Task OnApplicationsItemUninstalled(ApplicationsEventArgs e) => ApplicationsItemUninstalled?.Invoke(this, e);

        public async Task OnApplicationsUninstallWorkerCompleting() => ApplicationsUninstallWorkerCompleting?.Invoke(this, EventArgs.Empty);
    }
}
