using System;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using JalleLix;
using Localization;
using Security.Tests.JalleLix;
using Xunit;

namespace Security.Tests.GUIWin
{
    /// <summary>
    /// The settings pages are WPF view models, which can't load under Mono (their views are
    /// PresentationFramework types); the test goes through what the page runs through: the service over IpcClients as
    /// the page calls it.
    /// </summary>
    public class VaultAndSettingsTests
    {
        private static void CallAv(Action<IAntivirusServiceWrapper> call) => IpcClients.EndInvoke(IpcClients.Invoke<IAntivirusService>(av => call(av.Wrapper())));

        /// <summary>
        /// The real-time protection page (ProtectionSettingsViewModel) loads by picking the service's answers out of
        /// the choices it offers: a fresh service's on-access action is one of them.
        /// </summary>
        [Fact]
        public void ProtectionSettings_AFreshServiceAnswersAnActionThePageOffers()
        {
            TestEnvironment.CleanSlate();
            _ = Av.Antivirus;
            SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringResources.Text143());
            try
            {
                JDIScanAction fresh = 0;
                CallAv(av =>
                {
                    // Listing the exclusions, as the page's load does, has the service read its settings afresh: none are stored.
                    av.GetOnAccessExcludedFiles();
                    fresh = av.GetOnAccessDefaultDetectedAction();
                });
                Assert.Equal(JDIScanAction.JDIActionJustReport, fresh);
            }
            finally { SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer(); }
        }
    }
}
