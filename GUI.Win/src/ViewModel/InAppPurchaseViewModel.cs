/*
 * Runs a dialog for buying one addon, moving through four screens held in GuiState: the offer
 * (Upgrade), a progress view (Paying), a receipt (Success) and an error view (Failed). The header
 * texts and the Show* flags are all derived from GuiState, so setting it is what switches the
 * visible screen. PurchaseCommand starts the purchase through AsyncHelper and feeds a
 * ProgressEstimator into ProgressEstimate while it waits. It then copies the order reply into the
 * receipt properties, or passes the error to OnFailure. CloseCommand calls CloseAction. The other
 * commands open website pages or run a shell command built from BillingEmail, and, like Purchase,
 * record a tracking event whose name includes the addon's PlanCode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GetText;
using SharedDesktop;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.Api.Requests;
using CyleRia.User;
using Utilizr;
using Utilizr.Async;
using Utilizr.Extensions;
using Utilizr.Logging;
using Utilizr.Util;
using Utilizr.Windows;
using Utilzr.WPF;
using Engine.Win;
using Action = System.Action;


namespace GUI.Win.ViewModel
{
    public class InAppPurchaseViewModel : ParentViewModel
    {
        /// <summary>
        /// Upgrade has the value 0, so a new instance starts on the offer screen, because the
        /// constructor never assigns GuiState. For the same reason, LightboxStateChanged is not
        /// called until the first transition.
        /// </summary>
        public enum State
        {
            Upgrade = 0,
            Paying = 1,
            Success = 2,
            Failed = 3
        }

        /// <summary>
        /// Rebuilt from _bulletsReadonly by InitText on construction and after each locale change.
        /// </summary>
        private List<ITranslatable> _bullets;

        private string _disclaimerText;

        private State _guiState;

        private double _progressEstimate;

        private long _orderConfirmationNumber;

        private double _vat;

        private double _exVatPrice;

        private double _incVatPrice;

        private string _billingEmail;

        private Action _closeAction;

        private Action _successAction;

        private Action<bool> _lightboxStateChanged;

        /// <summary>
        /// Set once in the constructor. It supplies the name, prices, currency, discount and plan
        /// code used throughout, and it is the item passed to BuyAddon.
        /// </summary>
        private readonly Addon _addon;

        /// <summary>
        /// Used for the website tracking origins (bought or failed) and to record the order
        /// timestamp after a successful purchase.
        /// </summary>
        private readonly IAddonViewModel _addonVm;

        /// <summary>
        /// Shown as SubHeader only while in the Upgrade state; the other states build their own
        /// sub-header.
        /// </summary>
        private readonly ITranslatable _purchaseSubHeader;

        /// <summary>
        /// Created with a single segment; its PercentChanged handler copies Percent into
        /// ProgressEstimate for binding.
        /// </summary>
        private readonly ProgressEstimator _paymentProcessEstimator;

        /// <summary>
        /// Kept as given so that InitText can hand out a fresh list copy each time it runs.
        /// </summary>
        private readonly ITranslatable[] _bulletsReadonly;

        public ITranslatable HeaderBold
        {
            // Returns null in the Upgrade state, so the offer screen has no bold header part.
            get
            {
                if (ShowConfirmation)
                {
                    return L._i(aga.ati.bn(), null);
                }
                if (ShowProgress)
                {
                    return L._i(aga.ati.bO(), null);
                }
                if (ShowUnsuccessful)
                {
                    return L._i(aga.ati.bo(), null);
                }
                return null;
            }
        }

        public ITranslatable HeaderNonBold
        {
            // In the Upgrade state, this falls through to the last return, which inserts the addon
            // name. The Failed state gets an empty text instead.
            get
            {
                if (ShowConfirmation)
                {
                    return L._i(aga.ati.bP(), null);
                }
                if (ShowProgress)
                {
                    return L._i(aga.ati.bp(), () => L.args(new object[1] { L.@_(_addon.Name, Array.Empty<object>()) }));
                }
                if (ShowUnsuccessful)
                {
                    return string.Empty.WrapAsTranslatable();
                }
                return L._i(aga.ati.bQ(), () => L.args(new object[1] { L.@_(_addon.Name, Array.Empty<object>()) }));
            }
        }

        public ITranslatable SubHeader
        {
            get
            {
                // The receipt sub-header includes the account email read from Loadable<Details>
                // when it is non-empty. A null or empty email selects a variant that takes no
                // arguments.
                if (ShowConfirmation)
                {
                    string email = Loadable<Details>.Instance.EmailAddress;
                    if (!string.IsNullOrEmpty(email))
                    {
                        return L._i(aga.ati.bq(), () => L.args(new object[1] { email }));
                    }
                    return L._i(aga.ati.bR(), null);
                }
                if (ShowProgress)
                {
                    return L._i(aga.ati.br(), null);
                }
                if (ShowUnsuccessful)
                {
                    return L._i(aga.ati.bS(), null);
                }
                return _purchaseSubHeader;
            }
        }

        public string Image { get; }

        public string OldPrice { get; }

        public string NewPrice { get; }

        public List<ITranslatable> Bullets
        {
            get
            {
                return _bullets;
            }
            set
            {
                // object.Equals on lists compares references, so assigning a new list always
                // raises the notification, even when its items are the same.
                if (!object.Equals(Bullets, value))
                {
                    _bullets = value;
                    OnPropertyChanged(aga.ati.bs());
                }
            }
        }

        public ITranslatable RibbonText { get; }

        public string DisclaimerText
        {
            get
            {
                return _disclaimerText;
            }
            set
            {
                if (!string.Equals(_disclaimerText, value, StringComparison.Ordinal))
                {
                    _disclaimerText = value;
                    OnPropertyChanged(aga.ati.bT());
                }
            }
        }

        public ICommand PurchaseCommand { get; }

        public bool ShowPurchase => GuiState == State.Upgrade;

        public bool ShowProgress => GuiState == State.Paying;

        public bool ShowConfirmation => GuiState == State.Success;

        public bool ShowUnsuccessful => GuiState == State.Failed;

        /// <summary>
        /// Has no equality check: every assignment, including one that repeats the current state,
        /// raises all eight notifications and calls LightboxStateChanged.
        /// </summary>
        public State GuiState
        {
            get
            {
                return _guiState;
            }
            set
            {
                _guiState = value;
                OnPropertyChanged(new string[8]
                {
                    aga.ati.bt(),
                    aga.ati.bU(),
                    aga.ati.bu(),
                    aga.ati.bV(),
                    aga.ati.bv(),
                    aga.ati.bW(),
                    aga.ati.bw(),
                    aga.ati.bX()
                });
                // Passes false while a payment is in progress and true for every other state, so a
                // listener can block closing the lightbox during Paying.
                this.LightboxStateChanged?.Invoke(value != State.Paying);
            }
        }

        public double ProgressEstimate
        {
            get
            {
                return _progressEstimate;
            }
            set
            {
                if (_progressEstimate != value)
                {
                    _progressEstimate = value;
                    OnPropertyChanged(aga.ati.bx());
                }
            }
        }

        public long OrderConfirmationNumber
        {
            get
            {
                return _orderConfirmationNumber;
            }
            set
            {
                if (_orderConfirmationNumber != value)
                {
                    _orderConfirmationNumber = value;
                    OnPropertyChanged(aga.ati.bY());
                    OnPropertyChanged(aga.ati.by());
                }
            }
        }

        public double Vat
        {
            get
            {
                return _vat;
            }
            set
            {
                if (_vat != value)
                {
                    _vat = value;
                    OnPropertyChanged(aga.ati.bZ());
                    OnPropertyChanged(aga.ati.bz());
                }
            }
        }

        public double ExVatPrice
        {
            get
            {
                return _exVatPrice;
            }
            set
            {
                if (_exVatPrice != value)
                {
                    _exVatPrice = value;
                    OnPropertyChanged(aga.ati.CA());
                    OnPropertyChanged(aga.ati.Ca());
                }
            }
        }

        public double IncVatPrice
        {
            get
            {
                return _incVatPrice;
            }
            set
            {
                if (_incVatPrice != value)
                {
                    _incVatPrice = value;
                    OnPropertyChanged(aga.ati.CB());
                    OnPropertyChanged(aga.ati.Cb());
                }
            }
        }

        public string BillingEmail
        {
            get
            {
                return _billingEmail;
            }
            set
            {
                if (!string.Equals(_billingEmail, value, StringComparison.Ordinal))
                {
                    _billingEmail = value;
                    OnPropertyChanged(aga.ati.CC());
                    OnPropertyChanged(aga.ati.Cc());
                }
            }
        }

        /// <summary>
        /// Computed on each read from OrderConfirmationNumber, so it reflects the number set after
        /// a successful purchase.
        /// </summary>
        public ITranslatable OrderConfirmationText => L._i(aga.ati.CD(), () => L.args(new object[1] { OrderConfirmationNumber }));

        public ITranslatable AddonDisplayName => _addon.Name.WrapAsTranslatable();

        public ITranslatable OldPriceLabel { get; } = L._i(aga.ati.CF(), null);


        public ITranslatable NewPriceLabel { get; } = L._i(aga.ati.Cf(), null);


        public ITranslatable PurchaseButtonText { get; } = L._i(aga.ati.CG(), null);


        public ITranslatable DescriptionHeader { get; } = L._i(aga.ati.Cg(), null);


        public ITranslatable VatHeader { get; } = L._i(aga.ati.CH(), null);


        public ITranslatable PriceHeader { get; } = L._i(aga.ati.Ch(), null);


        public ITranslatable TotalLabel { get; } = L._i(aga.ati.CI(), null);


        public ITranslatable HelpHeader { get; } = L._i(aga.ati.Ci(), null);


        public ITranslatable HelpMessagePt1 { get; } = L._i(aga.ati.CJ(), null);


        public ITranslatable HelpMessagePt3 { get; } = L._i(aga.ati.Cj(), null);


        public ITranslatable HelpMessagePt4 { get; } = L._i(aga.ati.CK(), null);


        public ITranslatable DoneButtonText { get; } = L._i(aga.ati.Ck(), null);


        public ITranslatable ReviewBillingHistoryText { get; } = L._i(aga.ati.CL(), null);


        public ITranslatable UpdateDetailsTitle { get; } = L._i(aga.ati.Cl(), null);


        public ITranslatable UpdateDetailsText { get; } = L._i(aga.ati.CM(), null);


        public ITranslatable UpdateDetailsButtonText { get; } = L._i(aga.ati.Cl(), null);


        public ITranslatable UnsuccessfulOrOption { get; } = L._i(aga.ati.Cm(), null);


        public ITranslatable ContactSupportTitle { get; } = L._i(aga.ati.CN(), null);


        public ITranslatable ContactSupportText { get; } = L._i(aga.ati.Cn(), null);


        public ITranslatable ContactSupportButtonText { get; } = L._i(aga.ati.CO(), null);


        /// <summary>
        /// These three texts have no backing field; each read formats the current numeric value in
        /// the addon's currency, passing 2 to ToCurrencyString.
        /// </summary>
        public string VatText => Vat.ToCurrencyString(_addon.Currency, 2);

        public string ExVatPriceText => ExVatPrice.ToCurrencyString(_addon.Currency, 2);

        public string IncVatPriceText => IncVatPrice.ToCurrencyString(_addon.Currency, 2);

        /// <summary>
        /// Mirrors BillingEmail, which is filled from the purchase reply only on success.
        /// </summary>
        public string HelpMessagePt2 => BillingEmail;

        public ICommand CloseCommand { get; }

        public ICommand BillingEmailCommand { get; }

        public ICommand ReviewBillingCommand { get; }

        public ICommand SupportChatCommand { get; }

        public ICommand RegularRateCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand UpdatePaymentCommand { get; }

        public ICommand ContactSupportCommand { get; }

        public Action CloseAction
        {
            get
            {
                return _closeAction;
            }
            set
            {
                if (!object.Equals(_closeAction, value))
                {
                    _closeAction = value;
                    OnPropertyChanged(aga.ati.Cd());
                }
            }
        }

        public Action SuccessAction
        {
            get
            {
                return _successAction;
            }
            set
            {
                if (!object.Equals(_successAction, value))
                {
                    _successAction = value;
                    OnPropertyChanged(aga.ati.CE());
                }
            }
        }

        public Action<bool> LightboxStateChanged
        {
            get
            {
                return _lightboxStateChanged;
            }
            set
            {
                if (!object.Equals(LightboxStateChanged, value))
                {
                    _lightboxStateChanged = value;
                    OnPropertyChanged(aga.ati.Ce());
                }
            }
        }

        public Addon Addon => _addon;

        /// <summary>
        /// Wires the estimator, prices, ribbon and commands, then builds the localized texts once
        /// and again on every L.LocaleChanged event. The handler captures hasDiscount and discount,
        /// so later rebuilds reuse the values computed here.
        /// </summary>
        public InAppPurchaseViewModel(IAddonViewModel addonVm, Addon addon, string image, ITranslatable purchaseSubheader, ITranslatable[] bullets)
        {
            _addon = addon;
            _addonVm = addonVm;
            _purchaseSubHeader = purchaseSubheader;
            _paymentProcessEstimator = new ProgressEstimator(new ProgressEstimatorSegment(15000L));
            _paymentProcessEstimator.PercentChanged += delegate
            {
                ProgressEstimate = _paymentProcessEstimator.Percent;
            };
            Image = image;
            // When ToCurrencyString returns null, the price shown falls back to the value returned
            // by aga.ati.i().
            OldPrice = addon.RegularPrice.ToCurrencyString(addon.Currency, null) ?? aga.ati.i();
            NewPrice = addon.Price.ToCurrencyString(addon.Currency, null) ?? aga.ati.i();
            _bulletsReadonly = bullets;
            // Discount is divided by 100 into a fraction. For example, 25 gives 0.25 and counts as
            // a discount. 0 gives 0.0 and 100 gives 1.0; neither counts, because the check
            // excludes both ends, and the ribbon then uses the text without arguments.
            double discount = addon.Discount / 100.0;
            bool hasDiscount = (discount > 0.0 && discount < 1.0);
            RibbonText = (hasDiscount ? L._i(aga.ati.CP(), () => L.args(new object[1] { discount })) : L._i(aga.ati.Co(), null));
            PurchaseCommand = new RelayCommand(Purchase);
            CloseCommand = new RelayCommand(Close);
            ReviewBillingCommand = new RelayCommand(ReviewBilling);
            BillingEmailCommand = new RelayCommand(SendBillingEmail);
            SupportChatCommand = new RelayCommand(LaunchSupportChat);
            RegularRateCommand = new RelayCommand(LaunchRegularRatesPage);
            CancelCommand = new RelayCommand(LaunchCancelEmail);
            UpdatePaymentCommand = new RelayCommand(UpdatePaymentDetails);
            ContactSupportCommand = new RelayCommand(ContactSupport);
            InitText(hasDiscount, discount);
            L.LocaleChanged += delegate
            {
                InitText(hasDiscount, discount);
            };
        }

        /// <summary>
        /// Rebuilds the disclaimer and bullets, then raises a batch of 28 notifications so bound
        /// texts refresh, for example after a locale change. Both mail strings are built from the
        /// same format string, combining a localized link text with a fixed value. The discounted
        /// disclaimer template takes three arguments with the discount first; the other template
        /// takes only the two mail strings.
        /// </summary>
        private void InitText(bool hasDiscount, double discount)
        {
            string writeMailLink = L.@_(aga.ati.Cp(), Array.Empty<object>());
            string requestMailLink = L.@_(aga.ati.CQ(), Array.Empty<object>());
            string mailFormat = aga.ati.Cq();
            string requestMail = string.Format(mailFormat, writeMailLink, aga.ati.CR());
            string writeMail = string.Format(mailFormat, requestMailLink, aga.ati.Cr());
            DisclaimerText = ((!hasDiscount) ? L.@_(aga.ati.CS(), new object[2] { requestMail, writeMail }) : L.@_(aga.ati.Cs(), new object[3]
            {
                discount,
                requestMail,
                writeMail
            }));
            // A new list each time makes the Bullets setter see a different reference and notify,
            // even though the items come from the same array.
            Bullets = _bulletsReadonly.ToList();
            OnPropertyChanged(new string[28]
            {
                aga.ati.bW(),
                aga.ati.bw(),
                aga.ati.bX(),
                aga.ati.CT(),
                aga.ati.Ct(),
                aga.ati.bs(),
                aga.ati.CU(),
                aga.ati.Cu(),
                aga.ati.bT(),
                aga.ati.bY(),
                aga.ati.CV(),
                aga.ati.Cv(),
                aga.ati.CW(),
                aga.ati.Cw(),
                aga.ati.CX(),
                aga.ati.Cx(),
                aga.ati.CY(),
                aga.ati.Cy(),
                aga.ati.CZ(),
                aga.ati.Cz(),
                aga.ati.cA(),
                aga.ati.ca(),
                aga.ati.cB(),
                aga.ati.cb(),
                aga.ati.cC(),
                aga.ati.cc(),
                aga.ati.cD(),
                aga.ati.cd()
            });
        }

        /// <summary>
        /// Does nothing if no CloseAction has been assigned.
        /// </summary>
        private void Close(object parameter = null)
        {
            this.CloseAction?.Invoke();
        }

        private void ReviewBilling(object parameter = null)
        {
            // Opens the billing history page after login, tagged with the bought tracking origin,
            // then records a plan-specific event.
            SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.BillingHistory, _addonVm.InAppPurchaseTrackingBought, SS_URL_ACTION.None, Array.Empty<string>());
            AppCenterHelper.TrackEvent(aga.ati.cE() + _addon.PlanCode + aga.ati.ce(), null, AccountTypeFilter.Premium, true);
        }

        private void SendBillingEmail(object parameter = null)
        {
            // Runs a shell command made from a fixed prefix and BillingEmail. If that throws, the
            // exception is logged and the support chat page opens instead. The tracking event
            // below is recorded in both cases.
            try
            {
                Shell.Exec(aga.ati.cF() + BillingEmail, null, true, Array.Empty<string>());
            }
            catch (Exception ex)
            {
                Log.Exception(ex, aga.ati.i(), Array.Empty<object>());
                SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.SupportChat, _addonVm.InAppPurchaseTrackingBought, SS_URL_ACTION.None, Array.Empty<string>());
            }
            AppCenterHelper.TrackEvent(aga.ati.cE() + _addon.PlanCode + aga.ati.cf(), null, AccountTypeFilter.Premium, true);
        }

        private void LaunchSupportChat(object parameter = null)
        {
            SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.SupportChat, _addonVm.InAppPurchaseTrackingBought, SS_URL_ACTION.None, Array.Empty<string>());
            AppCenterHelper.TrackEvent(aga.ati.cE() + _addon.PlanCode + aga.ati.cG(), null, AccountTypeFilter.Premium, true);
        }

        private void LaunchRegularRatesPage(object paramter = null)
        {
            // These two pages use GoToWebsite with no origin, unlike the login-based links that
            // pass a tracking origin from _addonVm.
            SSApp.AppState.WebsiteLinks.GoToWebsite(SS_URL.RegularRates, SS_URL_ORIGIN.None, SS_URL_ACTION.None);
            AppCenterHelper.TrackEvent(aga.ati.cE() + _addon.PlanCode + aga.ati.cg(), null, AccountTypeFilter.Premium, true);
        }

        private void LaunchCancelEmail(object paramter = null)
        {
            SSApp.AppState.WebsiteLinks.GoToWebsite(SS_URL.CancelSubscription, SS_URL_ORIGIN.None, SS_URL_ACTION.None);
            AppCenterHelper.TrackEvent(aga.ati.cE() + _addon.PlanCode + aga.ati.cH(), null, AccountTypeFilter.Premium, true);
        }

        private void UpdatePaymentDetails(object paramter = null)
        {
            // The actions offered on the Failed screen use the failed tracking origin and close
            // the dialog after opening the page.
            SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.PaymentDetails, _addonVm.InAppPurchaseTrackingFailed, SS_URL_ACTION.None, Array.Empty<string>());
            Close();
            AppCenterHelper.TrackEvent(aga.ati.cE() + _addon.PlanCode + aga.ati.ch(), null, AccountTypeFilter.Premium, true);
        }

        private void ContactSupport(object paramter = null)
        {
            SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.Support, _addonVm.InAppPurchaseTrackingFailed, SS_URL_ACTION.None, Array.Empty<string>());
            Close();
            AppCenterHelper.TrackEvent(aga.ati.cE() + _addon.PlanCode + aga.ati.cI(), null, AccountTypeFilter.Premium, true);
        }

        /// <summary>
        /// Switches to Paying before the work starts, so the progress view appears and
        /// LightboxStateChanged receives false. The tracking event below is recorded as soon as the
        /// purchase is started, outside the callback, whatever its outcome.
        /// </summary>
        private void Purchase(object parameter = null)
        {
            GuiState = State.Paying;
            _paymentProcessEstimator.Start();
            AsyncHelper.BeginExecute(() =>
            {
                try
                {
                    // If the file at Files.InAppPurchaseFailPath exists, the callback calls
                    // Sleeper.Sleep(10000), reports a failure and finishes the estimator without
                    // calling BuyAddon. Any exception thrown by this check is swallowed, and the
                    // normal purchase continues.
                    if (File.Exists(Files.InAppPurchaseFailPath))
                    {
                        Sleeper.Sleep(10000);
                        OnFailure(aga.ati.cj());
                        // This path returns before the second try block, so its finally clause
                        // does not run here. The estimator therefore has to be finished
                        // explicitly.
                        _paymentProcessEstimator.Finished(true);
                        return;
                    }
                }
                catch
                {
                }

                try
                {
                    // The receipt fields are filled before GuiState becomes Success, so the
                    // confirmation screen appears with its values already set. The order timestamp
                    // and SuccessAction follow only after a successful reply.
                    PurchaseAddonResponse res = SSApp.AppState.AddonManager.BuyAddon(_addon);
                    OrderConfirmationNumber = res.OrderId;
                    Vat = res.Vat;
                    ExVatPrice = res.Price;
                    IncVatPrice = res.TotalPrice;
                    BillingEmail = res.SupportMailLinkSafe;
                    GuiState = State.Success;
                    _addonVm.SetAddonOrderedTimestamp();
                    this.SuccessAction?.Invoke();
                }
                catch (Exception ex)
                {
                    // The exception's Message becomes the raw error text shown to the user by
                    // OnFailure.
                    Log.Exception(LogCat, ex, aga.ati.i(), Array.Empty<object>());
                    OnFailure(ex.Message);
                }
                finally
                {
                    // Runs on both success and exception, so the progress estimate always finishes
                    // for a real purchase attempt.
                    _paymentProcessEstimator.Finished(true);
                }
            }, null, true, null);
            AppCenterHelper.TrackEvent(aga.ati.cE() + _addon.PlanCode + aga.ati.ci(), null, AccountTypeFilter.Premium, true);
        }

        /// <summary>
        /// Sets the Failed state and shows the error lightbox through the application dispatcher.
        /// The message takes a newline and the raw error as its two arguments. The failure tracking
        /// event is recorded directly, without going through the dispatcher.
        /// </summary>
        private void OnFailure(string rawError)
        {
            Application.Current.Dispatcher.SafeInvoke(() =>
            {
                GuiState = State.Failed;
                ITranslatable message = L._i(aga.ati.rj(), () => L.args(new object[2] { Environment.NewLine, rawError }));
                MainWindowViewModel.Instance.ShowErrorLightbox(message, null, null);
            });
            AppCenterHelper.TrackEvent(aga.ati.cE() + _addon.PlanCode + aga.ati.cJ(), null, AccountTypeFilter.Premium, true);
        }
    }
}
