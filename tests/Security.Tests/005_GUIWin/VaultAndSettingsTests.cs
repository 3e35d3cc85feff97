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
        /// the choices it offers, and sends each change to the service, which a later load reads back.
        /// </summary>
        [Fact]
        public void ProtectionSettings_AFreshServiceAnswersAnActionThePageOffers_AndEachChangeReachesTheService()
        {
            TestEnvironment.CleanSlate();
            _ = Av.Antivirus;
            var failover = TestEnvironment.NewFolder("failover");
            SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringResources.Text143());
            try
            {
                var applied = new bool[4];
                ScanFileExtensionSelection extensions = 0;
                JDIScanAction fresh = 0, action = 0;
                DefinitionUpdateInterval interval = 0;
                QuarantineRestoreInfo custom = null, reverted = null;
                CallAv(av =>
                {
                    // Listing the exclusions, as the page's load does, has the service read its settings afresh: none are stored.
                    av.GetOnAccessExcludedFiles();
                    fresh = av.GetOnAccessDefaultDetectedAction();
                    applied = new[]
                    {
                        av.SetOnAccessFileExtensionSelection(ScanFileExtensionSelection.IncludeCustomTypes),
                        av.SetOnAccessDefaultDetectedAction(JDIScanAction.JDIActionDeleteAndReport),
                        av.SetDefinitionUpdateInterval(DefinitionUpdateInterval.Weekly),
                        av.SetQuarantineFailoverLocation(failover),
                    };
                    extensions = av.GetOnAccessFileExtensionSelection();
                    action = av.GetOnAccessDefaultDetectedAction();
                    interval = av.GetDefinitionUpdateInterval();
                    custom = av.GetQuarantineFailoverLocation();
                    av.SetQuarantineFailoverLocation(null);
                    reverted = av.GetQuarantineFailoverLocation();
                });
                Assert.Equal(JDIScanAction.JDIActionJustReport, fresh);
                Assert.All(applied, Assert.True);
                Assert.Equal(ScanFileExtensionSelection.IncludeCustomTypes, extensions);
                Assert.Equal(JDIScanAction.JDIActionDeleteAndReport, action);
                Assert.Equal(DefinitionUpdateInterval.Weekly, interval);
                Assert.Equal(failover, custom.UserSpecifiedRestoreLocation);
                Assert.Null(reverted.UserSpecifiedRestoreLocation);
                Assert.False(string.IsNullOrEmpty(reverted.DefaultDesktopDirectoryName));
            }
            finally
            {
                CallAv(av =>
                {
                    av.SetOnAccessFileExtensionSelection(ScanFileExtensionSelection.IncludeDefaultProgramFiles);
                    av.SetOnAccessDefaultDetectedAction(JDIScanAction.JDIActionJustReport);
                });
                SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer();
            }
        }

        /// <summary>
        /// The vault's list (PasswordVaultListViewModel) shows a row per entry, sorted by the row's Title; the view
        /// command shows the row's password, read from the vault, which a locked vault refuses.
        /// </summary>
        [Fact]
        public void VaultList_ARowSortsByItsEntrysTitle_AndShowsThePasswordOnlyWhenAskedAndUnlocked()
        {
            PasswordVaultTests.Open();
            var entry = PwdManager.CreateNewEntry();
            entry.Title = "Row";
            PwdManager.SetPasswordForEntry(entry, "row secret".ToSecureString());
            entry.Save();
            var row = PwdManager.All().Select(p => new PasswordListItem(p)).Single(r => r.PwdEntry.Id == entry.Id);
            var changed = new System.Collections.Generic.List<string>();
            row.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            entry.Title = "Renamed";
            Assert.Equal(new[] { nameof(row.Title) }, changed);
            Assert.Equal("Renamed", row.Title);
            Assert.DoesNotContain("row secret", row.Password);
            row.IsPasswordShown = true;
            Assert.Contains(nameof(row.Password), changed);
            Assert.Equal("row secret", row.Password);

            PwdManager.Lock();
            Assert.Throws<AuthenticationException>(() => row.Password);
            row.IsPasswordShown = false;
            Assert.DoesNotContain("row secret", row.Password);
        }
    }
}
