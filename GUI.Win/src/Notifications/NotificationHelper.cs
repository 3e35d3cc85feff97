/*
 * Decides when the desktop app shows tray notifications, upsells and account prompts, and builds
 * each one before passing it to the notification manager. A timer calls PopupTimerCallback, which
 * refreshes the download watcher and then, under a non-blocking lock, runs RunScheduledPopups: a
 * fixed-priority cascade of Run* checks where the first one that shows something ends the tick.
 * Each Run* method reads account state and the persisted UIState timestamps, shows its
 * notification through a Show* method, then stamps UIState and saves it, which throttles the next
 * tick. The Show* methods also serve event-driven callers such as scans, VPN state changes,
 * updates and removable drives. Every path ends in one of the ShowDefaultAdhocNotification
 * overloads or in a NotificationManager call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using JalleLix;
using Branding.Desktop;
using Engine.Win;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.UrlBlock;
using static Engine.Win.SSApp;
using GUI.Win.Notifications.Args;
using GUI.Win.Util;
using GUI.Win.ViewModel;
using GUI.Win.ViewModel.SmartScan;
using GetText;
using SharedDesktop;
using SharedDesktop.Notifications;
using SharedDesktop.Notifications.EventArgs;
using SharedDesktop.UI;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.Api;
using CyleRia.Api.Requests;
using CyleRia.User;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Rest;
using Utilizr.VPN;
using Utilzr.WPF.Util;
using Utilizr.Windows;
using webshield.client.RestApi;
using Action = System.Action;

namespace GUI.Win.Notifications
{
    /// <summary>
    /// Process-wide singleton reached through Instance; the private constructor starts the popup
    /// timer and the download watcher, and the static constructor wires paid-upgrade tracking and
    /// the trial-offer wait loop.
    /// </summary>
    public class NotificationHelper
    {
        /// <summary>
        /// One minute in milliseconds: 60 * 1000 = 60,000. Static initializers run in textual
        /// order, so this is set before _hour and _day read it through MINUTE and HOUR.
        /// </summary>
        private static readonly long _minute = 60 * SECOND;
        /// <summary>
        /// Hour length in milliseconds, 3,600,000 by default; not readonly because
        /// UpdateTimerIntervals shrinks it to two minutes when the speedup file exists.
        /// </summary>
        private static long _hour = 60*MINUTE;
        /// <summary>
        /// Day length in milliseconds, 86,400,000 by default; UpdateTimerIntervals sets it to five
        /// minutes in speedup mode, which shortens every DAY-based cooldown below.
        /// </summary>
        private static long _day = 24*HOUR;
        /// <summary>
        /// Timer period in minutes; the 5 here is replaced by UpdateTimerIntervals (15, or 1 in
        /// speedup mode) before the constructor creates the timer.
        /// </summary>
        private static int _timerCallbackMinutes = 5;

        private const string _logCat = "notifications";

        /// <summary>
        /// Backing field for the lazily created singleton.
        /// </summary>
        private static NotificationHelper _instance;
        /// <summary>
        /// Drives PopupTimerCallback; both due time and period come from _timerCallbackMinutes *
        /// MINUTE.
        /// </summary>
        private readonly Timer _popupTimer;
        /// <summary>
        /// Raises FileDownloaded, which can lead to the expired-trial download popup; it is only
        /// watching while the account is an expired evaluation.
        /// </summary>
        private DownloadWatcher _downloadWatcher;
        /// <summary>
        /// Last VPN state that produced a notification; VpnDisconnected reads it so that repeated
        /// disconnects show only one notification.
        /// </summary>
        private ConnectionState _lastNotificationState;

        /// <summary>
        /// Base unit for the time properties below; every cooldown in this class is expressed in
        /// milliseconds.
        /// </summary>
        private static Int64 SECOND
        {
            get { return (1000); }
        }
        /// <summary>
        /// MINUTE always reads _minute, which stays fixed at 60,000 ms; only HOUR and DAY change
        /// with speedup mode.
        /// </summary>
        private static Int64 MINUTE
        {
            get { return _minute; }
        }
        private static Int64 HOUR
        {
            get { return _hour; }
        }
        private static Int64 DAY
        {
            get { return _day; }
        }

        /// <summary>
        /// Creates the instance on first access with the null-coalescing assignment; the private
        /// constructor then sets up the timer and watcher.
        /// </summary>
        public static NotificationHelper Instance
        {
            get { return _instance ?? (_instance = new NotificationHelper()); }
        }

        /// <summary>
        /// Runs once before the first use of the type. It keeps
        /// NotificationsEstimatedPaidUpgradeUtc current, which the anonymous-account check and the
        /// addon upsells use to delay themselves after an upgrade, and starts the trial-offer loop.
        /// </summary>
        static NotificationHelper()
        {
            // Records the moment an account becomes paid so that the upsells can wait 1, 7, 10 or
            // 14 days after the upgrade.
            AppState.AccountUpgradedToPaid += (s, e) =>
            {
                UIState.Instance.NotificationsEstimatedPaidUpgradeUtc = DateTime.UtcNow.ToUnixTimestamp();
                UIState.SaveInstance();
            };

            // Fills in the upgrade time for accounts that are already paid but have no stored
            // value (0), so that the delays count from the first start that sees the account as
            // paid.
            if (Account.Instance.IsPaid && UIState.Instance.NotificationsEstimatedPaidUpgradeUtc == 0)
            {
                UIState.Instance.NotificationsEstimatedPaidUpgradeUtc = DateTime.UtcNow.ToUnixTimestamp();
                UIState.SaveInstance();
            }

            try
            {
                // Starts a background worker that never exits: each time the StartTrial mutex is
                // signalled it shows the trial offer, then waits again.
                AsyncHelper.BeginExecute(() =>
                {
                    while (true)
                    {
                        // Blocks with an infinite timeout until another part of the program
                        // signals StartTrial.
                        Mutexes.StartTrial.SafeWaitOne(Timeout.Infinite, false);
                        // Touching Instance here also creates the singleton if nothing else has
                        // created it yet.
                        Instance.ShowTrialOfferAndDoUpgrade();
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex, ".ctor");
            }
        }

        /// <summary>
        /// Set only by ShowSuccessfulAutoUpdate after the manager accepted the update notification.
        /// </summary>
        public static bool ShownSuccessfullyUpdated { get; private set; }
        /// <summary>
        /// Set only by VpnKillswitchEnabledPostUpdate after the manager accepted its notification.
        /// </summary>
        public static bool ShownKillswitchEnabled { get; private set; }

        /// <summary>
        /// The order matters: the dictionary must exist before ResetFirstThreatCategories fills it,
        /// and UpdateTimerIntervals must run before the timer is created so the first due time uses
        /// 15 or 1 minute rather than the initial 5.
        /// </summary>
        private NotificationHelper()
        {
            _shownFirst = new Dictionary<ScanItemCategory, bool>();
            // Puts a false entry for every ScanItemCategory value so that the indexer in
            // ShowFirstThreat never meets a missing key.
            ResetFirstThreatCategories();
            // _popupTimer is still null at this point, so this call only sets the interval fields
            // and returns before calling Change.
            UpdateTimerIntervals();
            // First tick after one period and then every period, e.g. 15 * 60,000 = 900,000 ms
            // normally or 60,000 ms in speedup mode.
            _popupTimer = new Timer(PopupTimerCallback, null, (_timerCallbackMinutes * MINUTE), (_timerCallbackMinutes * MINUTE));

            // Download watcher failures are logged and swallowed so that the helper and its popup
            // timer still work without it.
            try
            {
                _downloadWatcher = new DownloadWatcher();
                _downloadWatcher.FileDownloaded += DownloadWatcherOnFileDownloaded;
                // Account type changes can move the account into or out of expired evaluation, so
                // the watcher state is rechecked on each change as well as on each timer tick.
                AppState.AccountTypeChanged += (sender,args) => UpdateDownloadWatcher();
                UpdateDownloadWatcher();
            }
            catch (Exception exc)
            {
                Log.Exception(_logCat, exc, ".ctor");
            }
        }

        /// <summary>
        /// Keeps the watcher running only for expired evaluation accounts. Exceptions are logged
        /// and rethrown, so callers (the constructor, the account-type handler and
        /// PopupTimerCallback) decide whether to swallow them.
        /// </summary>
        private void UpdateDownloadWatcher()
        {
            try
            {
                if (Account.Instance.IsExpiredEvaluation)
                    _downloadWatcher.StartWatching();
                else
                    _downloadWatcher.StopWatching();

            }
            catch (Exception exc)
            {
                Log.Exception(_logCat, exc, ".ctor");
                throw;
            }
        }

        /// <summary>
        /// Shows the expired-trial download popup at most once every 72 hours, and only for
        /// evaluations expired for over 60 days. The rechecks guard against events that arrive
        /// after the account state has changed.
        /// </summary>
        private void DownloadWatcherOnFileDownloaded(object sender, EventArgs e)
        {
            if (!Account.Instance.IsExpiredEvaluation)
                return;

            if (!Account.Instance.IsExpiredEvaluationOver60Days)
                return;

            // A never-set timestamp converts to a far-past time, so the first qualifying download
            // shows at once.
            var lastShownUtc = UIState.Instance.LastExpiredTrialDownloadPopupShown.ToDateTime();
            // The 72 hours are real clock hours and do not follow the HOUR speedup value.
            var showTimeUtc = lastShownUtc.AddHours(72);
            if (DateTime.UtcNow < showTimeUtc)
                return;

            AppState.NotificationManager.ShowNotification(new ExpiredNotificationArgs(ExpiredNotificationArgs.Mode.ExpiredTrialOver60DaysFileDownload));

            // The timestamp is written after ShowNotification whether or not it returned true, so
            // a refused popup still starts the 72-hour wait.
            UIState.Instance.LastExpiredTrialDownloadPopupShown = DateTime.UtcNow.ToUnixTimestamp();
            UIState.SaveInstance();
        }

        /// <summary>
        /// Switches between normal and speedup timing, chosen by whether Files.SpeedupPopupsPath
        /// exists, and retimes the running timer. Errors are logged at info level and the previous
        /// values stay in force.
        /// </summary>
        public void UpdateTimerIntervals()
        {
            try
            {
                if (File.Exists(Files.SpeedupPopupsPath))
                {
                    // Speedup values: HOUR = 2 min (120,000 ms), DAY = 5 min (300,000 ms), so a
                    // 12-hour cooldown becomes 24 minutes and a 10-day one 50 minutes.
                    _hour = (2 * MINUTE);
                    _day = (5 * MINUTE);
                    _timerCallbackMinutes = 1;
                }
                else
                {
                    // Restores the defaults. DAY is computed from the HOUR property, which reads
                    // the _hour value just set on the line above, giving 24 * 3,600,000 =
                    // 86,400,000 ms.
                    _hour = (60 * MINUTE);
                    _day = (24 * HOUR);
                    _timerCallbackMinutes = 15;
                }

                // True only during the constructor call, before the timer exists.
                if (_popupTimer == null)
                    return;

                // Applies the new period from now on: the next tick comes after one full period
                // rather than at the old schedule.
                _popupTimer.Change((_timerCallbackMinutes * MINUTE), (_timerCallbackMinutes * MINUTE));
            }
            catch (Exception exc)
            {
                Log.Info("[UpdateTimerIntervals():" + exc.Message);
            }
        }

        /// <summary>
        /// Guards RunScheduledPopups so that overlapping timer ticks do not run the cascade at the
        /// same time.
        /// </summary>
        private readonly object POPUP_SCHEDULE_LOCK = new object();
        /// <summary>
        /// Timer ticks run on thread-pool threads. The watcher refresh runs on every tick, even
        /// when the popup cascade is skipped.
        /// </summary>
        private void PopupTimerCallback(object state)
        {
            try
            {
                UpdateDownloadWatcher();
            }
            catch (Exception exc)
            {
                Log.Exception(_logCat, exc, ".ctor");
            }

            try
            {
                // this avoids locks from piling up if several popup scheduling attempts are going on at once
                if (Monitor.TryEnter(POPUP_SCHEDULE_LOCK))
                {
                    // Runs only when this tick took the lock; a tick that finds the cascade busy
                    // skips popups entirely instead of waiting.
                    RunScheduledPopups();
                }
            }
            catch (Exception exc)
            {
                Log.Exception(_logCat, exc, "RunScheduledPopups()");
            }
            finally
            {
                try
                {
                    // Exit is attempted even when TryEnter returned false; in that case
                    // Monitor.Exit throws SynchronizationLockException, which the empty catch
                    // swallows.
                    Monitor.Exit(POPUP_SCHEDULE_LOCK);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Shows at most one scheduled item per call: each Run* returns true only when it showed or
        /// did its work, which stops the cascade, so the order below sets priority. Also callable
        /// directly, outside the timer lock.
        /// </summary>
        public void RunScheduledPopups()
        {
            // No scheduled popups before login; every check below depends on account data.
            if (!AppState.IsLoggedIn)
            {
                return;
            }

            // High priority
            if (RunScheduledEvaluationPopup())
            {
                return;
            }

            if (RunScheduledAutoTrialUpgrade())
            {
                return;
            }

            if (RunScheduledFreeUserTrialUpgradeOffer())
            {
                return;
            }

            if (RunScheduledEarlyRenewalOffer())
            {
                return;
            }

            if (RunAccountEmailErrorAnonymousAccounts())
            {
                return;
            }

            if (RunScheduledEvaluationExpiredPopup())
            {
                return;
            }

            if (RunScheduledExpiredPopup())
            {
                return;
            }

            if (RunScheduledTotalPasswordNotSetupPopup())
            {
                return;
            }

            if (RunScheduledVpnUpsell())
            {
                return;
            }

            if (RunScheduledIdProtectUpsell())
            {
                return;
            }

            if (RunScheduledAdblockUpsell())
            {
                return;
            }

            if (RunScheduledPwdVaultUpsell())
            {
                return;
            }

            if (RunScheduledAddonExpired())
            {
                return;
            }

            // Low priority
            if (RunScheduledFeatureEncouragement())
            {
                return;
            }

            if (RunScheduledPaidFeatureEncouragement())
            {
                return;
            }

            if (RunScheduledFreeUserRealtimeNag())
            {
                return;
            }

            if(RunWhatsNewLightbox())
            {
                return;
            }

            if(RunDataBreachCheckPrompt())
            {
                return;
            }

            // Last resort: a server-defined notification, tried only when every earlier check
            // returned false.
            RunApiDrivenNotification();
        }

        /// <summary>
        /// Trial countdown: shows one notification per distinct value of DaysUntilExpiry while 0 to
        /// 7 days remain on an unexpired evaluation.
        /// </summary>
        private bool RunScheduledEvaluationPopup()
        {
            if (!Account.Instance.IsEvaluationTrial)
                return false;

            if (Account.Instance.IsExpiredEvaluation)
                return false;

            var daysLeft = Account.Instance.DaysUntilExpiry;
            // Only the final week qualifies, e.g. daysLeft 7 passes, 8 is rejected, and a negative
            // value is rejected too.
            if ((daysLeft >= 8)
                || (daysLeft < 0))
            {
                return false;
            }

            int lastShownDay = UIState.Instance.LastEvaluationCountdownNotificationDayShown;
            // Stops a second notification for the same day count; when daysLeft drops from 5 to 4
            // the next tick qualifies again.
            if (daysLeft == lastShownDay)
            {
                return false;
            }

            var currentSeriesIndex = UIState.Instance.EvaluationCountdownNotificationSeriesIndex;
            // GetModeForCountdown may move currentSeriesIndex through the ref argument; the
            // adjusted value plus one is what gets saved, so the next countdown continues the
            // series.
            var mode = EvaluationTrayNotificationArgs.GetModeForCountdown(ref currentSeriesIndex, true);


            var shown = AppState.NotificationManager.ShowNotification(new EvaluationTrayNotificationArgs(mode));
            // The day and series index are saved only when the manager accepted the notification,
            // so a refused notification is retried on the next tick.
            if (shown)
            {
                UIState.Instance.LastEvaluationCountdownNotificationDayShown = daysLeft;
                UIState.Instance.EvaluationCountdownNotificationSeriesIndex = currentSeriesIndex + 1;
                UIState.SaveInstance();
            }

            return shown;
        }

        /// <summary>
        /// Starts a trial once for free-scan accounts by calling the API, unless the trial was
        /// reverted before, evaluation length is under 1, or install options turn it off.
        /// </summary>
        private bool RunScheduledAutoTrialUpgrade()
        {
            // only do this once for now and only check once
            if (!Account.Instance.IsFreeScanTrial)
                return false;

            if (UIState.Instance.AutoTrialUpgraded)
                return false;

            if (UIState.Instance.TrialRevertedOnce)
                return false;

            if (Account.Instance.EvaluationLength < 1)
                return false;

            if (InstallOptions.Instance.TrialOptions.DisableAutoTrialUpgrade)
                return false;

            // Unless NoAutoDelay is set, waits a full day after login: a login at 10:00 qualifies
            // from 10:00 the next day.
            if (!InstallOptions.Instance.TrialOptions.NoAutoDelay)
            {
                DateTime loginTime = UIState.Instance.LoginTimestamp.ToDateTime();
                // If they logged in less than 24h ago, do nothing yet
                if ((loginTime + TimeSpan.FromDays(1)) > DateTime.UtcNow)
                    return false;
            }

            try
            {
                // If the request throws, the catch returns false without setting
                // AutoTrialUpgraded, so the upgrade is attempted again on later ticks.
                AppState.APIClient.ExecuteRequest(new SendUserTrialRequest());
                // The activation notification's result is ignored; a successful request alone
                // marks the upgrade done.
                ShowActiviationComplete(false);
                UIState.Instance.AutoTrialUpgraded = true;
                UIState.SaveInstanceAsync();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, ".ctor");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Offers the trial upgrade to free-scan accounts: first 4 hours after login, then every 2
        /// days. The NoDelay install option skips both waits.
        /// </summary>
        private bool RunScheduledFreeUserTrialUpgradeOffer()
        {
            // only do this once for now and only check once
            if (!Account.Instance.IsFreeScanTrial)
                return false;

            if (UIState.Instance.TrialRevertedOnce)
                return false;

            if (Account.Instance.EvaluationLength < 1)
                return false;

            bool noDelay = InstallOptions.Instance.TrialOptions.NoDelay;
            // The first eligible tick only starts the clock by storing now and shows nothing,
            // unless NoDelay is set.
            if (UIState.Instance.LastTrialOfferUpgradeTimestamp <= 0 && !noDelay)
            {
                UIState.Instance.LastTrialOfferUpgradeTimestamp = DateTime.UtcNow.ToUnixTimestamp();
                UIState.SaveInstance();
                return false;
            }

            // Before the first offer the wait counts from the login time (login + 4 h); after that
            // from the last offer (last + 2 days).
            DateTime compareWithUtc = (UIState.Instance.TrialOfferUpgradeShownOnce
                                       ? UIState.Instance.LastTrialOfferUpgradeTimestamp.ToDateTime().AddDays(2)
                                       : UIState.Instance.LoginTimestamp.ToDateTime().AddHours(4));
            if (compareWithUtc > DateTime.UtcNow && !noDelay)
                return false;

            // The offer time and the shown-once flag are saved before showing, so a refused
            // notification still waits the full 2 days.
            UIState.Instance.LastTrialOfferUpgradeTimestamp = DateTime.UtcNow.ToUnixTimestamp();
            UIState.Instance.TrialOfferUpgradeShownOnce = true;
            UIState.SaveInstance();

            return AppState.NotificationManager.ShowNotification(new EvalutationUpgradeOfferEventArgs(false));
        }

        /// <summary>
        /// Announces that the scheduled scan pauses or resumes for game mode. The paused notice
        /// sets overrideGameMode so it appears while gaming; the resumed notice does not.
        /// </summary>
        public bool ShowGameModeScanPausedResumed(bool inGameMode, bool delay = true)
        {
            var baseMessage = L._i("Our scheduled scan is on pause while you game. Have fun!");

            //give the game ui time to pop up
            if (inGameMode)
            {
                if (delay)
                {
                    //give the game ui time to pop up
                    Utilizr.Async.Sleeper.Sleep(5000);
                }
                
                return ShowDefaultAdhocNotification(
                    keyName: "game_mode_paused",
                    title: baseMessage,
                    text: L._i("{0} will remind you about malware and the latest news during your game.",
                               () => L.args(Config.Instance.BrandDisplayName)),
                    notificationType: NotificationType.GamingModePauseResume,
                    timeoutMs: 20000, 
                    overrideSilentMode: false, 
                    overrideGameMode: true);
            }

            // not in game mode
            return ShowDefaultAdhocNotification(
                keyName: "game_mode_resumed",
                title:   baseMessage,
                text:    L._i("{0} will watch for malware and remind you when there's news.",
                              () => L.args(Config.Instance.BrandDisplayName)),
                notificationType: NotificationType.GamingModePauseResume,
                timeoutMs: 20000,
                overrideSilentMode: false,
                overrideGameMode: false);
        }

        /// <summary>
        /// Paid accounts eligible for pre-renewal see the early renewal offer at most once every 10
        /// DAY periods, 10 days normally or 50 minutes in speedup mode.
        /// </summary>
        private bool RunScheduledEarlyRenewalOffer()
        {
            if (!Account.Instance.IsPaid)
                return false;
            if (!Account.Instance.PreRenewalEligible)
                return false;

            var lastUtc = UIState.Instance.EarlyRenewalOfferShownUtc.ToDateTime();
            if (lastUtc.AddMilliseconds(DAY * 10) > DateTime.UtcNow)
                return false;

            // The timestamp is stored only when the offer was shown, so a refused offer is retried
            // on the next tick.
            var result = ShowEarlyRenewalOffer();
            if (result)
            {
                UIState.Instance.EarlyRenewalOfferShownUtc = DateTime.UtcNow.ToUnixTimestamp();
                UIState.SaveInstanceAsync();
            }
            return result;
        }

        /// <summary>
        /// Builds the renewal offer. When PreRenewalDiscount is positive, the title and button name
        /// the discount as currency, e.g. 1500 / 100.0 = 15.0 formatted with the C format
        /// specifier.
        /// </summary>
        public bool ShowEarlyRenewalOffer()
        {
            var localDiscount = Account.Instance.PreRenewalDiscount/100.0;
            var brand = Config.Instance.BrandDisplayName;

            // This value is passed as the body text, while a fixed heading is passed as the title
            // below.
            var title = (localDiscount > 0 ? L._i("Renew {0} ({1:C} off! Tomorrow only!)", () => L.args(brand, localDiscount)) : L._i("Renew {0}", () => L.args(brand)));

            // Opens the renewal checkout through the website login with the tray notification as
            // origin.
            Action click = () =>
                {
                    AppState.WebsiteLinks.LoginToWebsite(
                        SS_URL.RenewAccount,
                        SS_URL_ORIGIN.TrayNotification,
                        SS_URL_ACTION.SingleProductCheckout);
                };

            return ShowDefaultAdhocNotification(
                keyName: "Early Renewal Offer",
                title: L._i("Keep your Critical Protection", () => L.args(brand)),
                text: title,
                notificationType: NotificationType.GetMoreOut,
                buttonText: (localDiscount > 0 ? L._i("Get {0:C} off!", () => L.args(localDiscount)) : L._i("Renew Now")),
                buttonAction: click,
                closeButtonText: L._i("Remind Me Later"),
                timeoutMs: null);
        }

        /// <summary>
        /// Tells paid accounts whose email is not valid how to fix the account, at most once per 6
        /// HOUR periods, and not within 90 minutes of the estimated paid upgrade.
        /// </summary>
        bool RunAccountEmailErrorAnonymousAccounts()
        {
            if (!Account.Instance.IsPaid)
                return false; // we only want to tell people who have purchased about this
            
            // MINUTE * 90 = 5,400,000 ms; an upgrade stamp later than now minus 90 minutes means
            // the upgrade is too recent.
            if(UIState.Instance.NotificationsEstimatedPaidUpgradeUtc > DateTime.UtcNow.AddMilliseconds(-MINUTE * 90).ToUnixTimestamp())
                return false; // the user literally upgraded to paid in the last 90 minutes
            
            if (Details.Instance.HasValidEmail)
                return false; // no issues here

            if(string.IsNullOrEmpty(Details.Instance.EmailAddress))
                return false; // don't notify for this. they probably logged out manually and created an anonymous account

            // HOUR * 6 is 6 hours normally but 12 minutes in speedup mode.
            if(UIState.Instance.AnonymousAccountErrorLastShownUtc > DateTime.UtcNow.AddMilliseconds(-HOUR * 6).ToUnixTimestamp())
                return false; // don't show more than once per 6 hours

            // Stored before showing, so a refused notification still waits the full 6 hours.
            UIState.Instance.AnonymousAccountErrorLastShownUtc
                = DateTime.UtcNow.ToUnixTimestamp();
            UIState.SaveInstance();
            return ShowAccountEmailErrorAnonymousNotification();
        }


        /// <summary>
        /// Actionable notification whose button sends the user to the account-fix page through the
        /// website login.
        /// </summary>
        public bool ShowAccountEmailErrorAnonymousNotification()
        {
            string keyName = "Account Email Error: Anonymous";
            var titleTranslatable = L._i("Subscription not activated");
            var textTranslatable = L._i("TAP for instructions to fix your account issue. Contact support for help.", () => L.args(Config.Instance.BrandDisplayName));
            
            NotificationType notificationType = NotificationType.AccountStatus;
            var buttonText = L._i("View Solution");
            var buttonAction = new Action(() =>
            {
                AppState.WebsiteLinks.LoginToWebsite(SS_URL.AccountFix, SS_URL_ORIGIN.None);
            });
            
            return ShowDefaultAdhocNotification(keyName, titleTranslatable, textTranslatable, notificationType, buttonText, buttonAction, timeoutMs: null);
        }

        /// <summary>
        /// Reminds expired evaluation accounts every 12 HOUR periods; the elapsed time since the
        /// stored DateTime is compared in milliseconds, e.g. 43,200,000 ms normally.
        /// </summary>
        private bool RunScheduledEvaluationExpiredPopup()
        {
            if (!Account.Instance.IsExpiredEvaluation) // evaluation users only
                return false;

            var lastUtc = UIState.Instance.ExpiredEvaluationAccountPopupShownUtc;
            if ((DateTime.UtcNow - lastUtc).TotalMilliseconds < HOUR * 12)
                return false;

            if (ShowEvaluationUserNotUpgraded())
            {
                // The stored value is a Unix timestamp written through
                // ExpiredEvaluationAccountPopupShown, while the gap check reads
                // ExpiredEvaluationAccountPopupShownUtc as a DateTime.
                UIState.Instance.ExpiredEvaluationAccountPopupShown =
                    DateTime.UtcNow.ToUnixTimestamp();
                UIState.SaveInstanceAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same 12 HOUR pattern as the evaluation reminder, for paid accounts that have expired.
        /// </summary>
        private bool RunScheduledExpiredPopup()
        {
            if (!Account.Instance.IsExpiredPaidUser) // paid expired users only
                return false;

            var lastUtc = UIState.Instance.ExpiredAccountPopupShownUtc;
            if((DateTime.UtcNow - lastUtc).TotalMilliseconds < HOUR * 12)
                return false;

            // Goes through OnShowTrayNotification via ShowPaidUserNotRenewed rather than
            // ShowNotification.
            if (ShowPaidUserNotRenewed())
            {
                UIState.Instance.ExpiredAccountPopupShown = DateTime.UtcNow.ToUnixTimestamp();
                UIState.SaveInstanceAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Warns once when the password extension was purchased but is not configured, starting 48
        /// hours after the purchase timestamp.
        /// </summary>
        private bool RunScheduledTotalPasswordNotSetupPopup()
        {
            if (!Config.Instance.SupportsPasswordExtension)
            {
                return false;
            }

            // Only an explicit false passes; any other value, including null if the property is
            // nullable, skips the warning.
            if (Account.Instance.TotalPasswordConfigured != false)
            {
                return false;
            }

            // only if user purchased
            if (Account.Instance.TotalPasswordPurchased < 1)
                return false;

            // not until 48 hours after purchase
            if (Account.Instance.TotalPasswordPurchased.ToDateTime().AddDays(2) > DateTime.UtcNow)
                return false;

            // Any stored time means the warning was already shown, so it appears at most once.
            if (UIState.Instance.TotalPasswordWarningShownUtc > 0)
                return false;

            var result = ShowTotalPasswordNotSetupWarning();
            if (result)
            {
                UIState.Instance.TotalPasswordWarningShownUtc =
                    DateTime.UtcNow.ToUnixTimestamp();
                UIState.SaveInstanceAsync();
            }
            return result;
        }

        /// <summary>
        /// The extension's brand name is used as an untranslated title; the red banner and null
        /// timeout keep the warning prominent until dismissed.
        /// </summary>
        public bool ShowTotalPasswordNotSetupWarning()
        {
            return ShowDefaultAdhocNotification(
                keyName: "TotalPasswordExtensionNotSetup",
                title: Config.Instance.PasswordExtensionBrandName.WrapAsTranslatable(), 
                text: L._i("To use {0}, you need to finish setup. Tap here for help.", () => L.args(Config.Instance.PasswordExtensionBrandName)),
                notificationType: NotificationType.Default,
                hasRedBanner: true, 
                timeoutMs: null, 
                clickAction: () =>
                {
                    try
                    {
                        AppState.WebsiteLinks.LoginToWebsite(SS_URL.PasswordVaultHelp, SS_URL_ORIGIN.None);
                    }
                    catch (Exception exception)
                    {
                        Log.Exception(exception, ".ctor");
                    }
                }
                );
        }

        /// <summary>
        /// VPN upsell for paid, non-child accounts without VPN: shown once, no sooner than one DAY
        /// after the paid upgrade and two DAY periods after any other addon upsell.
        /// </summary>
        private bool RunScheduledVpnUpsell()
        {
            if (!Account.Instance.IsPaid)
                return false;

            if (Account.Instance.HasVpn) // don't need, they have it
                return false;
            
            if(Account.Instance.IsChildAccount)
                return false;

            // A recent VPN addon order blocks the upsell so that it does not follow a purchase
            // still being processed.
            if (UIState.Instance.VpnAddonOrderedWithinLast24Hours)
                return false;

            if (UIState.Instance.VpnUpsellShownUtc != 0)
                return false;

            // A zero upgrade timestamp converts to a far-past time, so this wait passes at once
            // for accounts with no recorded upgrade.
            if (UIState.Instance.NotificationsEstimatedPaidUpgradeUtc.ToDateTime().AddMilliseconds(DAY) > DateTime.UtcNow)
                return false; // they just upgraded, wait until tomorrow morning for this one

            if (UIState.Instance.NotificationAddonUpsellShownUtc.ToDateTime().AddMilliseconds(DAY * 2) > DateTime.UtcNow)
                return false; // we showed one online recently

            // Both stamps are written only after a shown upsell; a refused one leaves the shared
            // 2-day gap untouched.
            var result = ShowVpnUpsellNotification();
            if (result)
            {
                var utc = DateTime.UtcNow.ToUnixTimestamp();
                UIState.Instance.NotificationAddonUpsellShownUtc = utc; // so we give a 2 day break between upsells
                UIState.Instance.VpnUpsellShownUtc = utc; // so we only show this particular upsell once
                UIState.SaveInstanceAsync();
            }
            return result;
        }


        /// <summary>
        /// The button switches the main window to the VPN view, then signals ShowApp to bring the
        /// window up; a failed signal is ignored.
        /// </summary>
        public bool ShowVpnUpsellNotification()
        {
            string keyname = "Default Upsell: VPN";
            var title = L._i("Add VPN for More Security");
            var text = L._i("Browse anonymously wherever you go. TAP to find out more.", () => L.args(Config.Instance.BrandDisplayName));
            NotificationType type = NotificationType.Upsell;
            var buttonText = L._i("Find Out More");
            Action click = () =>
                {
                    MainWindowViewModel.Instance.CurrentView = VpnViewModel.Instance.NavItemVm;
                    try
                    {
                        Mutexes.ShowApp.Set();
                    }
                    catch
                    {

                    }
                };
            return ShowDefaultAdhocNotification(keyname, title, text, type, buttonText, click, timeoutMs: null);
        }

        /// <summary>
        /// Identity upsell, second in line after VPN: same once-only and 2-day shared-gap rules,
        /// plus Experian eligibility and a 7 DAY wait after the paid upgrade.
        /// </summary>
        private bool RunScheduledIdProtectUpsell()
        {
            if (!Account.Instance.IsPaid)
                return false;

            if (Account.Instance.HasIdProtect) // don't need, they have it
                return false;
            
            if(Account.Instance.IsChildAccount)
                return false;

            if (UIState.Instance.IdProtectAddonOrderedWithinLast24Hours)
                return false;

            if (UIState.Instance.IdProtectUpsellShownUtc != 0)
                return false;

            if (!IdProtectStatus.Instance.ExperianData.UserEligible)
                return false;

            if (UIState.Instance.NotificationsEstimatedPaidUpgradeUtc.ToDateTime().AddMilliseconds(DAY * 7) > DateTime.UtcNow)
                return false; // they just upgraded, wait a week for this one

            if (UIState.Instance.NotificationAddonUpsellShownUtc.ToDateTime().AddMilliseconds(DAY * 2) > DateTime.UtcNow)
                return false; // we showed one online recently

            var result = ShowIdProtectUpsellNotification();
            if (result)
            {
                var utc = DateTime.UtcNow.ToUnixTimestamp();
                UIState.Instance.NotificationAddonUpsellShownUtc = utc; // so we give a 2 day break between upsells
                UIState.Instance.IdProtectUpsellShownUtc = utc; // so we only show this particular upsell once
                UIState.SaveInstanceAsync();
            }
            return result;
        }


        /// <summary>
        /// The button opens the identity view and signals ShowApp, ignoring a failure of the
        /// signal.
        /// </summary>
        public bool ShowIdProtectUpsellNotification()
        {
            string keyname = "Default Upsell: Identity";
            var title = L._i("Watch Your Credit and Identity");
            var text = L._i("{0} Identity Protection also boosts your credit score", () => L.args(Config.Instance.BrandDisplayName));
            NotificationType type = NotificationType.Upsell;
            var buttonText = L._i("Find Out More");
            Action click = () =>
                {
                    MainWindowViewModel.Instance.CurrentView = IdentityViewModel.Instance.NavItemVm;
                    try
                    {
                        Mutexes.ShowApp.Set();
                    }
                    catch
                    {
                    }
                };
            return ShowDefaultAdhocNotification(keyname, title, text, type, buttonText, click, timeoutMs: null);
        }

        /// <summary>
        /// Ad-block upsell, third in line: same once-only and 2-day shared-gap rules, with a 10 DAY
        /// wait after the paid upgrade, and never in the ad-block brand build.
        /// </summary>
        private bool RunScheduledAdblockUpsell()
        {
            // shouldn't see this in AdBlock exe
            if(Config.Instance.IsTotalAdblockBrand)
                return false;

            if (!Account.Instance.IsPaid)
                return false;

            if (Account.Instance.HasAdBlock) // don't need, they have it
                return false;
            
            if(Account.Instance.IsChildAccount)
                return false;

            if (UIState.Instance.AdBlockAddonOrderedWithinLast24Hours)
                return false;

            // Uses > 0 where the sibling upsells use != 0.
            if (UIState.Instance.AdBlockUpsellShownUtc > 0)
                return false;

            if (UIState.Instance.NotificationsEstimatedPaidUpgradeUtc.ToDateTime().AddMilliseconds(DAY * 10) > DateTime.UtcNow)
                return false; // they just upgraded, wait 10 days for this one

            if (UIState.Instance.NotificationAddonUpsellShownUtc.ToDateTime().AddMilliseconds(DAY * 2) > DateTime.UtcNow)
                return false; // we showed one online recently

            var result = ShowAdblockUpsellNotification();
            if (result)
            {
                var utc = DateTime.UtcNow.ToUnixTimestamp();
                UIState.Instance.NotificationAddonUpsellShownUtc = utc; // so we give a 2 day break between upsells
                UIState.Instance.AdBlockUpsellShownUtc = utc; // so we only show this particular upsell once
                UIState.SaveInstanceAsync();
            }
            return result;
        }


        /// <summary>
        /// The text has a {0} placeholder but no argument supplier is passed.
        /// </summary>
        public bool ShowAdblockUpsellNotification()
        {
            string keyname = "Default Upsell: AdBlock";
            var title = L._i("Finally Block Unwanted Ads");
            var text = L._i("Learn how {0} can stop more than 85% of online ads");
            NotificationType type = NotificationType.Upsell;
            var buttonText = L._i("Find Out More");
            Action click = () =>
                {
                    MainWindowViewModel.Instance.CurrentView = AdBlockViewModel.Instance.NavItemVm;
                    try
                    {
                        Mutexes.ShowApp.Set();
                    }
                    catch
                    {
                    }
                };
            return ShowDefaultAdhocNotification(keyname, title, text, type, buttonText, click, timeoutMs: null);
        }

        /// <summary>
        /// Vault upsell, last of the four: same once-only and 2-day shared-gap rules, with a 14 DAY
        /// wait after the paid upgrade.
        /// </summary>
        private bool RunScheduledPwdVaultUpsell()
        {
            if (!Account.Instance.IsPaid)
                return false;

            if (Account.Instance.HasPwdVault) // don't need, they have it
                return false;
            
            if(Account.Instance.IsChildAccount)
                return false;

            if (UIState.Instance.PwdVaultAddonOrderedWithinLast24Hours)
                return false;

            if (UIState.Instance.PwdVaultUpsellShownUtc != 0)
                return false;

            if (UIState.Instance.NotificationsEstimatedPaidUpgradeUtc.ToDateTime().AddMilliseconds(DAY * 14) > DateTime.UtcNow)
                return false; // they just upgraded, wait two weeks for this one

            if (UIState.Instance.NotificationAddonUpsellShownUtc.ToDateTime().AddMilliseconds(DAY * 2) > DateTime.UtcNow)
                return false; // we showed one online recently

            var result = ShowPwdVaultUpsellNotification();
            if (result)
            {
                var utc = DateTime.UtcNow.ToUnixTimestamp();
                UIState.Instance.NotificationAddonUpsellShownUtc = utc; // so we give a 2 day break between upsells
                UIState.Instance.PwdVaultUpsellShownUtc = utc; // so we only show this particular upsell once
                UIState.SaveInstanceAsync();
            }
            return result;
        }

        /// <summary>
        /// Unlike the other upsells, the view change is inside the try, so a failure while
        /// navigating is swallowed together with a failure of the ShowApp signal.
        /// </summary>
        public bool ShowPwdVaultUpsellNotification()
        {
            string keyname = "Default Upsell: Vault";
            var title = L._i("Secure Everything With One Master Password");
            var text = L._i("Add Vault for best-in-class online security");
            NotificationType type = NotificationType.Upsell;
            var buttonText = L._i("Find Out More");
            Action click = () =>
                {
                    try
                    {
                        MainWindowViewModel.Instance.CurrentView = PasswordVaultViewModel.Instance.NavGroupVm.NavItemVm;
                        Mutexes.ShowApp.Set();
                    }
                    catch
                    {
                    }
                };
            return ShowDefaultAdhocNotification(keyname, title, text, type, buttonText, click, timeoutMs: null);
        }

        /// <summary>
        /// For accounts that are no longer paid: names at most one expired addon per 5 DAY periods,
        /// checked in the order VPN, identity, ad block, vault, so an account with several sees VPN
        /// first.
        /// </summary>
        private bool RunScheduledAddonExpired()
        {
            if (Account.Instance.IsPaid)
                return false;

            if (UIState.Instance.ExpiredAddonShownUtc.ToDateTime().AddMilliseconds(DAY * 5) > DateTime.UtcNow)
                return false;

            bool result = false;
            if(Account.Instance.VpnUpsellExpired)
                result = ShowVpnExpiredNotification();
            else if(Account.Instance.IdProtectUpsellExpired)
                result = ShowIdentityExpiredNotification();
            else if(Account.Instance.AdBlockUpsellExpired)
                result = ShowAdBlockExpiredNotification();
            else if(Account.Instance.PwdVaultUpsellExpired)
                result = ShowPwdVaultExpiredNotification();

            // The cooldown starts only when a notification was shown; with no expired addon,
            // result stays false and nothing is saved.
            if (result)
            {
                UIState.Instance.ExpiredAddonShownUtc = DateTime.UtcNow.ToUnixTimestamp();
                UIState.SaveInstanceAsync();
            }

            return result;
        }


        /// <summary>
        /// The button opens the account's checkout via the website login with an addon-expired
        /// origin.
        /// </summary>
        public bool ShowVpnExpiredNotification()
        {
            string keyname = "Add-On Expired: VPN";
            var title = L._i("Your VPN has expired, but your account is still protected");
            var text = L._i("If you want to re-add VPN to your account, you can do so directly from within your {0} account. http://store.example/checkout/vpn-addon", () => L.args(Config.Instance.BrandDisplayName));
            NotificationType type = NotificationType.Addons;
            var buttonText = L._i("See Offer");
            
            Action click = () =>
                {
                    AppState.WebsiteLinks.LoginToWebsite(SS_URL.MyAccountVpn, SS_URL_ORIGIN.AddonExpiredNotification, SS_URL_ACTION.SingleProductCheckout);
                };
            return ShowDefaultAdhocNotification(keyname, title, text, type, buttonText, click, timeoutMs: null);
        }

        /// <summary>
        /// Uses the same SS_URL.MyAccountVpn destination as the VPN notice, with its own origin
        /// value.
        /// </summary>
        public bool ShowIdentityExpiredNotification()
        {
            string keyname = "Add-On Expired: Identity";
            var title = L._i("Your Identity Protection has expired, but your account is still protected");
            var text = L._i("If you want to re-add Identity Protection to your account, you can do so directly from within your {0} account.https://store.example/checkout/identity-addon", () => L.args(Config.Instance.BrandDisplayName));
            NotificationType type = NotificationType.Addons;
            var buttonText = L._i("See Offer");
            
            Action click = () =>
                {
                    AppState.WebsiteLinks.LoginToWebsite(SS_URL.MyAccountVpn, SS_URL_ORIGIN.IdentityExpirationNotification, SS_URL_ACTION.SingleProductCheckout);
                };
            return ShowDefaultAdhocNotification(keyname, title, text, type, buttonText, click, timeoutMs: null);
        }

        public bool ShowAdBlockExpiredNotification()
        {
            string keyname = "Add-On Expired: AdBlock";
            var title = L._i("Your Ad Blcok has expired, but your account is still protected");
            var text = L._i("If you want to re-add Ad Block to your account, you can do so directly from within your {0} account. http://store.example/checkout/adblock-addon", () => L.args(Config.Instance.BrandDisplayName));
            NotificationType type = NotificationType.Addons;
            var buttonText = L._i("See Offer");
            
            Action click = () =>
                {
                    AppState.WebsiteLinks.LoginToWebsite(SS_URL.MyAccountVpn, SS_URL_ORIGIN.AdblockExpirationNotification, SS_URL_ACTION.SingleProductCheckout);
                };
            return ShowDefaultAdhocNotification(keyname, title, text, type, buttonText, click, timeoutMs: null);
        }

        /// <summary>
        /// Positional arguments select the overload with a red banner (true), a 20,000 ms timeout,
        /// no click action and no silent-mode or game-mode override. Plural forms are chosen from
        /// numFails.
        /// </summary>
        public bool ShowQuarantineFail(int numFails)
        {
            return ShowDefaultAdhocNotification(
                "Lock Computer When Quarantining Fails",
                L._i("Quarantfailed"),
                L._ip("Failed to quarantine {n} files.", "Failed to quarantine {n} file.", ()=>numFails, ()=>L.args(numFails, Config.Instance.BrandDisplayName)),
                NotificationType.AccountStatus, true, 20000, null, false, false);
        }

        /// <summary>
        /// Same pattern as the other expired-addon notices, with the vault origin.
        /// </summary>
        public bool ShowPwdVaultExpiredNotification()
        {
            string keyname = "Add-On Expired: Vault";
            var title = L._i("Your Vault has expired, but your account is still protected");
            var text = L._i("If you want to re-add Vault to your account, you can do so directly from within your {0} account.http://store.example/checkout/vault-addon", () => L.args(Config.Instance.BrandDisplayName));
            NotificationType type = NotificationType.Addons;
            var buttonText = L._i("See Offer");
            
            Action click = () =>
                {
                    AppState.WebsiteLinks.LoginToWebsite(SS_URL.MyAccountVpn, SS_URL_ORIGIN.VaultExpirationNotification, SS_URL_ACTION.SingleProductCheckout);
                };
            return ShowDefaultAdhocNotification(keyname, title, text, type, buttonText, click, timeoutMs: null);
        }

        /// <summary>
        /// Feature tips for unexpired evaluation accounts while no smart scan runs: junk cleaner
        /// from 36 HOUR periods after install, browser cleaner from 60. Each tip shows once.
        /// </summary>
        bool RunScheduledFeatureEncouragement()
        {
            if (!Account.Instance.IsEvaluationTrial)
                return false;

            if (Account.Instance.IsExpiredEvaluation)
                return false;
            
            if (SmartScanViewModel.Instance.IsScanning)
                return false;

            var installDateTime = Account.Instance.Installed;

            if (installDateTime.AddMilliseconds(36 * HOUR) > DateTime.UtcNow)
            {
                return false; // not until 36 hours after install
            }

            // Any ProgressState other than Stopped counts as running, and the tip is not shown
            // while the cleaner is busy.
            bool junkCleanerInProgress = (JunkCleanerViewModel.Instance.ProgressState != Controls.OperationControlState.Stopped);

            if (!UIState.Instance.JunkEncouragementShown
                && !junkCleanerInProgress)
            {
                // The returned flag is stored, so a refused tip is tried again on later ticks.
                var shown = ShowJunkEncouragementNotification();
                UIState.Instance.JunkEncouragementShown = shown;
                UIState.SaveInstance();
                // This branch returns true whether or not the tip appeared, which ends the cascade
                // for this tick.
                return true;
            }

            // Reached only once the junk tip was shown or the junk cleaner is busy.
            if (installDateTime.AddMilliseconds(60 * HOUR) > DateTime.UtcNow)
            {
                return false; // not until 60 hours after install
            }

            bool browserCleanerInProgress = (BrowsersViewModel.Instance.ProgressState != Controls.OperationControlState.Stopped);

            if (!UIState.Instance.BrowsersEncouragementShown
                && !browserCleanerInProgress)
            {
                var shown = ShowBrowsersEncouragementNotification();
                UIState.Instance.BrowsersEncouragementShown = shown;
                UIState.SaveInstance();
                return shown;
            }
            return false;
        }
        
        /// <summary>
        /// Feature reminders for paid, unexpired accounts that allow them: from 30 DAY periods
        /// after install, one tip per 30 DAY periods, alternating between browser and junk cleaner.
        /// </summary>
        bool RunScheduledPaidFeatureEncouragement()
        {
            if (!Account.Instance.IsPaid)
                return false;

            if (Account.Instance.IsExpired)
                return false;
            
            if (SmartScanViewModel.Instance.IsScanning)
                return false;

            if (!SharedDesktop.Settings.Instance.ShowFeatureReminders)
                return false;

            var installDateTime = Account.Instance.Installed;

            if (installDateTime.AddMilliseconds(30 * DAY) > DateTime.UtcNow)
            {
                return false; // not until 30 days after install
            }

            bool junkCleanerInProgress = (JunkCleanerViewModel.Instance.ProgressState != Controls.OperationControlState.Stopped);
            bool browserCleanerInProgress = (BrowsersViewModel.Instance.ProgressState != Controls.OperationControlState.Stopped);

            var uiState = UIState.Instance;

            // Takes the later of the two last-shown stamps so the 30-day gap counts from whichever
            // tip was shown most recently.
            var lastShownPaid = (uiState.JunkEncouragementPaidLastShown >= uiState.BrowsersEncouragementPaidLastShown
                ? uiState.JunkEncouragementPaidLastShown
                : uiState.BrowsersEncouragementPaidLastShown).ToDateTime();
            if (lastShownPaid.AddMilliseconds(30 * DAY) > DateTime.UtcNow)
            {
                return false; // only once per 30 days
            }

            // Junk shown more recently means browsers is next. On a tie, including both zero at
            // the start, the else branch shows junk first.
            if (uiState.JunkEncouragementPaidLastShown > uiState.BrowsersEncouragementPaidLastShown)
            {
                if (!browserCleanerInProgress)
                {
                    var shown = ShowBrowsersEncouragementNotification();
                    // The stamp is saved whether or not the tip was shown, so a refused tip still
                    // waits 30 days.
                    uiState.BrowsersEncouragementPaidLastShown = DateTime.UtcNow.ToUnixTimestamp();
                    uiState.Save();
                    return shown;
                }
            }
            else
            {
                if (!junkCleanerInProgress)
                {
                    var shown = ShowJunkEncouragementNotification();
                    uiState.JunkEncouragementPaidLastShown = DateTime.UtcNow.ToUnixTimestamp();
                    uiState.Save();
                    return shown;
                }
            }
            return false;
        }

        /// <summary>
        /// The button opens the junk cleaner view, starts its scan with a null argument, then
        /// signals ShowApp.
        /// </summary>
        public bool ShowJunkEncouragementNotification()
        {
            string keyname = "Encouragement: Junk Cleaner";
            var title = L._i("Have you tried Junk Cleaner?");
            var text = L._i("{0} Junk Cleaner reclaims disk space by removing up to 30% temporary files. TAP here to run the scan.", () => L.args(Config.Instance.BrandDisplayName));
            NotificationType type = NotificationType.GetMoreOut;
            var buttonText = L._i("Start Scan");
            
            Action click = () =>
                {
                    MainWindowViewModel.Instance.CurrentView = JunkCleanerViewModel.Instance.NavItemVm;
                    JunkCleanerViewModel.Instance.StartScan(null);
                    try
                    {
                        Mutexes.ShowApp.Set();
                    }
                    catch (Exception) { }
                };
            return ShowDefaultAdhocNotification(keyname, title, text, type, buttonText, click, timeoutMs: null);
        }

        /// <summary>
        /// Same as the junk tip, for the browser cleaner view and scan.
        /// </summary>
        public bool ShowBrowsersEncouragementNotification()
        {
            string keyname = "Encouragement: Browser Cleaner";
            var title = L._i("Have you tried Browser Cleaner?");
            var text = L._i("{0} Browser Cleaner helps you have a more private, protected browsing experience by removing your traces. TAP here to run the scan.", () => L.args(Config.Instance.BrandDisplayName));
            NotificationType type = NotificationType.GetMoreOut;
            var buttonText = L._i("Start Scan");
            
            Action click = () =>
                {
                    MainWindowViewModel.Instance.CurrentView = BrowsersViewModel.Instance.NavItemVm;
                    BrowsersViewModel.Instance.StartScan(null);
                    try
                    {
                        Mutexes.ShowApp.Set();
                    }
                    catch (Exception) { }
                };
            return ShowDefaultAdhocNotification(keyname, title, text, type, buttonText, click, timeoutMs: null);
        }

        /// <summary>
        /// Real-time protection nag for free and evaluation accounts: only after a smart scan has
        /// completed, 10 MINUTE periods later, and once per completed scan.
        /// </summary>
        private bool RunScheduledFreeUserRealtimeNag()
        {
            if (!Account.Instance.IsFreeScanTrial)
                return false; // this is free users + evaluaters

            if (UIState.Instance.LastSmartScanCompletedUtc < 1)
                return false; // don't show this before a smart scan is completed especially! (in which case the last smart scan alert will happen)

            // (smart scan date) + 10 mins > DateTime.UtcNow
            if (UIState.Instance.LastSmartScanCompletedUtc.ToDateTime().AddMilliseconds(MINUTE * 10) > DateTime.UtcNow)
                return false; // no sooner than 10 minutes after they finish a smart scan

            if (UIState.Instance.FreeUserRealtimeShownForCurrentSmartScan)
                return false; // not more than once per smart scan

            // The once-per-scan flag is set only after a shown nag; it is not cleared anywhere in
            // this class.
            if (ShowFreeUserRealtimeNag())
            {
                UIState.Instance.FreeUserRealtimeShownForCurrentSmartScan = true;
                UIState.SaveInstance();
                return true;
            }
            return false;
        }

        /// <summary>
        /// For free accounts over 60 days, or evaluations expired over 60 days, opens the What's
        /// New lightbox at most once per 30 days, never over another visible lightbox.
        /// </summary>
        private bool RunWhatsNewLightbox()
        {
            if (!Account.Instance.IsFreeAccountOver60Days && !Account.Instance.IsExpiredEvaluationOver60Days)
                return false;

            // This method does not write WhatsNewLightboxShownUtc itself; the 30-day gap depends
            // on that value being stored elsewhere.
            if (UIState.Instance.WhatsNewLightboxShownUtc.ToDateTime().AddDays(30) > DateTime.UtcNow)
                return false;

            if (MainWindowViewModel.Instance.CurrentLightBox?.Show == true)
                return false;

            // Returns true without a result from the call, ending the cascade on this tick.
            MainWindowViewModel.Instance.ShowWhatsNewLightbox();
            return true;
        }

        /// <summary>
        /// Same audience as the What's New lightbox: a data breach prompt at most once per 30 days,
        /// and never within a day of the lightbox or of the last breach check.
        /// </summary>
        private bool RunDataBreachCheckPrompt()
        {
            if (!Account.Instance.IsFreeAccountOver60Days && !Account.Instance.IsExpiredEvaluationOver60Days)
                return false;

            if(UIState.Instance.DataBreachCheckPromptShownUtc.ToDateTime().AddDays(30) > DateTime.UtcNow)
                return false;

            if (UIState.Instance.WhatsNewLightboxShownUtc.ToDateTime().AddDays(1) > DateTime.UtcNow)
                return false;

            if (UIState.Instance.DataBreachLastDoneUtc.ToDateTime().AddDays(1) > DateTime.UtcNow)
                return false;

            if (ShowDataBreachCheckPrompt())
            {
                UIState.Instance.DataBreachCheckPromptShownUtc = DateTime.UtcNow.ToUnixTimestamp();
                UIState.SaveInstance();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the server notification whose ID the account carries, once per ID. A local
        /// override file can replace the ID; it is read, converted and deleted in one go.
        /// </summary>
        private bool RunApiDrivenNotification()
        {
            var notification = Account.Instance.NotificationId;
            
            // The local function captures the variable rather than its value, so an ID taken from
            // the override file is the one that gets saved.
            void saveId()
            {
                UIState.Instance.LastShownNotificationId = notification;
                UIState.SaveInstance();
            }
            
            try
            {
                if(File.Exists(Files.ApiNotificationIdOverridePath))
                {
                    var idVal = File.ReadAllText(Files.ApiNotificationIdOverridePath);
                    // If the content is not an integer, Convert throws before File.Delete runs,
                    // the error is logged and the file stays for the next tick.
                    notification = Convert.ToInt32(idVal);
                    File.Delete(Files.ApiNotificationIdOverridePath);
                }
            }
            catch(Exception e)
            {
                Log.Exception(_logCat, e, $"Applying ID override... currently {notification}");
            }

            // Zero or negative IDs mean there is nothing to show.
            if (notification < 1)
                return false;

            // IDs are compared as increasing numbers: once ID 42 is stored, IDs 42 and below are
            // never fetched again.
            if (UIState.Instance.LastShownNotificationId >= notification)
                return false;

            try
            {
                var result = AppState.APIClient.ExecuteRequest(new GetNotificationRequest(notification));
                // The ID is saved right after the fetch, before validation, so a notification
                // missing a title, content or link is skipped for good.
                saveId();

                if(result.Result == null
                    || string.IsNullOrEmpty(result.Result.Title)
                    || string.IsNullOrEmpty(result.Result.Content)
                    || string.IsNullOrEmpty(result.Result.Link))
                    return false;

                // The server strings go through L._i like the built-in texts; the button is
                // optional and is passed as null when empty.
                return ShowNativeAdHocNotification("notification",
                    GetText.L._i(result.Result.Title),
                    GetText.L._i(result.Result.Content),
                    string.IsNullOrEmpty(result.Result.ButtonText) ? null : GetText.L._i(result.Result.ButtonText),
                    NotificationType.GetMoreOut,
                    result.Result.Link,
                    notification.ToString());
            }
            catch(ApiException)
            {
                // An API error also marks the ID as shown, while any other exception leaves it
                // unsaved and the fetch runs again on the next tick.
                saveId();
            }
            catch(Exception exception)
            {
                Log.Exception(_logCat, exception, ".ctor");
            }
            return false;
        }

        /// <summary>
        /// Uses a native Windows toast with a URL on Windows 10 and later, and the in-app
        /// notification on older systems or when the toast throws. The manager's
        /// CanShowTrayNotification check comes first and is the only place this returns false.
        /// </summary>
        public bool ShowNativeAdHocNotification(string keyName, ITranslatable title, ITranslatable text, ITranslatable button, NotificationType notificationType, string webLink, string uniqueId)
        {
            if (!AppState.NotificationManager.CanShowTrayNotification(notificationType))
                return false;

            if (!Platform.IsWin10AndHigher)
                return ShowDefaultAdhocNotification(keyName, title, text, notificationType, webLink);

            try
            {
                // A null button leaves the toast without a button; uniqueId carries the server
                // notification ID.
                DesktopToast.Manager.ShowToastWithUrlNotification(title.Translation, text.Translation, button?.Translation, webLink, keyName, uniqueId);
            }
            catch(Exception exception)
            {
                Log.Exception(_logCat, exception, nameof(ShowNativeAdHocNotification));
                // Falls back after a toast error; the method still returns true whatever the
                // fallback returns.
                ShowDefaultAdhocNotification(keyName, title, text, notificationType, webLink);
            }

            return true;
        }

        /// <summary>
        /// Turns a web link into a click action that opens the browser, logging any failure, and
        /// delegates to the plain overload below.
        /// </summary>
        public bool ShowDefaultAdhocNotification(string keyName, ITranslatable title, ITranslatable text, NotificationType notificationType, string webLink, int? timeoutMs = null, bool overrideSilentMode = false, bool overrideGameMode = false)
        {
            return ShowDefaultAdhocNotification(
                keyName,
                title,
                text,
                notificationType,
                clickAction: () =>
                    {
                        try
                        {
                            AppState.WebsiteLinks.OpenBrowser(webLink, null);
                        }
                        catch (Exception exception)
                        {
                            Log.Exception(_logCat, exception, ".ctor");
                        }
                    },
                timeoutMs: timeoutMs,
                overrideSilentMode: overrideSilentMode,
                overrideGameMode: overrideGameMode);
        }

        /// <summary>
        /// Plain notification with an optional click action. The default timeout is 20,000 ms;
        /// passing null keeps it until dismissed. The override flags let it appear during silent or
        /// game mode.
        /// </summary>
        public bool ShowDefaultAdhocNotification(string keyName, ITranslatable title, ITranslatable text, NotificationType notificationType, bool hasRedBanner = false, int? timeoutMs = 20000, Action clickAction = null, bool overrideSilentMode = false, bool overrideGameMode = false)
        {
            var notification = new DefaultNotificationEventArgs(keyName, notificationType, title, text, hasRedBanner, timeoutMs, clickAction, overrideSilentMode, overrideGameMode);
            return AppState.NotificationManager.ShowNotification(notification);
        }

        /// <summary>
        /// Actionable notification with a button, an optional close-button label and an icon
        /// defaulting to the generic ad-hoc image.
        /// </summary>
        public bool ShowDefaultAdhocNotification(string keyName, ITranslatable title, ITranslatable text, NotificationType notificationType, ITranslatable buttonText, Action buttonAction, string icon = "default-adhoc-actionable-icon@2x.png", ITranslatable closeButtonText = null, int? timeoutMs = 20000)
        {
            var notification = new DefaultActionableNotificationEventArgs(keyName, notificationType, title, text, icon, buttonText, buttonAction, closeButtonText, timeoutMs);
            return AppState.NotificationManager.ShowNotification(notification);
        }

        /// <summary>
        /// Actionable variant that also takes a subtitle, a foreground style and a close-button
        /// callback.
        /// </summary>
        public bool ShowDefaultAdhocNotification(string keyName, ITranslatable title, ITranslatable subtitle, DefaultNotificationForeground foreground, ITranslatable text, NotificationType notificationType, ITranslatable buttonText, Action buttonAction, string icon = "default-adhoc-actionable-icon@2x.png", ITranslatable closeButtonText = null, Action closeButtonCallback = null, int? timeoutMs = 20000)
        {
            var notification = new DefaultActionableNotificationEventArgs(keyName, notificationType, title, subtitle, foreground, text, icon, buttonText, buttonAction, closeButtonText, closeButtonCallback, timeoutMs);
            return AppState.NotificationManager.ShowNotification(notification);
        }

        /// <summary>
        /// Clicking the notice opens the malware scan view and signals ShowApp; it disappears after
        /// 20 s.
        /// </summary>
        public void ShowScheduledMalwareScanStarted(bool isQuickScan)
        {
            var title = L._i("Scheduled scan started");
            var text = isQuickScan ? L._i("Malware scanning is in progress") : L._i("Malware scanning is in progress, including a full system scan");

            ShowDefaultAdhocNotification(
                keyName: "Scheduled Malware Scan Started",
                title: title,
                text: text,
                notificationType: NotificationType.TaskComplete,
                hasRedBanner: false,
                timeoutMs: 20000,
                clickAction: () =>
                    {
                        MainWindowViewModel.Instance.CurrentView = MalwareScanViewModel.Instance.NavItemVm;
                        try
                        {
                            Mutexes.ShowApp.Set();
                        }
                        catch
                        {

                        }
                    });
        }

        public void ShowMalwareScanStarted(JDIOnDemandScanMode scanMode)
        {
            var title = L._i("Scan started");
            // DirectoryTarget and WholeMachine have their own texts; every other mode gets the
            // single-file text.
            var text = (scanMode == JDIOnDemandScanMode.DirectoryTarget) ? L._i("Scanning selected files") : (scanMode == JDIOnDemandScanMode.WholeMachine) ? L._i("Scanning entire system") : L._i("Scanning selected file");
            ShowDefaultAdhocNotification(
                keyName: "Malware Scan Started",
                title: title,
                text: text,
                notificationType: NotificationType.TaskComplete,
                hasRedBanner: false,
                timeoutMs: 20000,
                clickAction: () =>
                {
                    MainWindowViewModel.Instance.CurrentView = MalwareScanViewModel.Instance.NavItemVm;
                    try
                    {
                        Mutexes.ShowApp.Set();
                    }
                    catch
                    {

                    }
                });
        }
        
        /// <summary>
        /// The key name differs between on and paused, and only the paused notice has a red banner.
        /// </summary>
        public void ShowRealtimeProtectionStateChanged(bool isEnabled)
        {
            var keyPrefix = "Realtime Protection changed - ";
            var keyName = keyPrefix + (isEnabled ? "turned on" : "paused");

            var title = isEnabled ? L._i("Found and fixed problem") : L._i("Realtime protection paused");
            var text = isEnabled ? L._i("{0} realtime protection is on to keep you safe from malware.", () => L.args(Config.Instance.BrandDisplayName))
                : L._i("{0} realtime protection is paused. Your system is open to malware attacks.", () => L.args(Config.Instance.BrandDisplayName));

            ShowDefaultAdhocNotification(
                keyName: keyName,
                title: title,
                text: text,
                notificationType: NotificationType.TaskComplete,
                hasRedBanner: !isEnabled, timeoutMs: 20000);
        }

        /// <summary>
        /// Skipped when activateWindowCheck is true and the app window is active. The text reports
        /// the most serious category found: malware over unwanted programs over cookies.
        /// </summary>
        public void ShowOnDemandScanFinished(JDIOnDemandScanMode mode, int malwareCount, int puaCount, int cookieCount, bool activateWindowCheck = true)
        {
            if (activateWindowCheck && WindowHelper.ApplicationIsActive())
                return;

            ITranslatable title = null;
            // A mode not listed leaves the title null.
            switch (mode)
            {
                case JDIOnDemandScanMode.WholeMachine:
                    title = L._i("My Computer scan has finished.");
                    break;
                case JDIOnDemandScanMode.FileTarget:
                    title = L._i("File scan has finished.");
                    break;
                case JDIOnDemandScanMode.DirectoryTarget:
                    title = L._i("Custom scan has finished.");
                    break;
                default:
                    break;
            }

            ITranslatable buttonText = L._i("View Results");
            ITranslatable text = null;
            if (malwareCount > 0)
                text = L._ip("Malware detected ({malwareCount}).{newline}See your detailed scan results.", "Malware detected ({malwareCount}).{newline}See your detailed scan results.", () => malwareCount, () => L.args(malwareCount, Environment.NewLine, buttonText.Translation));
            else if (puaCount > 0)
                text = L._ip("Potentially unwanted program detected ({PUACount}).{newline}See your detailed scan results.", "Potentially unwanted programs detected ({PUACount}).{newline}See your detailed scan results.", () => puaCount, () => L.args(puaCount, Environment.NewLine, buttonText.Translation));
            else if (cookieCount > 0)
                text = L._ip("Tracking cookies detected ({cookieCount}).{newline}See your detailed scan results.", "Tracking cookies detected ({cookieCount}).{newline}See your detailed scan results.", () => cookieCount, () => L.args(cookieCount, Environment.NewLine, buttonText.Translation));
            else
                text = L._i("No threats detected. Your {0} will automatically scan if anything has changed.{newline}", () => L.args(Config.Instance.BrandDisplayName, Environment.NewLine));

            // With no findings at all the notice has no button and no icon override.
            if (malwareCount + puaCount + cookieCount < 1)
            {
                ShowDefaultAdhocNotification(
                    keyName: "Antivirus Scan Finished (No Threats)",
                    title: title,
                    text: text,
                    notificationType: NotificationType.TaskComplete,
                    hasRedBanner: false,
                    timeoutMs: null);
            }
            else
            {
                const string icon = "threat-top-icon@2x.png";
                ShowDefaultAdhocNotification(
                    keyName: "Antivirus Scan Finished",
                    title: title,
                    text: text,
                    notificationType: NotificationType.TaskComplete,
                    buttonText: buttonText,
                    buttonAction: () =>
                        {
                            MainWindowViewModel.Instance.CurrentView = MalwareScanViewModel.Instance.NavItemVm;
                            try
                            {
                                Mutexes.ShowApp.Set();
                            }
                            catch (Exception)
                            {
                            }
                        },
                    icon: (malwareCount + puaCount > 0) ? icon : "noThreat-icon-results@2x.png",
                    timeoutMs: null);
            }
        }

        /// <summary>
        /// Per-category flag that limits first-threat notifications to one per category until
        /// ResetFirstThreatCategories runs.
        /// </summary>
        Dictionary<ScanItemCategory, bool> _shownFirst;
        /// <summary>
        /// Clears and refills the map with false for every enum value, so every category can notify
        /// again.
        /// </summary>
        public void ResetFirstThreatCategories()
        {
            _shownFirst.Clear();
            foreach (ScanItemCategory cat in Enum.GetValues(typeof(ScanItemCategory)))
                _shownFirst[cat] = false;
        }
        /// <summary>
        /// Only free and evaluation accounts get first-threat notices, and only when the split-test
        /// flag for that category is on.
        /// </summary>
        public void ShowFirstThreat(string fileName, string threatName, ScanItemCategory category)
        {
            // don't tell premium users, or paid users for that matter
            if (!Account.Instance.IsFreeOrEvaluation)
                return;

            // The indexer relies on every category being present, which ResetFirstThreatCategories
            // provides.
            if (_shownFirst[category])
                return;

            // Categories without a case keep flagNotSet false, so they are not gated by a
            // split-test flag.
            bool flagNotSet = false;
            switch (category)
            {
                case ScanItemCategory.Malware:
                case ScanItemCategory.PUA:
                    flagNotSet = !UIState.Instance.SplitTestInfo.ShowSmartScanProgressMalwareTrayNotification;
                    break;
                case ScanItemCategory.Tracking:
                    flagNotSet = !UIState.Instance.SplitTestInfo.ShowSmartScanProgressCookieTrayNotification;
                    break;
            }
            if (flagNotSet)
            {
                Log.Info(_logCat, "firstThreat flag not set");
                return;
            }
            ShowFirstThreatNotification(fileName, threatName, category);
        }
        /// <summary>
        /// Marks lower-ranked categories as shown too: a malware notice also suppresses PUA and
        /// tracking, and a PUA notice suppresses tracking, but a tracking notice blocks neither of
        /// the others.
        /// </summary>
        public void ShowFirstThreatNotification(string fileName, string threatName, ScanItemCategory category)
        {
            if (category == ScanItemCategory.Malware)
            {
                _shownFirst[ScanItemCategory.PUA] = true;
                _shownFirst[ScanItemCategory.Tracking] = true;
            }
            else if (category == ScanItemCategory.PUA)
            {
                _shownFirst[ScanItemCategory.Tracking] = true;
            }
            _shownFirst[category] = true;
            AppState.NotificationManager.ShowNotification(new FirstThreatNotificationEventArgs(fileName, threatName, category));
        }
        /// <summary>
        /// Note the argument order: path comes before model in the event-args constructor.
        /// </summary>
        public void ShowRemovableDriveInsertedNotification(string driveModel, string drivePath)
        {
            AppState.NotificationManager.ShowNotification(new RemovableDriveConnectedNotificationEventArgs(drivePath, driveModel));
        }
        /// <summary>
        /// Red-foreground nag with a subtitle; the button opens the real-time protection page
        /// through the website login. A null timeout keeps it until dismissed.
        /// </summary>
        public bool ShowFreeUserRealtimeNag()
        {
            var keyName = "FreeUser Realtime Nag";
            var title = L._i("Realtime Protection Is Off");
            var text = L._i("Get {0} to protect you in real-time from online threats that can slow down your PC.", () => L.args(Config.Instance.BrandDisplayName));
            var foreground = DefaultNotificationForeground.Red;
            var subtitle = L._i("Your PC is Unprotected");
            var notificationType = NotificationType.GetMoreOut;
            var buttonText = L._i("Turn On Realtime Protection");
            Action clickAction = () => AppState.WebsiteLinks.LoginToWebsite(SS_URL.TrayNotificationNag, SS_URL_ORIGIN.TrayNotificationNag);

            return ShowDefaultAdhocNotification(keyName, title, subtitle, foreground, text, notificationType, buttonText, clickAction, closeButtonCallback: null, timeoutMs: null);
        }

        /// <summary>
        /// If the event carries no process path, looks it up from the process ID before passing
        /// everything to the URL event notification.
        /// </summary>
        public void UrlEvent(UrlEventArgs e)
        {
            string path = e.ProcessPath ?? ProcessHelper.GetProcessFullPath(e.ProcessId);
            AppState.NotificationManager.ShowUrlEventNotification(e.Host,
                UrlCategoryHelper.ToFriendly(e.Category), e.Address.ToString(), e.Port, e.ProcessName, path, e.Category, e.IsWarning);
        }

        /// <summary>
        /// Records Connected so that the next disconnect is reported; the notice closes after 8 s.
        /// </summary>
        public void VpnConnected(ITranslatable connectedMessage)
        {
            _lastNotificationState = ConnectionState.Connected;

            var keyName = "VPN: Connected";
            var title = L._i("Virtual Private Network");
            var notificationType = NotificationType.VPN;

            ShowDefaultAdhocNotification(
                keyName: keyName,
                title: title,
                text: connectedMessage,
                notificationType: notificationType,
                false, 
                timeoutMs: 8000);
        }

        /// <summary>
        /// Records Disconnected, so a VpnDisconnected that follows a failed connect shows nothing.
        /// </summary>
        public void VpnConnectFailure(ITranslatable failureMessage)
        {
            _lastNotificationState = ConnectionState.Disconnected;

            var keyName = "VPN: Connect Failed";
            var title = L._i("Virtual Private Network");
            var notificationType = NotificationType.VPN;

            ShowDefaultAdhocNotification(
                keyName: keyName,
                title: title,
                text: failureMessage,
                notificationType: notificationType,
                notificationType == NotificationType.VPN);
        }

        /// <summary>
        /// Deduplicates: only the first disconnect after a connected state (or after an
        /// auto-connect) produces a notification.
        /// </summary>
        public void VpnDisconnected(ITranslatable disconnectedMessage)
        {
            if (_lastNotificationState == ConnectionState.Disconnected)
            {
                return;
            }

            _lastNotificationState = ConnectionState.Disconnected;

            var keyName = "VPN: Disconnected";
            var title = L._i("Virtual Private Network");
            var notificationType = NotificationType.VPN;
            
            ShowDefaultAdhocNotification(
                keyName: keyName,
                title: title,
                text: disconnectedMessage,
                notificationType: notificationType,
                notificationType == NotificationType.VPN, 
                timeoutMs: 8000);
        }

        /// <summary>
        /// Shows the resume-VPN prompt with a red banner and no timeout; the caller supplies the
        /// click action. ShownKillswitchEnabled is set only if the manager accepted it.
        /// </summary>
        public void VpnKillswitchEnabledPostUpdate(Action clickAction)
        {
            var keyName = "Killswitch: Enabled Post-Update";
            var title = L._i("Virtual Private Network");
            var text = L._i("Click here to resume VPN.");
            var notificationType = NotificationType.VPN;
            var hasRedBanner = true;
            var timeoutMs = (int?)null;
            var overrideSilentMode = false;
            var overrideGameMode = false;

            if (ShowDefaultAdhocNotification(keyName, title, text, notificationType, hasRedBanner, timeoutMs, clickAction, overrideSilentMode, overrideGameMode))
            {
                ShownKillswitchEnabled = true;
            }
        }

        /// <summary>
        /// Counts as connected for the disconnect deduplication; the manager builds the
        /// notification itself.
        /// </summary>
        public void VpnUnsecureWifiAutoConnected(int? timeoutMs = null)
        {
            _lastNotificationState = ConnectionState.Connected;
            AppState.NotificationManager.ShowVpnUnsecuredWifiConnectionAutoConnected(timeoutMs);
        }

        /// <summary>
        /// Positional arguments map discardChangesToLock to hasRedBanner, so the warning about
        /// losing unsaved changes is red.
        /// </summary>
        public void PwdVaultLockWarning(bool discardChangesToLock)
        {
            ITranslatable title = L._i("The Vault will lock in 2 minutes.");
            ITranslatable text = discardChangesToLock ? L._i("Any unsaved changes will be lost.") : L._i("You'll have to unlock before using Vault again.");
            ShowDefaultAdhocNotification("vaultLockWarning", title, text, NotificationType.Nag,
                discardChangesToLock, 20000);
        }

        /// <summary>
        /// Positional false and 20000 select the plain overload with no banner and a 20 s timeout.
        /// </summary>
        public void ShowGeneratedTroubleshootingData(string fileName)
        {
            ShowDefaultAdhocNotification(
                "Decompress Log Files",
                L._i("Troubleshmade"),
                L._i("Created {0} in your Documents folder.", () => L.args(fileName)),
                NotificationType.Default, false, 20000);
        }

        /// <summary>
        /// Failure notices use the same key style with the red banner on.
        /// </summary>
        public void FailedToGenerateTroubleshootingData()
        {
            ShowDefaultAdhocNotification(
                "Failed troubleshooting",
                L._i("Troubleshmade"),
                L._i("Troubleshooting file creation failed."),
                NotificationType.Default, true, 20000);
        }

        /// <summary>
        /// Reuses the key name of the troubleshooting success notice.
        /// </summary>
        public void ShowDecompressedFiles(string logDir)
        {
            ShowDefaultAdhocNotification(
                "Decompress Log Files",
                L._i("Decompressed Files"),
                L._i("Decompressed database files to {0}", () => L.args(logDir)),
                NotificationType.Default, false, 20000);
        }
        public void FailedDecompressedFiles()
        {
            ShowDefaultAdhocNotification(
                "Failed decompressing log files",
                L._i("Decompressed Files"),
                L._i("Failed to decompress database files."),
                NotificationType.Default, true, 20000);
        }


        /// <summary>
        /// ShownSuccessfullyUpdated is set only when the update notice was accepted.
        /// </summary>
        public void ShowSuccessfulAutoUpdate()
        {
            if(ShowDefaultAdhocNotification(
                "Success auto-update",
                L._i("Autoupdater"),
                L._i("Updated {0} to v{1}", () => L.args(Config.Instance.BrandDisplayName, SSApp.VERSION_STRING)),
                NotificationType.Default, false, 20000))
            {
                ShownSuccessfullyUpdated = true;
            }
        }

        /// <summary>
        /// Activation notice with an OK button and no action. For trials, a positive
        /// DaysUntilExpiry adds the evaluation length with plural forms, e.g. 7 gives the 7-day
        /// text; zero or less gives the short text.
        /// </summary>
        public bool ShowActiviationComplete(bool nowPaid)
        {
            var days = Account.Instance.DaysUntilExpiry;
            return ShowDefaultAdhocNotification(
                keyName: nowPaid ? "NowPaid" : "StartTrial",
                title: L._i("Account Activation Complete"),
                subtitle: null,
                foreground: default,
                text: nowPaid ? L._i("Thank you for upgrading!", () => L.args(Config.Instance.BrandDisplayName)) : days > 0 ? L._ip("Your account is now active!\nYour {nDays} day evaluation period has begun.", "Your account is now active!\nYour {nDays} day evaluation period has begun.", () => days, () => L.args(days)) : L._i("Your account is now active!"),
                notificationType: NotificationType.Default,
                buttonText: L._i("OK"),
                buttonAction: null,
                timeoutMs: null);
        }

        /// <summary>
        /// Skipped when activeWindowCheck is true and the app is active. Both variants share the
        /// view-results action, which opens smart-scan results and signals ShowApp.
        /// </summary>
        public void ShowPostSmartScanNotification(bool malwareDetected, bool activeWindowCheck = true)
        {
            void viewResults()
            {
                ProtectionStatusViewModel.Instance.SmartScanViewResults(null);

                try
                {
                    Mutexes.ShowApp.Set();
                }
                catch
                {

                }
            }

            if (activeWindowCheck && WindowHelper.ApplicationIsActive())
                return;

            if (malwareDetected)
            {
                ShowDefaultAdhocNotification(
                    keyName: "malwareDetected",
                    title: L._i("SmartScan has finished."),
                    text: L._i("{0} found potentially unwanted programs. Please take action.", () => L.args(Config.Instance.BrandDisplayName)),
                    notificationType: NotificationType.TaskComplete,
                    buttonText: L._i("View Threats"),
                    buttonAction: viewResults,
                    icon: "threat-top-icon@2x.png",
                    timeoutMs: null);
            }
            else
            {
                ShowDefaultAdhocNotification(
                    keyName: "noMalwareDetected", 
                    title: L._i("SmartScan has finished."),
                    text: L._i("{0} found no current issues and is monitoring for threats.", () => L.args(Config.Instance.BrandDisplayName)),
                    notificationType: NotificationType.TaskComplete,
                    buttonText: L._i("View Results"),
                    buttonAction: viewResults,
                    timeoutMs: null);
            }
        }

        /// <summary>
        /// Public Wi-Fi VPN upsell for paid, non-child accounts without VPN that are not connected;
        /// the button opens the VPN view.
        /// </summary>
        public void ShowPublicWifiDetected()
        {
            // Don't show this to basic users
            if (!Account.Instance.IsPaid)
                return;

            if (Account.Instance.HasVpn)
                return;
            
            if(Account.Instance.IsChildAccount)
                return;
            
            if (VpnViewModel.Instance.IsConnected || VpnViewModel.Instance.IsConnected)
                return;

            var title = L._i("Public Wi-Fi Network Not Secured");
            var text = L._i("Protect yourself when connecting to public Wi-Fi. Go to VPN and click CONNECT to secure your connection.", () => L.args(Config.Instance.BrandDisplayName));
            var type = NotificationType.GetMoreOut;
            var buttonText = L._i("Find Out More");
            Action buttonAction = () =>
                {
                    MainWindowViewModel.Instance.CurrentView = VpnViewModel.Instance.NavItemVm;
                    try
                    {
                        Mutexes.ShowApp.Set();
                    }
                    catch
                    {

                    }
                };
            ShowDefaultAdhocNotification(keyName: "publicWifiUpsell", title: title, text: text, notificationType: type, buttonText: buttonText, buttonAction: buttonAction, timeoutMs: null);
        }

        /// <summary>
        /// Uses OnShowTrayNotification rather than ShowNotification, with the expired-trial mode.
        /// </summary>
        public bool ShowEvaluationUserNotUpgraded()
        {
            return AppState.NotificationManager.OnShowTrayNotification(new ExpiredNotificationArgs(ExpiredNotificationArgs.Mode.ExpiredTrial));
        }

        public bool ShowPaidUserNotRenewed()
        {
            return AppState.NotificationManager.OnShowTrayNotification(new ExpiredNotificationArgs(ExpiredNotificationArgs.Mode.ExpiredPaid));
        }

        /// <summary>
        /// The button opens the data breach view and brings the main window into focus.
        /// </summary>
        public bool ShowDataBreachCheckPrompt()
        {
            string keyname = "Data Breach Check Prompt";
            var title = L._i("Check for Data Breaches");
            var text = L._i("Find out whether your accounts were exposed in a data breach.");
            NotificationType type = NotificationType.GetMoreOut;
            var buttonText = L._i("Check Now");
            Action click = () =>
                {
                    MainWindowViewModel.Instance.CurrentView = DataBreachViewModel.Instance.NavItemVm;
                    MainWindowViewModel.OpenMainWindowAndBringIntoFocus(true);
                };
            return ShowDefaultAdhocNotification(keyname, title, text, type, buttonText, click, timeoutMs: null);
        }

        /// <summary>
        /// Called by the static constructor's loop each time StartTrial is signalled; the arguments
        /// differ from the scheduled offer, which passes only false.
        /// </summary>
        public void ShowTrialOfferAndDoUpgrade()
        {
            AppState.NotificationManager.ShowNotification(new EvalutationUpgradeOfferEventArgs(true, false));
        }
    }
}
