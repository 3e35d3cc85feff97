using System.Collections.Generic;
using System.Threading.Tasks;
using SystemToolsWindows.Applications;
using Utilizr.IPC;

namespace Engine.Win.ipc.Applications
{
    /// <summary>
    /// The installed programs. The GUI scans and chooses what to uninstall; the uninstall worker fetches that list and
    /// reports its progress, which every client hears.
    /// </summary>
    public interface IApplicationsService : IDuplexService
    {
        Task StartScan(string sid);
        Task AbortScan();
        Task SetProgramsToUninstall(List<ApplicationsEventArgs> programs);
        Task<List<ApplicationsEventArgs>> GetProgramsToUninstall();
        Task SendUninstallWorkerStarting();
        Task SendItemStartingUninstall(ApplicationsEventArgs item);
        Task SendItemUninstalled(ApplicationsEventArgs item);
        Task SendUninstallWorkerCompleting();
    }

    /// <summary>
    /// Every client receives these, because ApplicationsService forwards each manager event to all
    /// of them.
    /// </summary>
    public interface IApplicationsServiceCallbacks : ICallbackContext
    {
        Task OnApplicationsScanStarted();
        Task OnApplicationsItemFound(ApplicationsEventArgs e);
        Task OnApplicationsScanComplete();
        Task OnApplicationsItemStartingUninstall(ApplicationsEventArgs e);
        Task OnApplicationsItemUninstalled(ApplicationsEventArgs e);
        Task OnApplicationsUninstallWorkerCompleting();
    }

    /// <summary>
    /// Blocking form of the service for synchronous callers. Wait and Result throw a failed call's
    /// exception wrapped in AggregateException.
    /// </summary>
    public class IApplicationsServiceWrapper
    {
        private readonly IApplicationsService _svc;

        public IApplicationsServiceWrapper(IApplicationsService svc)
        {
            _svc = svc;
        }

        public void StartScan(string sid) => _svc.StartScan(sid).Wait();

        public void AbortScan() => _svc.AbortScan().Wait();

        public void SetProgramsToUninstall(List<ApplicationsEventArgs> programs) => _svc.SetProgramsToUninstall(programs).Wait();

        /// <summary>
        /// Blocks until the list arrives.
        /// </summary>
        public List<ApplicationsEventArgs> GetProgramsToUninstall() => _svc.GetProgramsToUninstall().Result;

        public void SendUninstallWorkerStarting() => _svc.SendUninstallWorkerStarting().Wait();

        public void SendItemStartingUninstall(ApplicationsEventArgs item) => _svc.SendItemStartingUninstall(item).Wait();

        public void SendItemUninstalled(ApplicationsEventArgs item) => _svc.SendItemUninstalled(item).Wait();

        public void SendUninstallWorkerCompleting() => _svc.SendUninstallWorkerCompleting().Wait();
    }

    public static class ApplicationsServiceExtensions
    {
        /// <summary>
        /// Builds a new wrapper on every call; the wrapper holds only the service.
        /// </summary>
        public static IApplicationsServiceWrapper Wrapper(this IApplicationsService service)
        {
            return new IApplicationsServiceWrapper(service);
        }
    }
}
