using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SystemToolsWindows.Applications;
using Utilizr.Async;

namespace Engine.Win.ipc.Applications
{
    /// <summary>
    /// Runs SystemToolsWindows' applications manager for the clients.
    /// </summary>
    public class ApplicationsService : DuplexService<IApplicationsServiceCallbacks>, IApplicationsService
    {
        private readonly ApplicationsManagement _manager = new ApplicationsManagement();

        public ApplicationsService()
        {
            // Each manager event is passed on to every connected client.
            _manager.ItemFound += (s, e) => InvokeAll(c => c.OnApplicationsItemFound(e));
            _manager.ItemStartingUninstall += (s, e) => InvokeAll(c => c.OnApplicationsItemStartingUninstall(e));
            _manager.ItemUninstalled += (s, e) => InvokeAll(c => c.OnApplicationsItemUninstalled(e));
            _manager.UninstallWorkerCompleting += (s, e) => InvokeAll(c => c.OnApplicationsUninstallWorkerCompleting());
        }

        /// <summary>
        /// The clients hear that the scan started before any of its items, and not for one the manager refuses while busy:
        /// the check and the start are one step.
        /// </summary>
        public async Task StartScan(string sid)
        {
            lock (_manager)
            {
                if (!_manager.IsBusy)
                    InvokeAll(c => c.OnApplicationsScanStarted());
                _manager.StartScanning(sid, ar => InvokeAll(c => c.OnApplicationsScanComplete()));
            }
        }

        /// <summary>
        /// Only sets a flag for the manager to read. It returns without waiting for the scan to
        /// stop.
        /// </summary>
        public async Task AbortScan() => _manager.StopWork = true;

        public async Task SetProgramsToUninstall(List<ApplicationsEventArgs> programs) => AsyncHelper.EndExecute(_manager.SetProgramsToUninstall(programs));

        /// <summary>
        /// ToList returns a copy, so callers can't change the manager's list.
        /// </summary>
        public async Task<List<ApplicationsEventArgs>> GetProgramsToUninstall() => _manager.GetProgramsToUninstall().ToList();

        /// <summary>
        /// Like the other methods here, this has no await. It runs to completion on the caller's
        /// thread and returns a finished task.
        /// </summary>
        public async Task SendUninstallWorkerStarting() => _manager.SendUninstallWorkerStarting();

        public async Task SendItemStartingUninstall(ApplicationsEventArgs item) => _manager.SendItemStartingUninstall(item);

        public async Task SendItemUninstalled(ApplicationsEventArgs item) => _manager.SendItemUninstalled(item);

        public async Task SendUninstallWorkerCompleting() => _manager.SendUninstallWorkerCompleting();
    }
}
