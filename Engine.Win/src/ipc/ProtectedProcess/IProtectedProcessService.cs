using System.Threading.Tasks;
using Utilizr.IPC;

namespace Engine.Win.ipc.ProtectedProcess
{
    /// <summary>
    /// Served by the protected service process to the worker it starts (run-service): what needs the protected
    /// process's rights, Security Center and starting the GUI in the user's session.
    /// </summary>
    public interface IProtectedProcessService : IDuplexService
    {
        Task RegisterWsc();
        Task UpdateWscState(bool realtimeEnabled, long itemsFound);
        /// <summary>
        /// Starts the GUI after delayMs.
        /// </summary>
        Task LaunchAppDelayed(bool launchAsUser, int delayMs, bool hideForPaid, bool isPostUpdate);
        /// <summary>
        /// Once the worker is up, sets Security Center from the realtime state the worker reports.
        /// </summary>
        Task RefreshWscStateWhenLoaded(bool threatsFound);
    }

    public interface IProtectedProcessServiceCallbacks : ICallbackContext
    {
        Task OnChildExit();
        Task<bool> OnRequestRealtimeEnabledStatus();
    }

    public class IProtectedProcessServiceWrapper
    {
        private readonly IProtectedProcessService _svc;

        public IProtectedProcessServiceWrapper(IProtectedProcessService svc)
        {
            _svc = svc;
        }

        public void RegisterWsc() => _svc.RegisterWsc().Wait();

        public void UpdateWscState(bool realtimeEnabled, long itemsFound) => _svc.UpdateWscState(realtimeEnabled, itemsFound).Wait();

        public void LaunchAppDelayed(bool launchAsUser, int delayMs, bool hideForPaid, bool isPostUpdate) => _svc.LaunchAppDelayed(launchAsUser, delayMs, hideForPaid, isPostUpdate).Wait();

        public void RefreshWscStateWhenLoaded(bool threatsFound) => _svc.RefreshWscStateWhenLoaded(threatsFound).Wait();
    }

    public static class ProtectedProcessServiceExtensions
    {
        public static IProtectedProcessServiceWrapper Wrapper(this IProtectedProcessService service)
        {
            return new IProtectedProcessServiceWrapper(service);
        }
    }
}
