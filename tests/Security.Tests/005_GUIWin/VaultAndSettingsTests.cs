using System;
using System.Linq;
using System.Security.Authentication;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using GUI.Win.Model;
using JalleLix;
using Localization;
using PWM;
using Security.Tests.EngineWin;
using Security.Tests.JalleLix;
using Utilizr;
using Xunit;

namespace Security.Tests.GUIWin
{
    /// <summary>
    /// The settings pages and the vault's page are WPF view models, which can't load under Mono (their views are
    /// PresentationFramework types); each test goes through what the page runs through: the service over IpcClients as
    /// the page calls it, and the vault's list rows over PWM.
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

        /// <summary>
        /// The vault's list (PasswordVaultListViewModel) shows a row per entry; the view command shows the row's
        /// password, read from the vault, which a locked vault refuses.
        /// </summary>
        [Fact]
        public void VaultList_ARowShowsThePasswordOnlyWhenAskedAndUnlocked()
        {
            PasswordVaultTests.Open();
            var entry = PwdManager.CreateNewEntry();
            PwdManager.SetPasswordForEntry(entry, "row secret".ToSecureString());
            entry.Save();
            var row = PwdManager.All().Select(p => new PasswordListItem(p)).Single(r => r.PwdEntry.Id == entry.Id);

            Assert.DoesNotContain("row secret", row.Password);
            row.IsPasswordShown = true;
            Assert.Equal("row secret", row.Password);

            PwdManager.Lock();
            Assert.Throws<AuthenticationException>(() => row.Password);
            row.IsPasswordShown = false;
            Assert.DoesNotContain("row secret", row.Password);
        }
    }
}
