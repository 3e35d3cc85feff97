using System;
using System.IO;
using CyleRia.Api.Requests;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Info;

namespace SharedDesktop.UI
{
    /// <summary>
    /// What the GUI has shown and done, kept as JSON in the data folder.
    /// </summary>
    public class UIState : Loadable<UIState>
    {
        /// <summary>
        /// Set once a scan has left results to show.
        /// </summary>
        public bool HasPreviousScanResults { get; set; }

        // When the GUI last did or showed something, as Unix timestamps in seconds (0: never).
        public long LoginTimestamp { get; set; }
        public long LastSmartScanCompletedUtc { get; set; }
        public long JunkLastScannedUtc { get; set; }
        public long DataBreachLastDoneUtc { get; set; }
        public long DataBreachCheckPromptShownUtc { get; set; }
        public long WhatsNewLightboxShownUtc { get; set; }
        public long AnonymousAccountErrorLastShownUtc { get; set; }
        public long LastTrialOfferUpgradeTimestamp { get; set; }
        public long EarlyRenewalOfferShownUtc { get; set; }
        public long NotificationsEstimatedPaidUpgradeUtc { get; set; }
        public long NotificationAddonUpsellShownUtc { get; set; }
        public long VpnUpsellShownUtc { get; set; }
        public long IdProtectUpsellShownUtc { get; set; }
        public long AdBlockUpsellShownUtc { get; set; }
        public long PwdVaultUpsellShownUtc { get; set; }
        public long TotalPasswordWarningShownUtc { get; set; }
        public long ExpiredAddonShownUtc { get; set; }
        public long ExpiredAccountPopupShown { get; set; }
        public long ExpiredEvaluationAccountPopupShown { get; set; }
        public long LastExpiredTrialDownloadPopupShown { get; set; }
        public long VpnAddonOrderPlacedUtc { get; set; }
        public long IdProtectAddonOrderPlacedUtc { get; set; }
        public long AdBlockAddonOrderPlacedUtc { get; set; }
        public long PwdVaultAddonOrderPlacedUtc { get; set; }
        /// <summary>
        /// When the junk and browser cleaners' tips for paid users were last shown (UTC Unix seconds).
        /// </summary>
        public long JunkEncouragementPaidLastShown { get; set; }
        public long BrowsersEncouragementPaidLastShown { get; set; }

        /// <summary>
        /// Whether the confirmation of a payment (of a paid plan, or of a temporary one) was shown.
        /// </summary>
        public bool PaymentConfirmationShownPaid { get; set; }
        public bool PaymentConfirmationShownTemporary { get; set; }

        [JsonIgnore]
        public DateTime ExpiredAccountPopupShownUtc => ExpiredAccountPopupShown.ToDateTime();

        [JsonIgnore]
        public DateTime ExpiredEvaluationAccountPopupShownUtc => ExpiredEvaluationAccountPopupShown.ToDateTime();

        [JsonIgnore]
        public bool VpnAddonOrderedWithinLast24Hours => WithinLast24Hours(VpnAddonOrderPlacedUtc);

        [JsonIgnore]
        public bool IdProtectAddonOrderedWithinLast24Hours => WithinLast24Hours(IdProtectAddonOrderPlacedUtc);

        [JsonIgnore]
        public bool AdBlockAddonOrderedWithinLast24Hours => WithinLast24Hours(AdBlockAddonOrderPlacedUtc);

        [JsonIgnore]
        public bool PwdVaultAddonOrderedWithinLast24Hours => WithinLast24Hours(PwdVaultAddonOrderPlacedUtc);

        public int EvaluationCountdownNotificationSeriesIndex { get; set; }
        public int LastEvaluationCountdownNotificationDayShown { get; set; }
        public long LastShownNotificationId { get; set; }
        public bool TrialOfferUpgradeShownOnce { get; set; }
        public bool AutoTrialUpgraded { get; set; }
        public bool TrialRevertedOnce { get; set; }
        public bool FreeUserRealtimeShownForCurrentSmartScan { get; set; }
        public bool JunkEncouragementShown { get; set; }
        public bool BrowsersEncouragementShown { get; set; }
        public bool SuppressKillswitchActivatedWarnings { get; set; }

        /// <summary>
        /// The account API's split tests the user is in.
        /// </summary>
        public SplitTestResponse SplitTestInfo { get; set; } = new SplitTestResponse();

        /// <summary>
        /// Another user signed in: everything the GUI kept is forgotten.
        /// </summary>
        public static void ResetForDifferentUser()
        {
            File.Delete(Instance.LoadPath);
            ReloadInstance();
        }

        /// <summary>
        /// The account is paid now: the trial's and the expired account's reminders start again from nothing.
        /// </summary>
        public static void ResetForNowPaidAccount()
        {
            var state = Instance;
            state.EvaluationCountdownNotificationSeriesIndex = 0;
            state.LastEvaluationCountdownNotificationDayShown = 0;
            state.TrialOfferUpgradeShownOnce = false;
            state.LastTrialOfferUpgradeTimestamp = 0;
            state.ExpiredAccountPopupShown = 0;
            state.ExpiredEvaluationAccountPopupShown = 0;
            state.LastExpiredTrialDownloadPopupShown = 0;
            state.NotificationsEstimatedPaidUpgradeUtc = 0;
            SaveInstance();
        }

        private static bool WithinLast24Hours(long timestamp) => timestamp > 0 && DateTime.UtcNow - timestamp.ToDateTime() < TimeSpan.FromHours(24);

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "UIState.json");
        }
    }
}
