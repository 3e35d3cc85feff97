/*
 * Backs a confirmation window shown before uninstalling. It chooses between a discount offer for
 * evaluation-trial accounts and a trial-enroll offer for free-scan-trial accounts. It exposes the
 * matching localized texts for binding and ends the process with an exit code the uninstaller
 * reads. ValidateCanShow exits with ContinueUninstall when no offer applies or the user is not
 * logged in. Both commands log a click event and then call ExitToUninstaller, which terminates the
 * process.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using GetText;
using CyleRia;
using System;
using Engine.Win;
using SharedDesktop;
using SharedDesktop.UI;
using SharedDesktop.Website;
using Utilizr;
using Utilizr.Info;
using Utilzr.WPF;
using CyleRia.User;
using Utilizr.Extensions;
using Utilizr.Logging;
using Utilizr.Windows;
using static GUI.Win.Util.Mutexes;

namespace GUI.Win.ViewModel
{
    public class UninstallConfirmViewModel : ParentViewModel
    {
        private const string OfferFileHeader = "OFFER_FILE_HEADER";
        private const string OfferFileFooter = "OFFER_FILE_FOOTER";

        #region ExitCodes

        /// <summary>
        /// Each value becomes the process exit code; ContinueUninstall is 0 and the others are
        /// distinct non-zero codes.
        /// </summary>
        public enum ExitCodes
        {
            ContinueUninstall,
            AbortUninstall = 1001,
            ReopenWithAutoUpgradeAndThenAbort = 1002,
            AbortAndLaunchOffer = 1003,

        }

        #endregion

        #region Bindings

        /// <summary>
        /// Used both as bound text and inside the analytics event names in Uninstall and Offer, so
        /// changing these strings changes the tracked event keys.
        /// </summary>
        public string KeyName
        {
            get
            {
                if (ShowTrialEnrollOffer)
                    return Strings.s_got_trial_banner_center_UninstallerStrings;

                return Strings.s_keep_paid_window_top_left_UninstallerStrings;

            }
        }

        /// <summary>
        /// All three conditions must hold; an EvaluationLength of 0 suppresses the offer even for
        /// an otherwise eligible free-scan-trial account.
        /// </summary>
        public bool ShowTrialEnrollOffer => Loadable<Account>.Instance.IsFreeScanTrial // Free scan trial user
                                            && !Loadable<UIState>.Instance.TrialRevertedOnce // AND has not already reverted to the free scan trial before
                                            && EvaluationLength > 0;

        public bool ShowDiscountOffer => Loadable<Account>.Instance.IsEvaluationTrial;

        public int EvaluationLength => Loadable<Account>.Instance.EvaluationLength;

        public double Discount => 0.85;

        public double Price => 1.00;

        /// <summary>
        /// With no addons, FirstOrDefault yields a default pair whose Value is null, so this
        /// returns null and Title falls back to the text without a price.
        /// </summary>
        public string CurrencyCode => Loadable<AddonStatus>.Instance.GetAddons().FirstOrDefault().Value?.Currency;

        public ITranslatable BannerText => ShowDiscountOffer ? 
            L._i(Strings.offer_get_fren_text_banner_window_center_UninstallerStrings, () => L.args(Discount)) :
            L._i(Strings.offer_forever_banner_center_UninstallerStrings);
        /// <summary>
        /// In the non-discount branch the singular or plural form is chosen by EvaluationLength;
        /// for example, a length of 1 selects the singular title.
        /// </summary>
        public ITranslatable Title => ShowDiscountOffer ? 
            (!string.IsNullOrEmpty(CurrencyCode)? 
                L._i(Strings.offer_get_fren_w_price_title_window_center_UninstallerStrings, () => L.args(Price.ToCurrencyString(CurrencyCode, 0))) :
                L._i(Strings.offer_get_fren_no_price_title_center_UninstallerStrings))
                : 
                L._ip(Strings.offer_forever_title_center_singular_UninstallerStrings, Strings.offer_forever_title_center_UninstallerStrings, () => EvaluationLength, () => L.args(EvaluationLength));

        public ITranslatable Message => L._ip(Strings.offer_forever_banner_center_bottom_singular_AccountOfferUI, 
            Strings.offer_forever_banner_center_bottom_UninstallerStrings, () => EvaluationLength, () => L.args(EvaluationLength));

        public ITranslatable[] Bullets => new[]
        {
            L._i(Strings.savings_bullet_UninstallerStrings, () => L.args(Discount)),
            L._i(Strings.risk_of_cleaning_bullet_UninstallerStrings),
            L._i(Strings.online_banking_protection_bullet_UninstallerStrings),
            L._i(Strings.scan_every_month_bullet_UninstallerStrings),
            L._i(Strings.secure_onetime_payment_bullet_UninstallerStrings)
        };

        public ITranslatable OfferButtonText => ShowDiscountOffer ? L._i(Strings.offer_trial_button_UninstallerStrings) : L._i(Strings.offer_button_text_UninstallerStrings);
        public ITranslatable DeclineButtonText => L._i(Strings.s_no_uninstall_button_UninstallerStrings);

        #endregion

        #region Commands

        public ICommand UninstallCommand { get; }
        public ICommand OfferCommand { get; }

        #endregion

        public UninstallConfirmViewModel()
        {
            UninstallCommand = new RelayCommand(Uninstall);
            OfferCommand = new RelayCommand(Offer);
            // Raises change notifications for the listed properties so that bound texts are
            // re-read after a language switch.
            L.LocaleChanged += (s, e) =>
            {
                OnPropertyChanged(
                    nameof(KeyName),
                    nameof(Strings.title_UninstallerStrings),
                    nameof(Title),
                    nameof(BannerText),
                    nameof(OfferButtonText),
                    nameof(DeclineButtonText));
            };
        }

        private void Uninstall(object paramter = null)
        {
            AppCenterHelper.TrackEvent("uninstall_confirm_" + KeyName + "_uninstall_click", null, AccountTypeFilter.All, true);
            ExitToUninstaller(ExitCodes.ContinueUninstall);
        }

        private void Offer(object paramter = null)
        {
            AppCenterHelper.TrackEvent("uninstall_confirm_" + KeyName + "_offer_click", null, AccountTypeFilter.All, true);
            
            //Clicked continue button to accept evaluation trial offer
            if (ShowDiscountOffer)
            {
                // Builds a login link to the products page, tagged with this window as its origin
                // and action.
                var url = SSApp.AppState.WebsiteLinks
                    .GetFullLoginLink(SS_URL.PRODUCTS, SS_URL_ORIGIN.UNINSTALL_CONFIRM_OFFER,
                        SS_URL_ACTION.BUY_FROM_UNINSTALL_CONFIRM_LGI);

                try
                {
                    var file = Path.Combine(AppInfo.AppDirectory, "offer.ITB");

                    // The URL is wrapped between the header and footer constants and written to a
                    // file in the application directory.
                    File.WriteAllText(file, OfferFileHeader + url + OfferFileFooter);

                    // cmd start opens the file through its shell association; the empty quoted
                    // argument is taken as the window title, so the quoted path is treated as the
                    // target.
                    Shell.Exec("cmd.exe", null, false, "/c start \"\" \"" + file + "\"");
                    // The pause gives the launched handler time to read the file before it is
                    // deleted.
                    Thread.Sleep(500);
                    File.Delete(file);
                }
                catch (Exception)
                { }
                // Reached even when writing or launching failed, because those exceptions are
                // swallowed.
                ExitToUninstaller(ExitCodes.AbortUninstall);
            }

            //Clicked continue button to login as free scan trial user
            

            try
            {
                
                // SafeWaitOne(0) checks the shared AppRunning handle without blocking. When it
                // returns false, StartTrial is signalled and the uninstall is aborted. Otherwise
                // the process exits with ReopenWithAutoUpgradeAndThenAbort.
                if (!AppRunning.SafeWaitOne(0))
                {
                    StartTrial.Set();
                    ExitToUninstaller(ExitCodes.AbortUninstall);
                }

                ExitToUninstaller(ExitCodes.ReopenWithAutoUpgradeAndThenAbort);                
            }
            catch (Exception e)
            {
                // Only exceptions from the handle check or the signal reach here; no exit code is
                // set, so the process keeps running with the window open.
                Log.Exception(LogCat, e, Strings.opening_product_page);
            }
        }


        public void ValidateCanShow()
        {
            // If product was not promoted in this session - close the element
            if (!ShowTrialEnrollOffer && !ShowDiscountOffer)
            {
                // Exit code 0 lets the uninstall proceed without showing the window.
                ExitToUninstaller(ExitCodes.ContinueUninstall);
            }

            // We already know it's a valid state so just return for default case of being logged in
            if (SSApp.AppState.IsLoggedIn)
                return;

            // Not logged in, so the offer is skipped and the uninstall continues.
            ExitToUninstaller(ExitCodes.ContinueUninstall);
        }

        public void ExitToUninstaller(ExitCodes ec)
        {
            // Terminates the whole process immediately, so statements after any call to this
            // method never run.
            Environment.Exit((int)ec);
        }
    }
}
