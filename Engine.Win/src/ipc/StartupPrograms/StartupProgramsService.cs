using System.Threading.Tasks;
using SystemToolsWindows.StartupItems;
using Utilizr.Async;

namespace Engine.Win.ipc.StartupPrograms
{
    /// <summary>
    /// Runs SystemToolsWindows' startup program manager for the clients.
    /// </summary>
    public class StartupProgramsService : DuplexService<IStartupProgramServiceCallbacks>, IStartupProgramService
    {
        private readonly StartupProgramManagement _manager = new StartupProgramManagement();

        public StartupProgramsService()
        {
            _manager.StartupItemLocationScanning += (s, e) => InvokeAll(c => c.OnStartupProgramsLocationScanning(e));
            _manager.StartupItemFound += (s, e) => InvokeAll(c => c.OnStartupProgramsItemFound(e));
        }

        /// <summary>
        /// The clients hear that the scan started before any of its items, and not for one the manager refuses while busy:
        /// the check and the start are one step.
        /// </summary>
        public async Task Scan(string sid)
        {
            lock (_manager)
            {
                if (!_manager.IsBusy)
                    InvokeAll(c => c.OnStartupProgramsScanStarted());
                _manager.StartScanning(sid, ar => InvokeAll(c => c.OnStartupProgramsScanComplete()));
            }
        }

        /// <summary>
        /// The manager leaves the item as it was when the change failed.
        /// </summary>
        public async Task<bool> ApplyStateChange(StartupProgramEventArgs item, bool enabled, string sid)
        {
            AsyncHelper.EndExecute(_manager.ApplyStateChange(item, enabled, sid));
            return item.StateChangeSuccessful && item.IsEnabled == enabled;
        }

        public async Task Stop() => _manager.StopWork = true;
    }
}
