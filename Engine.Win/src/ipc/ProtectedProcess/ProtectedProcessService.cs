using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Branding.Desktop;
using SCAPISharp;
using Utilizr;
using Utilizr.Async;
using Utilizr.Info;

namespace Engine.Win.ipc.ProtectedProcess
{
    /// <summary>
    /// Security Center through SCAPISharp's Scapi, and the GUI's start. The protected process hosts it at ADDRESS.
    /// </summary>
    public class ProtectedProcessService : DuplexService<IProtectedProcessServiceCallbacks>, IProtectedProcessService
    {
        public const string ADDRESS = "ProtectedProcessService";

        private readonly Scapi _scapi = new Scapi();

        /// <summary>
        /// The GUI program, which is also the product Security Center opens to fix what it reports.
        /// </summary>
        public static string GuiPath => Path.Combine(AppInfo.AppDirectory, Loadable<Config>.Instance.BrandName + ".exe");

        public async Task RegisterWsc() => _scapi.RegisterProduct(GuiPath, Loadable<Config>.Instance.BrandDisplayName);

        public async Task UpdateWscState(bool realtimeEnabled, long itemsFound)
        {
            _scapi.UpdateProductState(realtimeEnabled ? SCAPI_PRODUCT_STATE.SCAPI_PROVIDER_STATE_ON : SCAPI_PRODUCT_STATE.SCAPI_PROVIDER_STATE_OFF, true);
            var scan = itemsFound > 0 ? WSC_SECURITY_PRODUCT_SUBSTATUS.WSC_SECURITY_PRODUCT_SUBSTATUS_ACTION_RECOMMENDED : WSC_SECURITY_PRODUCT_SUBSTATUS.WSC_SECURITY_PRODUCT_SUBSTATUS_NO_ACTION;
            _scapi.UpdateAvSubStatus(scan, WSC_SECURITY_PRODUCT_SUBSTATUS.WSC_SECURITY_PRODUCT_SUBSTATUS_NO_ACTION, WSC_SECURITY_PRODUCT_SUBSTATUS.WSC_SECURITY_PRODUCT_SUBSTATUS_NO_ACTION);
        }

        /// <summary>
        /// The GUI starts in the session of the user this process runs as. Its switches for a hidden start and for the
        /// first start after an update are the GUI's own and not known here, so it starts plain.
        /// </summary>
        public async Task LaunchAppDelayed(bool launchAsUser, int delayMs, bool hideForPaid, bool isPostUpdate)
        {
            Sleeper.Sleep(delayMs);
            Process.Start(new ProcessStartInfo(GuiPath) { UseShellExecute = false }).Dispose();
        }

        public async Task RefreshWscStateWhenLoaded(bool threatsFound)
        {
            ServiceMutex.ServiceImplRunning.WaitOne();
            var enabled = false;
            InvokeAll(c =>
            {
                var answer = c.OnRequestRealtimeEnabledStatus();
                enabled |= answer.Result;
                return answer;
            });
            await UpdateWscState(enabled, threatsFound ? 1 : 0);
        }

        /// <summary>
        /// Called by the protected process when it stops: its worker exits too.
        /// </summary>
        public void ExitChild() => InvokeAll(c => c.OnChildExit());
    }
}
