using System.Threading.Tasks;
using Utilizr.IPC;

namespace Engine.Win.ipc.SSApp
{
    /// <summary>
    /// The application's own updates.
    /// </summary>
    public interface ISSAppService : IDuplexService
    {
        /// <summary>
        /// Asks the update service for a newer version; the answer reaches every client through the callbacks.
        /// </summary>
        Task CheckForUpdates(string reason, bool isUserAction, bool isRepair);
    }

    public interface ISSAppServiceCallbacks : ICallbackContext
    {
        Task OnUpdateFound(bool isUserAction);
        Task OnNoUpdateRequired(bool isUserAction);
        Task OnUpdateFailed(bool isUserAction, string errorMessage);
    }

    public class ISSAppServiceWrapper
    {
        private readonly ISSAppService _svc;

        public ISSAppServiceWrapper(ISSAppService svc)
        {
            _svc = svc;
        }

        public void CheckForUpdates(string reason, bool isUserAction, bool isRepair) => _svc.CheckForUpdates(reason, isUserAction, isRepair).Wait();
    }

    public static class SSAppServiceExtensions
    {
        public static ISSAppServiceWrapper Wrapper(this ISSAppService service)
        {
            return new ISSAppServiceWrapper(service);
        }
    }
}
