using System.Threading.Tasks;
using SystemToolsWindows.StartupItems;
using Utilizr.IPC;

namespace Engine.Win.ipc.StartupPrograms
{
    /// <summary>
    /// The startup manager. A scan returns once started; its items and its end arrive through the callbacks.
    /// </summary>
    public interface IStartupProgramService : IDuplexService
    {
        Task Scan(string sid);
        /// <summary>
        /// True when the item is now in the state asked for.
        /// </summary>
        Task<bool> ApplyStateChange(StartupProgramEventArgs item, bool enabled, string sid);
        Task Stop();
    }

    public interface IStartupProgramServiceCallbacks : ICallbackContext
    {
        Task OnStartupProgramsScanStarted();
        Task OnStartupProgramsLocationScanning(StartupProgramLocationScanningEventArgs e);
        Task OnStartupProgramsItemFound(StartupProgramEventArgs e);
        Task OnStartupProgramsScanComplete();
    }

    public class IStartupProgramServiceWrapper
    {
        private readonly IStartupProgramService _svc;

        public IStartupProgramServiceWrapper(IStartupProgramService svc)
        {
            _svc = svc;
        }

        public void Scan(string sid) => _svc.Scan(sid).Wait();

        public bool ApplyStateChange(StartupProgramEventArgs item, bool enabled, string sid) => _svc.ApplyStateChange(item, enabled, sid).Result;

        public void Stop() => _svc.Stop().Wait();
    }

    public static class StartupProgramServiceExtensions
    {
        public static IStartupProgramServiceWrapper Wrapper(this IStartupProgramService service)
        {
            return new IStartupProgramServiceWrapper(service);
        }
    }
}
