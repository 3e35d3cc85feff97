using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Localization;
using Security.Tests.JalleLix;
using Utilizr;
using Xunit;

namespace Security.Tests.EngineWin
{
    /// <summary>
    /// The sign-in's engine setup (LoginViewModel.WaitForSDKAndComplete) against the antivirus service over IPC.
    /// </summary>
    public class SignInTests
    {
        [Fact]
        public void TheEngineSetup_InstallsTheDriverWhenNoneIsRecorded_SoRealtimeProtectionComesOn()
        {
            // Read only for what its getter does; the value is discarded.
            _ = Av.Antivirus;
            // Record no driver, so the setup has to install one before realtime protection can
            // come on.
            Loadable<DriverState>.Instance.OnAccessDriverInstalled = false;
            SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringResources.Text143());
            try
            {
                AvOperationResult failed = null, withoutDriver = null;
                var on = false;
                // Before the setup, enabling realtime fails for want of a running driver, so the
                // later success can only come from the setup.
                IpcClients.EndInvoke(IpcClients.Invoke<IAntivirusService>(av => withoutDriver = av.Wrapper().EnableRealtimeScanner(silent: true, unpause: true)));
                Assert.Equal(AvOperationError.AV_REALTIME_ACTIVATION_FAIL_DRIVER_NOT_RUNNING, withoutDriver.ErrorFlags);
                DalrotiaSDK.InitialiseSDKWithGUIProcess(null, enableRealtime: true, hideRealtimeTrayNotification: true, r => failed = r);
                IpcClients.EndInvoke(IpcClients.Invoke<IAntivirusService>(av =>
                {
                    on = av.Wrapper().IsRealtimeEnabled();
                    // Pause the scanner again, after its state is read, so it isn't left on.
                    av.Wrapper().PauseRealtimeScanner(true, false, false);
                }));
                // failed stays null unless the setup's callback hands back a result.
                Assert.Null(failed);
                Assert.True(on);
            }
            finally { SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer(); }
        }
    }
}
