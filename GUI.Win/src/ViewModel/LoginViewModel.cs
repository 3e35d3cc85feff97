/*
 * Runs the first-run account screen: email login, manual registration, silent sign-up from an
 * installer token, anonymous auto sign-up, and moving from an anonymous account to a paid one,
 * while an SDK download starts in the constructor. The successful login and sign-up paths end in
 * WaitForSDKAndComplete, which blocks on the download event, calls IpcClients.Unlock to pair the
 * Lock taken by DoLogin and DoSignup, and tries SDK initialisation up to three times. It then
 * either raises the static Complete event or, for anonymous non-OEM accounts, shows a completion
 * view with a two-minute auto-close timer. SetupGuiMode picks the visible view, and its setter,
 * like IsBusy and LoggingOutOfAnonIntoPaid, recomputes whether the hosting lightbox may be closed.
 * The anonymous timer and completion are coordinated under ANON_LOCK.
 */
using Engine.Win;
using Engine.Win.ipc;
using static Engine.Win.SSApp;
using GUI.Win.Util;
using SharedDesktop;
using SharedDesktop.UI;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.Api;
using CyleRia.Api.Requests;
using CyleRia.User;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Rest;
using Branding.Desktop;
using Utilzr.WPF;
using Utilizr.Validation;
using Utilzr.WPF.Model;
using GetText;
using Mindscape.Raygun4Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Timer = System.Timers.Timer;
using Action = System.Action;
using System.Windows.Threading;

namespace GUI.Win.ViewModel
{
    public class LoginViewModel : ParentViewModel
    {
        // Singleton: to allow us to create loginviewmodels from xaml
        #region Instance
        private static LoginViewModel _instance;
        /// <summary>
        /// Created on first access through this property; the constructor is protected, so outside
        /// code reaches the shared instance here. Building it starts the SDK download and
        /// subscribes to the logout and locale-change events.
        /// </summary>
        public static LoginViewModel Instance => _instance ??= new LoginViewModel();
        #endregion // Instance 

        // Events

        #region GetStartedCommand
        public ICommand GetStartedCommand { get; }
        #endregion

        #region SwitchViewCommand
        /// <summary>
        /// Toggles IsLoginMode and clears validation errors without emptying the fields.
        /// </summary>
        public ICommand SwitchViewCommand { get; }
        #endregion

        #region ForgotPasswordCommand
        public ICommand ForgotPasswordCommand { get; }
        #endregion

        #region ForgotPasswordOrSignupCommand
        /// <summary>
        /// Runs forgot-password in login mode and SwitchView in registration mode, matching the two
        /// texts that ButtonLinkText shows.
        /// </summary>
        public ICommand ForgotPasswordOrSignupCommand { get; }
        #endregion

        #region EulaLinkCommand
        public ICommand EulaLinkCommand { get; }
        #endregion

        #region PrivacyLinkCommand
        public ICommand PrivacyLinkCommand { get; }
        #endregion

        #region AnonymousCompleteCommand
        /// <summary>
        /// The command parameter decides whether a smart scan may start: only a boxed bool is
        /// honoured, and anything else counts as false.
        /// </summary>
        public ICommand AnonymousCompleteCommand { get; }
        #endregion

        #region AnonymousCompleteNoAccountCommand
        public ICommand AnonymousCompleteNoAccountCommand { get; }
        #endregion

        #region AnonymousCompleteShowLoginViewCommand
        public ICommand AnonymousCompleteShowLoginViewCommand { get; }
        #endregion

        #region Complete
        /// <summary>
        /// Static, so handlers attach at class level rather than per instance; OnComplete raises it
        /// with the CanStartSmartScan flag and this instance as sender.
        /// </summary>
        public static event EventHandler<LoginCompleteEventArgs> Complete;
        #endregion

        #region SetupGuiModeInvalidated
        /// <summary>
        /// Raised on every SetupGuiMode assignment, even when the value does not change, because
        /// that setter has no equality guard.
        /// </summary>
        public event EventHandler SetupGuiModeInvalidated;
        #endregion

        // Dynamic view props

        public ITranslatable ChoosePasswordWatermark => L._i(Strings.ChoosePasswordWatermark);

        #region ButtonText
        /// <summary>
        /// Derived from IsLoginMode, whose setter raises the change notification for this property.
        /// </summary>
        public ITranslatable ButtonText => IsLoginMode ? SignInButtonText : RegisterButtonText;
        #endregion

        #region ButtonLinkText
        /// <summary>
        /// In registration mode this shows a second text instead of the forgot-password link, and
        /// the matching command switches views rather than opening the website.
        /// </summary>
        public ITranslatable ButtonLinkText => IsLoginMode ? ForgotPasswordText : L._i(Strings.AnonymousCompleteLogin);
        #endregion

        #region Title
        /// <summary>
        /// Title for the window
        /// </summary>
        public ITranslatable Title
        {
            get
            {
                // Depends only on IsLoginMode; the IsLoginMode setter and InitText are the only
                // places that notify bindings of a new value.
                if (IsLoginMode)
                {
                    return L._i(Strings.Login);
                }
                else
                {
                    return L._i(Strings.CreateAccount);
                }
            }
        }
        #endregion

        #region Disclaimer
        /// <summary>
        /// Legal disclaimer at the bottom which changes based on the section
        /// </summary>
        public string Disclaimer =>
            L.@_(Strings.DisclaimerTextWithoutPolish, 
                new object[] 
                { 
                    Strings.Eula, 
                    Strings.Url.Eula, 
                    Strings.PrivacyPolicy, 
                    Strings.Url.Privacy, // end first sentence
                    Strings.PrivacyPolicyMoreInfo,  
                    IsLoginMode ? SignInButtonText.Translation : RegisterButtonText.Translation,
                });

        #endregion

        #region SDKHeader
        /// <summary>
        /// Header for the SDK progress 
        /// </summary>
        public ITranslatable SDKHeader => SDKDownloaded ? L._i(Strings.InstalledSDK) : L._i(Strings.InstallingSDK);
        #endregion

        #region SDKStatus
        /// <summary>
        /// Stays null until the first SDK progress callback or until a sign-up flow assigns its own
        /// status.
        /// </summary>
        private ITranslatable _sdkStatus = null;
        /// <summary>
        /// Status of sdk update
        /// </summary>
        public ITranslatable SDKStatus
        {
            get => _sdkStatus;
            set
            {
                if (Equals(_sdkStatus, value))
                {
                    return;
                }
                _sdkStatus = value;
                OnPropertyChanged(nameof(SDKStatus));
            }
        }
        #endregion

        /// <summary>
        /// Recomputed on every read; InitText raises its change notification when the locale
        /// changes.
        /// </summary>
        public ITranslatable AnonymousCompleteMessage => L._i(Strings.AnonymousCompleteMessage, () => L.args(Config.Instance.BrandDisplayName));

        #region AnonymousCompleteLoginPaidHeader
        /// <summary>
        /// Switches header text on LoggingOutOfAnonIntoPaid, whose setter notifies this property.
        /// </summary>
        public ITranslatable AnonymousCompleteLoginPaidHeader => LoggingOutOfAnonIntoPaid ? L._i(Strings.Login) : L._i(Strings.LoginHeader);
        #endregion

        #region AnonymousCompleteLoginNoAccountLink
        /// <summary>
        /// Like the header above, this follows LoggingOutOfAnonIntoPaid; AnonymousCompleteNoAccount
        /// opens the account website in that state and otherwise returns to the anonymous
        /// completion view.
        /// </summary>
        public ITranslatable AnonymousCompleteLoginNoAccountLink => LoggingOutOfAnonIntoPaid ? L._i(Strings.AnonymousCompleteLoginBuy, () => L.args(Config.Instance.BrandDisplayName)) : L._i(Strings.HaveNoAccount);
        #endregion


        #region IsLoginMode
        private bool _isLoginMode;
        /// <summary>
        /// Any new property derived from IsLoginMode must be added to the notifications in this
        /// setter, or bound views keep showing the old mode's text.
        /// </summary>
        public bool IsLoginMode
        {
            get => _isLoginMode;
            set
            {
                if (_isLoginMode == value)
                {
                    return;
                }

                _isLoginMode = value;
                // Disclaimer and ShowForgotPwdLink are notified too, because both read
                // IsLoginMode.
                OnPropertyChanged(nameof(IsLoginMode));
                OnPropertyChanged(nameof(ButtonText));
                OnPropertyChanged(nameof(ButtonLinkText));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(Disclaimer));
                OnPropertyChanged(nameof(ShowForgotPwdLink));
            }
        }
        #endregion

        #region AnonymousLogin
        /// <summary>
        /// True only while the install options allow anonymous login and no anonymous attempt has
        /// failed; RevertToManualAccountCreation sets AnonymousLoginFailed, which turns this false
        /// for the rest of the session.
        /// </summary>
        public bool AnonymousLogin => InstallOptions.Instance.ShowAnonymousLogin && !AnonymousLoginFailed;
        #endregion

        #region AnonymousLoginFailed
        private bool _anonymousLoginFailed = false;
        public bool AnonymousLoginFailed
        {
            get => _anonymousLoginFailed;
            set
            {
                if (_anonymousLoginFailed == value)
                {
                    return;
                }

                _anonymousLoginFailed = value;
                OnPropertyChanged(nameof(AnonymousLoginFailed));
                // AnonymousLogin is computed from this flag, so its notification must follow.
                OnPropertyChanged(nameof(AnonymousLogin));
            }
        }
        #endregion

        #region SuppressSdkDownloadStatusUpdates
        private bool _suppressSdkDownloadStatusUpdates = false;
        /// <summary>
        /// Read only by the download progress callback, and only while AnonymousLogin is true:
        /// token and anonymous sign-up set it so their own SDKStatus messages are not overwritten
        /// by download progress.
        /// </summary>
        public bool SuppressSdkDownloadStatusUpdates
        {
            get => _suppressSdkDownloadStatusUpdates;
            set
            {
                if (_suppressSdkDownloadStatusUpdates == value)
                {
                    return;
                }

                _suppressSdkDownloadStatusUpdates = value;
                OnPropertyChanged(nameof(SuppressSdkDownloadStatusUpdates));
            }
        }
        #endregion

        #region FullName
        private string _fullName = null;
        public string FullName
        {
            get => _fullName;
            set
            {
                // The static string.Equals accepts nulls, so moving from null to null skips the
                // notification, as does assigning an equal string.
                if (string.Equals(_fullName, value))
                {
                    return;
                }

                _fullName = value;
                OnPropertyChanged(nameof(FullName));
            }
        }
        #endregion

        #region Email
        private string _email = null;
        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value))
                {
                    return;
                }

                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }
        #endregion

        #region Password
        private string _password = null;
        /// <summary>
        /// Held as plain text for binding; DoLogin and DoSignup trim it in place before validation
        /// and before sending it.
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value))
                {
                    return;
                }

                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }
        #endregion

        #region IsBusy
        private bool _isBusy;
        /// <summary>
        /// No equality guard: every assignment notifies bindings and recomputes the lightbox close
        /// state, which depends on IsBusy.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                UpdateLightBoxCloseState();
            }
        }
        #endregion

        #region IntroAnimationAttempted
        private bool _introAnimationAttempted =false;
        public bool IntroAnimationAttempted
        {
            get => _introAnimationAttempted;
            set
            {
                if (_introAnimationAttempted == value)
                {
                    return;
                }

                _introAnimationAttempted = value;
                OnPropertyChanged(nameof(IntroAnimationAttempted));
            }
        }
        #endregion

        #region ShowForgotPwdLink
        /// <summary>
        /// The forgot-password link appears only in login mode and only during the IntroAnimation
        /// view; the SetupGuiMode setter notifies this property.
        /// </summary>
        public bool ShowForgotPwdLink => IsLoginMode && SetupGuiMode == ViewModel.SetupGuiMode.IntroAnimation;
        #endregion

        #region SetupGuiMode
        private SetupGuiMode _setupGuiMode;
        /// <summary>
        /// Each assignment notifies bindings, raises SetupGuiModeInvalidated and updates the
        /// lightbox close state, even when the value is unchanged.
        /// </summary>
        public SetupGuiMode SetupGuiMode
        {
            get => _setupGuiMode;
            set
            {
                _setupGuiMode = value;
                OnPropertyChanged(nameof(SetupGuiMode), nameof(ShowForgotPwdLink));
                OnSetupGuiModeInvalidated();
                UpdateLightBoxCloseState();
            }
        }
        #endregion

        #region SDKDownloadProgressPercent
        /// <summary>
        /// Compared exactly as a double; the formatted text is notified together so both stay in
        /// step.
        /// </summary>
        private double _sdkDownloadProgressPercent = 0;
        public double SDKDownloadProgressPercent
        {
            get => _sdkDownloadProgressPercent;
            set
            {
                // Repeated progress reports of the same percent do not raise notifications.
                if (_sdkDownloadProgressPercent == value)
                {
                    return;
                }

                _sdkDownloadProgressPercent = value;
                OnPropertyChanged(nameof(SDKDownloadProgressPercent));
                OnPropertyChanged(nameof(SDKDownloadProgressPercentFormatted));
            }
        }
        #endregion

        #region SDKDownloaded
        /// <summary>
        /// Set here when the SDK is already present, and by WaitForSDKAndComplete once the download
        /// event fires.
        /// </summary>
        private bool _sdkDownloaded = false;
        public bool SDKDownloaded
        {
            get => _sdkDownloaded;
            set
            {
                if (_sdkDownloaded == value)
                {
                    return;
                }

                _sdkDownloaded = value;
                OnPropertyChanged(nameof(SDKDownloaded));
                // SDKHeader switches from installing to installed text on this flag.
                OnPropertyChanged(nameof(SDKHeader));
            }
        }
        #endregion

        #region SDKDownloadProgressPercentFormatted
        /// <summary>
        /// Formats the raw percent with the PercentProgress template from Strings; it is re-read
        /// whenever the percent setter notifies.
        /// </summary>
        public string SDKDownloadProgressPercentFormatted => string.Format(Strings.PercentProgress, SDKDownloadProgressPercent);
        #endregion

        #region LoggingOutOfAnonIntoPaid
        private bool _loggingOutOfAnonIntoPaid;
        /// <summary>
        /// OnComplete resets this to false. Besides its own notifications, the setter refreshes the
        /// lightbox close state, because closing is only offered while this is true.
        /// </summary>
        public bool LoggingOutOfAnonIntoPaid
        {
            get => _loggingOutOfAnonIntoPaid;
            set
            {
                _loggingOutOfAnonIntoPaid = value;
                OnPropertyChanged(nameof(LoggingOutOfAnonIntoPaid), nameof(AnonymousCompleteLoginPaidHeader), nameof(AnonymousCompleteLoginNoAccountLink));
                UpdateLightBoxCloseState();
            }
        }
        #endregion

        #region manual resets
        /// <summary>
        /// _sdkDownloadComplete is set when the download finishes, or straight away when the SDK is
        /// already installed for a logged-in account; WaitForSDKAndComplete blocks on it.
        /// _launchPixelReady gates the website task started after account creation: that task waits
        /// on it until OnComplete or a sign-up failure sets it.
        /// </summary>
        readonly ManualResetEvent _sdkDownloadComplete, _launchPixelReady;
        #endregion

        #region LightBoxInfo
        /// <summary>
        /// Null until SetLightBoxInfo is called; UpdateLightBoxCloseState does nothing before that.
        /// </summary>
        LightBoxInfo _lightBoxInfo;
        #endregion

        #region _premiumAccountLoginAttemptCausedLogout
        /// <summary>
        /// Set to true just before the paid-login flow logs the current account out, and back to
        /// false when that paid login succeeds; GuaranteeLoggedIn reads it to decide whether to
        /// complete.
        /// </summary>
        bool _premiumAccountLoginAttemptCausedLogout = false;
        #endregion

        #region _loginTokenUsed
        /// <summary>
        /// Make sure this only happens once, IMPORTANT: Only trust this flag if you lock on ANON_LOCK
        /// </summary>
        bool _loginTokenUsed = false;
        #endregion

        protected LoginViewModel()
        {
            // Both events are created before StartSDKDownload below, because the download
            // callbacks set _sdkDownloadComplete.
            _sdkDownloadComplete = new ManualResetEvent(false);
            _launchPixelReady = new ManualResetEvent(false);

            // The field starts as false, so a true option fires the dependent notifications, and a
            // false option leaves the setter without effect.
            IsLoginMode = InstallOptions.Instance.LoginIsInitialView;

            // Each validator is given a trimming function, so leading and trailing spaces are
            // ignored when checking, and null input stays null.
            FullNameValidater = Validater.CreateNameValidater(
                3,
                (input) => input?.Trim()
            );

            PasswordValidater = Validater.CreatePasswordValidater(
                3,
                (input) => input?.Trim()
            );

            EmailValidater = Validater.CreateEmailValidater(
                (input) => input?.Trim()
            );

            // Every command wraps a private method taking an optional parameter, and none supplies
            // a can-execute check.
            GetStartedCommand = new RelayCommand(GetStarted);
            SwitchViewCommand = new RelayCommand(SwitchView);
            ForgotPasswordCommand = new RelayCommand(ForgotPassword);
            ForgotPasswordOrSignupCommand = new RelayCommand(ForgotPasswordOrSignup);
            EulaLinkCommand = new RelayCommand(OpenEulaLink);
            PrivacyLinkCommand = new RelayCommand(OpenPrivacyLink);
            AnonymousCompleteCommand = new RelayCommand(AnonymousCompleted);
            AnonymousCompleteNoAccountCommand = new RelayCommand(AnonymousCompleteNoAccount);
            AnonymousCompleteShowLoginViewCommand = new RelayCommand(ShowAnonymousPaidLogin);
            
            // The download runs while the form is being filled in; WaitForSDKAndComplete later
            // blocks on its completion event.
            StartSDKDownload();

            #region AppState.LoggedOut
            // The paid-login flow logs the current account out itself, so the two early returns
            // below keep that flow's view and fields intact, while any other logout resets the
            // screen to a blank login form.
            AppState.LoggedOut += (sender, args) =>
            {
                if (SetupGuiMode == ViewModel.SetupGuiMode.AnonymousCompleteLoginToPaid)
                {
                    // the user wants to login, do not reset their login view
                    return;
                }
                else if (SetupGuiMode == ViewModel.SetupGuiMode.AnonymousCompleteLoginToPaidSetup)
                {
                    // the user has logged in, was logged out again by us logging in,
                    // we've restored the user's account details, and are checking the SDK status.
                    return;
                }

                // Stopping and dropping the timer before the mode changes keeps a pending Elapsed
                // from calling OnComplete after the logout; its handler checks Enabled through a
                // null-conditional, so a null timer also counts as stopped.
                _anonCompleteTimer?.Stop();
                _anonCompleteTimer = null;
                Password = null;
                SetupGuiMode = ViewModel.SetupGuiMode.LoginSignup;
                IsLoginMode = true;
                IsBusy = false;
                // Clearing the failure flag makes AnonymousLogin follow the install options again.
                AnonymousLoginFailed = false; // Where logged out, use regular login page

                // ClearValidation runs through the application dispatcher and also empties the
                // name, email and password fields.
                SafeInvoker.SafeInvoke(
                    Application.Current.Dispatcher, 
                    () =>
                    {
                        ClearValidation(true);
                    }
                );
            };
            #endregion

            // A language change re-raises the notifications for all translated texts so bindings
            // re-read them.
            L.LocaleChanged += (s, e) =>
            {
                InitText();
            };
        } // ctor

        /// <summary>
        /// Notifies bindings for each text property. A new translatable property must be added
        /// here, or it keeps its old language after a locale change.
        /// </summary>
        private void InitText()
        {
            OnPropertyChanged(nameof(SignInTabText));
            OnPropertyChanged(nameof(RegisterTabText));
            OnPropertyChanged(nameof(SignInButtonText));
            OnPropertyChanged(nameof(RegisterButtonText));
            OnPropertyChanged(nameof(UsernameWatermark));
            OnPropertyChanged(nameof(PasswordWatermark));
            OnPropertyChanged(nameof(NameWatermark));
            OnPropertyChanged(nameof(EmailWatermark));
            OnPropertyChanged(nameof(ForgotPasswordText));
            OnPropertyChanged(nameof(CreateAccountLinkButtonText));
            OnPropertyChanged(nameof(ButtonText));
            OnPropertyChanged(nameof(SDKStatus));
            OnPropertyChanged(nameof(ChoosePasswordWatermark));
            OnPropertyChanged(nameof(ButtonLinkText));
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Disclaimer));
            OnPropertyChanged(nameof(SDKHeader));
            OnPropertyChanged(nameof(AnonymousCompleteHeader));
            OnPropertyChanged(nameof(AnonymousCompleteMessage));
            OnPropertyChanged(nameof(AnonymousCompleteButtonText));
            OnPropertyChanged(nameof(AnonymousCompleteLoginViewButtonText));
            OnPropertyChanged(nameof(AnonymousCompleteLoginPaidHeader));
            OnPropertyChanged(nameof(AnonymousCompleteLoginPaidMessage));
            OnPropertyChanged(nameof(AnonymousCompleteLoginNoAccountLink));
            OnPropertyChanged(nameof(PremiumLoginCompleteHeader));
            OnPropertyChanged(nameof(PremiumLoginCompleteStatus));
        }

        // Translatable

        #region SignInTabText
        public ITranslatable SignInTabText { get; } = L._i(Strings.SignIn);
        #endregion

        #region RegisterTabText
        public ITranslatable RegisterTabText { get; } = L._i(Strings.Register);
        #endregion

        #region SignInButtonText
        public ITranslatable SignInButtonText { get; } = L._i(Strings.SignIn);
        #endregion

        #region RegisterButtonText
        public ITranslatable RegisterButtonText { get; } = L._i(Strings.Register);
        #endregion

        #region UsernameWatermark
        public ITranslatable UsernameWatermark { get; } = L._i(Strings.UsernameWatermark);
        #endregion

        #region PasswordWatermark
        public ITranslatable PasswordWatermark { get; } = L._i(Strings.PasswordWatermark);
        #endregion

        #region NameWatermark
        public ITranslatable NameWatermark { get; } = L._i(Strings.NameWatermark);
        #endregion

        #region EmailWatermark
        public ITranslatable EmailWatermark { get; } = L._i(Strings.EmailWatermark);
        #endregion

        #region CreateAccountLinkButtonText
        public ITranslatable CreateAccountLinkButtonText { get; } = L._i(Strings.CreateAccountLink);
        #endregion
        
        #region ForgotPasswordText
        public ITranslatable ForgotPasswordText { get; } = L._i(Strings.ForgotPasswordLink);
        #endregion

        #region AnonymousCompleteHeader
        public ITranslatable AnonymousCompleteHeader { get; } = L._i(Strings.LoginHeader);
        #endregion

        #region AnonymousCompleteButtonText
        public ITranslatable AnonymousCompleteButtonText { get; } = L._i(Strings.AnonymousCompleteShowApp);
        #endregion

        #region AnonymousCompleteLoginViewButtonText
        public ITranslatable AnonymousCompleteLoginViewButtonText { get; } = L._i(Strings.AnonymousCompleteLogin);
        #endregion

        #region AnonymousCompleteLoginPaidMessage
        public ITranslatable AnonymousCompleteLoginPaidMessage { get; } = L._i(Strings.AnonymousCompleteLoginPaidMessage, () => L.args(Config.Instance.BrandDisplayName));
        #endregion

        #region PremiumLoginCompleteHeader
        public ITranslatable PremiumLoginCompleteHeader { get; } = L._i(Strings.AnonymousCompleteLoginPaidComplete);
        #endregion

        #region PremiumLoginCompleteStatus
        public ITranslatable PremiumLoginCompleteStatus { get; } = L._i(Strings.AnonymousCompleteLoginPaidWelcomeOne);
        #endregion


        // Validation

        #region FullNameValidater
        public Validater FullNameValidater { get; }
        #endregion

        #region EmailValidater
        /// <summary>
        /// Validates the trimmed email; DoLogin and DoSignup read IsValid and pass the result's
        /// ToString to RaiseValidationError on failure.
        /// </summary>
        public Validater EmailValidater { get; }
        #endregion

        #region PasswordValidater
        public Validater PasswordValidater { get; }
        #endregion

        #region ANON AccountType vars

        // IMPORTANT: You MUST lock on this object before accessing any anonymous user vars
        readonly object ANON_LOCK = new object();

        /// <summary>
        /// Created by SetAnonCompleteWithTimedStart; stopped by its own Elapsed handler, by
        /// AnonymousCompleted under ANON_LOCK, and by the logout handler.
        /// </summary>
        Timer _anonCompleteTimer;

        #endregion

        /// <summary>
        /// Covers three cases: logged out (SDK installed or not) or logged in without the SDK
        /// starts the download; logged in with the SDK already installed sets the completion event
        /// at once and marks the SDK downloaded.
        /// </summary>
        private void StartSDKDownload()
        {
            if (!AppState.IsLoggedIn || !DalrotiaSDK.IsSDKInstalled)
            {
                // get the update ready
                DalrotiaSDK.BeginDownloadSDKWithGUIProcess(
                    false,
                    (percent, status) =>
                    {
                        // When the anonymous flow is active and suppression is on, both the
                        // percent and the status from the download are dropped, so the sign-up
                        // status stays visible.
                        if (AnonymousLogin && SuppressSdkDownloadStatusUpdates)
                        {
                            return;
                        }

                        // Progress writes go through the property setters, which notify bindings
                        // only when the value changes.
                        SDKDownloadProgressPercent = percent;
                        SDKStatus = status.ToTranslatable();
                    },
                    (ex) => SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => MainWindowViewModel.Instance.ShowErrorLightbox(L._i(Strings.SDKDownloadErrorMessage, () => L.args(Environment.NewLine, ex.Message)), null, () => Environment.Exit(0))),
                    () =>
                    {
                        // Completion sets the event but not SDKDownloaded; WaitForSDKAndComplete
                        // sets that flag after it wakes.
                        Log.Info(LogCat, Strings.SDKDownloadComplete);
                        _sdkDownloadComplete.Set();
                    },
                    true, true    
                );
            }
            else if (DalrotiaSDK.IsSDKInstalled)
            {
                // If already logged in with the SDK installed, the event is set straight away so
                // WaitForSDKAndComplete does not block. A logged-in user without the SDK gets the
                // download above.
                _sdkDownloadComplete.Set(); // We won't need it now as SDK has updated
                SDKDownloaded = true;
            }
        }

        // now we wait for that to be completed
        private void WaitForSDKAndComplete(bool isAnonymousUser = false, bool enableRealtime = false)
        {
            // Blocks the calling thread with no timeout until the download completion callback, or
            // StartSDKDownload for an installed SDK, sets the event.
            _sdkDownloadComplete.WaitOne();
            Log.Info(LogCat, $"WaitForSDKAndComplete (isAnonymousUser {isAnonymousUser}, enableRealtime {enableRealtime}");

            SDKDownloaded = true;
            // Additional step: We can't just say 'lock' because there are issues regarding buy page from the login.
            // Now before WaitForSDKAndComplete is called, the caller method should have already called 'lock' _ONCE_ and we would unlock it _ONCE_ here
            // Note: We lock before initializing SDK, because we don't want the GUI to ever be able to call login and create any weird side-effects
            // This is because if we call lock multiple times (lock may be called in other places as well), then the 'unlock'
            // doesn't process any of the pending requests. 
            IpcClients.Unlock();
            // Stays false only if all three initialisation attempts throw.
            bool initializationOperationDone = false;
            // Theory: If we fail to init, the license verification has never gone through, and therefore we don't know if it's a problem with SDK server (no internet)
            // or with SS server (no claim / wrong credentials). But regardless of the reason, we want it to succeed as soon as possible (i.e. when the first system restart is done)
            // But, we don't want to auto consume (and lose) our trial.
            // So what we should do here is try multiple times with a delay hoping the action could succeed (and this for success will happen with DB/BB/FW/whatever device).
            // While this is retried, we could also check where the problems were, but for the sake of this comment, we shall just assume that the order is correct and won't do steps in order.
            for (int i = 0; i < 3; ++i)
            {
                try
                {
                    Log.Info(LogCat, "SDK not yet initialized: Starting to initialize");
                    // Each attempt either throws, which is logged before the loop continues, or
                    // returns, which sets the flag and breaks. For example, if the first call
                    // throws and the second returns, initialisation runs twice and the flag ends
                    // up true.
                    DalrotiaSDK.InitialiseSDKWithGUIProcess(
                        (percent, status) =>
                        {
                            // Unlike the download callback, these progress updates are never
                            // suppressed.
                            SDKDownloadProgressPercent = percent;
                            SDKStatus = status.ToTranslatable();
                        },
                        enableRealtime, true,
                        (erroredResult) =>
                        {
                            // Errors reported through this callback go to a lightbox; only an
                            // exception thrown by the call itself reaches the catch below and
                            // starts another attempt.
                            MainWindowViewModel.Instance.ShowSdkInitislationErrorLightbox(erroredResult);
                        }
                    );
                    initializationOperationDone = true;
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, Strings.Unknown);
                    continue;
                }
                break; // Successful, no need to iterate.
            }
            if (!initializationOperationDone)
            {
                // After three failures the flow goes on to complete anyway, so the window still
                // opens.
                Log.Error(LogCat, "SDK initialization failed"); // No more recovery is possible; GUI should start, but protection won't be enabled (due to SDK actions prior to this, this could've already been enabled previously).
            }

            // Already cover this as well
            try
            {
                // A second Unlock; any exception is only logged so completion still proceeds.
                IpcClients.Unlock();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, Strings.Unknown);
            }

            // OEM installs count as non-anonymous here, and OnComplete(!isOEM) forbids the smart
            // scan for them. For example, an anonymous OEM account gets OnComplete(false), while a
            // non-OEM login gets OnComplete(true).
            bool isOEM = InstallOptions.Instance.OEM;

            if (!isAnonymousUser || isOEM)
            {
                IsBusy = false;
                OnComplete(!isOEM); // OEM shouldn't start any scans
            }
            else
            {
                // Anonymous non-OEM accounts get the completion view and timer instead of
                // completing straight away.
                SetAnonCompleteWithTimedStart();
            }
        }

        #region AnonCompleteTimer
        private void SetAnonCompleteWithTimedStart()
        {
            // Keep a little timer for the anon GUI, to automatically close it if it just sits there
            AppCenterHelper.TrackEvent(Strings.TelemetryError.AneccountGuiAppears);

            // The mode changes before the timer starts, so the anonymous completion view is
            // already shown when the countdown begins.
            SetupGuiMode = ViewModel.SetupGuiMode.AnonymousComplete;
            // 120 * 1000 milliseconds, so two minutes. A System.Timers.Timer fires on a
            // thread-pool thread and, with AutoReset left at its default, keeps firing until the
            // handler stops it.
            _anonCompleteTimer = new Timer(120 * 1000);
            _anonCompleteTimer.Elapsed += (s, e) =>
            {
                AppCenterHelper.TrackEvent(Strings.Guest);

                // ANON_LOCK pairs with AnonymousCompleted: if that method stopped the timer first,
                // the Enabled check below returns without completing a second time.
                lock (ANON_LOCK)
                {
                    if (_anonCompleteTimer?.Enabled != true) return;

                    _anonCompleteTimer?.Stop();

                    // If we are no longer showing it then leave it
                    if (SetupGuiMode != ViewModel.SetupGuiMode.AnonymousCompleteLoginToPaid &&
                        SetupGuiMode != ViewModel.SetupGuiMode.AnonymousCompleteLoginToPaidSetup)
                    {
                        // Completes with a smart scan allowed, unless the view has moved into one
                        // of the two paid-login modes, where the paid flow completes on its own.
                        OnComplete(true);
                    }
                }
            };
            _anonCompleteTimer.Start();

            try
            {
                // Signal the running app to bring its window to the front.
                Util.Mutexes.ShowApp.Set();
            }
            catch (Exception)
            {
            }
        }
        #endregion AnonCompleteTimer

        // Validation

        #region RaiseValidationError
        private void RaiseValidationError(params string[] validationMessages)
        {
            // Joins the messages with a newline and dash, then trims spaces and newlines from both
            // ends. For example, "Name too short" and "Bad email" give "Name too short\n- Bad
            // email".
            string validationErrors = string.Join("\n- ", validationMessages).Trim(new char[] { ' ', '\n' });
            ITranslatable errorMessage = L._i(Strings.LoginCreateAccountValidationFailed, () => L.args(Environment.NewLine, validationErrors));
            // The error goes to the main window's lightbox, not to the field validators.
            MainWindowViewModel.Instance.ShowErrorLightbox(errorMessage);
        }
        #endregion // RaiseValidationError

        // Commands

        #region GetStarted
        private void GetStarted(object paramter = null)
        {
            // Routes the main button by view: the paid-login view runs the anonymous-to-paid
            // login, the login/signup view runs login or registration depending on IsLoginMode,
            // and any other view ignores the press.
            if (SetupGuiMode == ViewModel.SetupGuiMode.AnonymousCompleteLoginToPaid)
            {
                DoAnonymousPaidLoginAsync();
                return;
            }

            if (SetupGuiMode == ViewModel.SetupGuiMode.LoginSignup)
            {
                if (IsLoginMode)
                {
                    DoLogin();
                }
                else
                {
                    DoSignup();
                }
            }
        }
        #endregion

        #region ShouldEnableRealtimeForLogin
        /// <summary>
        /// Reloads the account so the decision uses fresh data; if the reload throws, the error is
        /// logged and the already loaded instance is used. Realtime is enabled only for an active
        /// paid or trial account on a licensed device.
        /// </summary>
        private bool ShouldEnableRealtimeForLogin()
        {
            try
            {
                Account.ReloadInstance();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }

            return Account.Instance.IsActivePaidOrTrial && Account.Instance.DeviceIsLicenced;
        }
        #endregion

        #region DoLogin
        /// <summary>
        /// Success/failure callbacks set for autosignup reasons.
        /// </summary>
        /// <param name="validationFailed">Custom action on validation failure</param>
        /// <param name="customSuccessCallback">Null to use default of IsBusy = false</param>
        /// <param name="customErrorCallback">Null to use default of showing error message and sending to logging</param>
        private void DoLogin(Action validationFailed = null, Action customSuccessCallback = null, Action<Exception> customErrorCallback = null)
        {
            // Trimming, validation and any error lightbox run through the dispatcher, and the
            // outcome comes back through this captured flag.
            bool validData = false;

            SafeInvoker.SafeInvoke(
                Application.Current.Dispatcher,
                () =>
                {
                    // Trimmed values are written back, so the form shows them and LoginAsync sends
                    // them.
                    Email = Email?.Trim();
                    Password = Password?.Trim();

                    var emailValidation = EmailValidater.Validate(Email);
                    var passwordValidation = PasswordValidater.Validate(Password);

                    if (!emailValidation.IsValid || !passwordValidation.IsValid)
                    {
                        RaiseValidationError(
                            emailValidation.ToString(),
                            passwordValidation.ToString()
                        );

                        // Exit
                        return;
                    }

                    validData = true;
                }
            );

            // On invalid input no IPC lock has been taken yet; the optional hook lets the
            // paid-login flow restore the account it saved beforehand.
            if (!validData)
            {
                validationFailed?.Invoke();
                return;
            }

            // Taken only after validation passes; WaitForSDKAndComplete calls the matching Unlock
            // once login succeeds.
            IpcClients.Lock();

            IsBusy = true; // Unbusied in WaitForSDK

            string previousEmailAddress = Details.Instance.EmailAddress;
            if (!Email.Trim().Equals(previousEmailAddress, StringComparison.OrdinalIgnoreCase))
            {
                UIState.ResetForDifferentUser();
            }

            // The login time is recorded and saved in the background before the request is sent.
            UIState.Instance.LoginTimestamp = DateTime.UtcNow.ToUnixTimestamp();
            UIState.SaveInstanceAsync();
            
            AppState.LoginAsync(
                Email,
                Password,
                (ar) =>
                {
                    try
                    {
                        // Finishes the asynchronous login; a failure surfaces as an exception here
                        // and goes to the catch.
                        AppState.EndLoginAsync(ar);

                        if (customSuccessCallback == null)
                        {
                            IsBusy = false;
                            SetupGuiMode = ViewModel.SetupGuiMode.IntroAnimation;
                            // By default the view switches to the intro animation and this
                            // callback thread then blocks until the SDK is ready before
                            // completing.
                            WaitForSDKAndComplete(enableRealtime: ShouldEnableRealtimeForLogin());
                        }
                        else
                        {
                            customSuccessCallback();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Busy is cleared on every failure, whether the default or a custom error
                        // handler follows.
                        IsBusy = false;

                        if (customErrorCallback == null)
                        {
                            // Any message containing "ssl" in any letter case, such as "The SSL
                            // connection could not be established", gets the VPN settings text
                            // with the SSL support link; other failures show the raw message. Both
                            // branches send an error report.
                            if (ex.Message?.IndexOf("ssl", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                ITranslatable errorMessage = L._i(Strings.VPNSettingsIssue, () => L.args(Environment.NewLine, Config.Instance.BrandDisplayName));

                                MainWindowViewModel.Instance.ShowErrorLightbox(errorMessage, AppState.WebsiteLinks.SslSupportLink);

                                SendErrorReport(ex, Strings.ModeEmailLogin, Email);
                            }
                            else
                            {
                                ITranslatable errorMessage = L._i(Strings.LoginErrorMessage, () => L.args(Environment.NewLine, ex.Message));
                                MainWindowViewModel.Instance.ShowErrorLightbox(errorMessage);

                                SendErrorReport(ex, Strings.ModeEmailLogin, Email);
                            }
                        }
                        else
                        {
                            customErrorCallback(ex);
                        }
                    }
                }
            );
        }
        #endregion // DoLogin

        #region DoSignup
        private void DoSignup()
        {
            // In this overload the IPC lock is taken before validation, so the invalid-input
            // branch below must release it again.
            IpcClients.Lock();

            Email = Email?.Trim();
            Password = Password?.Trim();
            FullName = FullName?.Trim();
            // The name is validated here as well, unlike in DoLogin.
            var nameValidation = FullNameValidater.Validate(FullName);
            var emailValidation = EmailValidater.Validate(Email);
            var passwordValidation = PasswordValidater.Validate(Password);

            if (!nameValidation.IsValid || !emailValidation.IsValid || !passwordValidation.IsValid)
            {
                RaiseValidationError(
                    nameValidation.ToString(),
                    emailValidation.ToString(),
                    passwordValidation.ToString()
                );

                IpcClients.Unlock();

                // Exit
                return;
            }

            // The overload sets IsBusy, sends the request and calls one of the two callbacks
            // below.
            DoSignup(
                Email.Trim(),
                Password.Trim(),
                FullName.Trim(),
                () =>
                {
                    // Success goes to the intro animation and then blocks for the SDK; the default
                    // arguments mark the account as non-anonymous without realtime.
                    SetupGuiMode = ViewModel.SetupGuiMode.IntroAnimation;
                    WaitForSDKAndComplete();
                },
                (ex) =>
                {
                    IsBusy = false;
                    // Setting _launchPixelReady releases any website task still waiting on it.
                    _launchPixelReady.Set();
                    
                    ITranslatable errorMessage = L._i(Strings.RegisterAccountErrorMessage, () => L.args(Environment.NewLine, ex.Message));
                    MainWindowViewModel.Instance.ShowErrorLightbox(errorMessage);

                    SendErrorReport(ex, Strings.ModeNoLoginSignup, Email);
            });
        }
        #endregion

        /// <summary>
        /// Uses the login token (if any) given by the partner to silently sign-up.
        /// </summary>
        /// <returns>true if a login token was found and used, false otherwise.</returns>
        #region DoTokenSignup
        public bool DoTokenSignup()
        {
            // Returns false without changing anything when a token was already used, when the
            // installer path is empty or missing, or when the installer holds no token; otherwise
            // it returns true right away and the exchange continues asynchronously.
            if (_loginTokenUsed)
            {
                return false;
            }

            if (string.IsNullOrEmpty(Switches.Instance.InstallerPath))
            {
                Log.Info("Installer argument is empty, aborting url login token check");
                return false;
            }

            if (!File.Exists(Switches.Instance.InstallerPath))
            {
                Log.Info("Installer file does not exist, aborting url login token check");
                return false;
            }

            // Reads the login token from the installer file given on the command line.
            var token = UrlLoginTokenHelper.GetLoginTokenFromInstaller(Switches.Instance.InstallerPath);

            if (string.IsNullOrEmpty(token))
            {
                Log.Info("Empty token from installer");
                return false;
            }

            // Switches to the intro animation before the request, so the form is not shown while
            // credentials are fetched.
            SetupGuiMode = ViewModel.SetupGuiMode.IntroAnimation;
            var request = new GetAuthTokenRequest {Token = token};

            Log.Info("Requesting real credentials using the url login token");
            // Marked before the request is sent, so a second call returns false even if this
            // exchange later fails.
            this._loginTokenUsed = true;
            AppState.APIClient.BeginExecuteRequest(
                request,
                (ar) =>
                {
                    try
                    {
                        // Suppression keeps the credentials message from being overwritten by
                        // download progress until the account type is known.
                        SuppressSdkDownloadStatusUpdates = true;
                        SDKStatus = L._i(Strings.GettingCredentials);

                        // A missing or empty ApiToken is turned into an exception, so it takes the
                        // same fallback path as a failed request.
                        var result = AppState.APIClient.EndExecuteRequest(ar, request);
                        if (string.IsNullOrEmpty(result.Result?.ApiToken))
                        {
                            throw new ArgumentNullException("ApiToken");
                        }

                        // Anonymity is judged from the stored account email ending with
                        // AutoSignupEmailDomain, ignoring case; the paid flag is passed on as the
                        // realtime switch.
                        var isAnonymousUser = Details.Instance.EmailAddress.EndsWith(
                            Account.AutoSignupEmailDomain,
                            StringComparison.InvariantCultureIgnoreCase
                        );

                        var isPaid = Account.Instance.IsPaid;
                        SuppressSdkDownloadStatusUpdates = false;

                        WaitForSDKAndComplete(
                            isAnonymousUser,
                            isPaid);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex);

                        // On any failure, installs that allow anonymous login fall back to auto
                        // sign-up; the others return to the manual login and signup form.
                        if (InstallOptions.Instance.ShowAnonymousLogin)
                        {
                            Log.Info("Fallback to AutoSignup");
                            DoAutoSignup();
                        }
                        else
                        {
                            SetupGuiMode = ViewModel.SetupGuiMode.LoginSignup;
                        }
                    }
                }
            );

            return true;
        }
        #endregion

        #region DoAutoSignup 
        /// <summary>
        /// Calls itself with an increasing attempt count after each failed sign-up, and stops after
        /// three failures by reverting to manual account creation.
        /// </summary>
        public void DoAutoSignup(int attempt = 0)
        {
            // Do not continue if the account can not be anonymous (e.g. OEM)
            if (!InstallOptions.Instance.ShowAnonymousLogin)
            {
                Log.Info(Strings.ModeNoLoginSignup, "Do not do anonymous login, as not required by the distribution partner");
                return;
            }

            // Cant automatically login a user if already logged in
            if (AppState.IsLoggedIn)
            {
                Log.Info(Strings.ModeNoLoginSignup, "User is already logged in, can not do anonymous login");
                return;
            }

            Log.Info(LogCat, "Doing anonymous login");

            // Generate a fake email, we can't let this be empty but the account must not these details
            var email = string.Concat(
                Guid.NewGuid().ToString().Replace("-", System.String.Empty),
                DateTime.UtcNow.ToUnixTimestamp(),
                Account.AutoSignupEmailDomain
            );

            // Generate a fake password, will also be auto regenerated should the account become registered
            var password = Guid.NewGuid().ToString();

            // Generate a fake name, also user is not able to change the name while anonymous
            var name = Strings.Guest;

            // Status and view are set before the attempt limit check, so the call that gives up
            // also sets them briefly before reverting.
            SuppressSdkDownloadStatusUpdates = true;
            SDKStatus = L._i(Strings.SetUpAccount);
            SetupGuiMode = ViewModel.SetupGuiMode.IntroAnimation;

            Log.Info(LogCat, $"Anon sign up, attempt {attempt}");

            // Trace: the first call uses 0; each failure adds one and calls again, so the third
            // failure calls with 3, which reverts here. At most three sign-up requests are sent.
            if (attempt >= 3)
            {
                Log.Info(LogCat, "Attempts to sign up have hit a max");
                SDKStatus = L._i(Strings.UnexpectedErrorGenericMessage);

                RevertToManualAccountCreation();
                return;
            }

            Log.Info(LogCat, "Generated anonymous email address");

            if (attempt == 0)
            {
                // Only the first attempt is tracked here.
                AppCenterHelper.TrackEvent(Strings.TelemetryInformation.AccountAnonymousFirstAttempt);
            }

            DoSignup(
                email,
                password,
                name,
                () =>
                {
                    Log.Info(LogCat, "Anon sign up successful");
                    AppCenterHelper.TrackEvent(Strings.TelemetryInformation.AccountAnonymousFirstAttemptSuccess);
                    SuppressSdkDownloadStatusUpdates = false;
                    // Anonymous completion shows the completion view and timer unless the install
                    // is OEM.
                    WaitForSDKAndComplete(isAnonymousUser: true);
                    AppCenterHelper.TrackEvent(Strings.TelemetryInformation.AccountAnonymousFirstAttempSdkDone);
                },
                (ex) =>
                {
                    Log.Exception(LogCat, ex, "Anon sign up f, attempt: {0}", attempt);

                    // Increments the captured attempt number before the recursive call; the error
                    // report and the telemetry with the message and any API status code are sent
                    // only once the third failure is reached.
                    if (++attempt >= 3)
                    {
                        SendErrorReport(ex, Strings.AnonymousSignup, email);

                        var properties = new Dictionary<string, string> {
                            { "Connection error message", ex.Message },
                        };

                        if (ex is ApiException restException) {
                            properties["Status code"] = $"{restException.StatusCode}";
                        }

                        AppCenterHelper.TrackEvent(Strings.TelemetryInformation.AnonymousLoginErrorOccuredAfter3RetriesError, properties);
                    }
                    DoAutoSignup(attempt);
                }
            );
        }
        #endregion

        /// <summary>
        /// Same idea as DoLogin (logs out of anonymous, then logs into premium account
        /// </summary>
        #region DoAnonymousPaidLoginAsync
        private void DoAnonymousPaidLoginAsync()
        {
            // Busy is set on the calling thread before the work moves to AsyncHelper.
            IsBusy = true;

            AsyncHelper.BeginExecute(
                DoAnonymousPaidLoginImpl,
                (ar) =>
                {
                    try
                    {
                        // Rethrows any exception from DoAnonymousPaidLoginImpl; the catch logs it
                        // and clears busy. Login results arrive later through DoLogin's own
                        // callbacks, not here.
                        AsyncHelper.EndExecute(ar);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex);
                        IsBusy = false;
                    }
                },
                addExceptionHandler: true
            );
        }

        private void DoAnonymousPaidLoginImpl()
        {
            // Saving first makes the files match the in-memory state, so the raw text read back is
            // a snapshot RestorePreviousAccount can write back if the paid login fails.
            ApiCredentials.SaveInstance();
            var cachedCreds = File.ReadAllText(ApiCredentials.Instance.LoadPath);
            Details.SaveInstance();
            var cachedDetails = File.ReadAllText(Details.Instance.LoadPath);

            // Log out the current user if logged in.
            if (AppState.IsLoggedIn)
            {
                // The flag is set before LogOut; the LoggedOut handler sees the paid-login view
                // and leaves the form as it is.
                _premiumAccountLoginAttemptCausedLogout = true;
                AppState.LogOut(doReset: true);
            }

            // Restores the anonymous account: releases the IPC lock, overwrites both files with
            // the snapshots (FileMode.Create truncates them), reloads both instances and points
            // the API client back at the old email. If any step throws, the screen reverts to
            // manual account creation; busy is cleared in every case.
            void RestorePreviousAccount()
            {
                IpcClients.Unlock();

                try
                {
                    // Logged out but it failed, restore the account status
                    using (var stream = File.Open(ApiCredentials.Instance.LoadPath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        // Encoding.Default gives the system's default encoding for the snapshot
                        // text.
                        var creds = Encoding.Default.GetBytes(cachedCreds);
                        stream.Write(creds, 0, creds.Length);
                        stream.Flush();
                    }

                    ApiCredentials.ReloadInstance();

                    using (var stream2 = File.Open(Details.Instance.LoadPath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        var details = Encoding.Default.GetBytes(cachedDetails);
                        stream2.Write(details, 0, details.Length);
                        stream2.Flush();
                    }
                    
                    Details.ReloadInstance();
                    // The API client email is set separately from the reloaded details.
                    AppState.APIClient.EmailAddress = Details.Instance.EmailAddress;
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, Strings.AccountSwitchFailed);
                    RevertToManualAccountCreation();
                }

                IsBusy = false;
            }

            // Login as the premium user after logging out anonymous (if any)
            DoLogin(
                validationFailed: RestorePreviousAccount,
                customSuccessCallback: () =>
                {
                    // Premium login completed, but the logout was OK so continue to SDK download as usual
                    _premiumAccountLoginAttemptCausedLogout = false;
                    // LoginToPaidSetup is the second mode the LoggedOut handler ignores. The paid
                    // account is completed as non-anonymous, so WaitForSDKAndComplete raises
                    // Complete instead of showing the anonymous timer.
                    SetupGuiMode = ViewModel.SetupGuiMode.AnonymousCompleteLoginToPaidSetup;
                    WaitForSDKAndComplete(enableRealtime: ShouldEnableRealtimeForLogin());
                },
                customErrorCallback: (ex) =>
                {
                    // Restore previous account, the anon GUI should already be showing
                    RestorePreviousAccount();

                    // Shown after the restore, so the error appears over the anonymous view with
                    // the previous account back in place.
                    ITranslatable errorMessage = L._i(Strings.LoginErrorMessage, () => L.args(Environment.NewLine, ex.Message));
                    MainWindowViewModel.Instance.ShowErrorLightbox(errorMessage);

                    SendErrorReport(ex, Strings.ModeEmailLogin, Email);
                }
            );
        }
        #endregion DoAnonymousPaidLoginAsync

        /// <summary>
        /// Call this to fire Complete if we are not signing into a premium account, and we weren't logged out.
        /// This covers the very unlikely event of the GUI being opened because of an update, while signed in as a paid
        /// account, and then somehow that account suddenly becomes expired, so at the end of the update we can't
        /// sign into the premium account... which of course would also log out if MessageWindow connected before
        /// the login attempt. It's fine to call it before or after that login attempt they are mutually exclusive by design.
        /// </summary>
        #region GuaranteeLoggedIn()
        public void GuaranteeLoggedIn()
        {
            // (no need to check email, as the GUI just won't be opened without
            //  an email... a failed update is the only scenario when our App.Activating
            //  would otherwise cause the GUI to open with an empty email, and obviously
            //  we don't want to notify the parent in those cases.)
            if (!AppState.IsLoggedIn || !_premiumAccountLoginAttemptCausedLogout)
            {
                // Returns unless an account is logged in and the paid-login logout flag is still
                // set.
                return;
            }

            // Reached only when the paid login logged the previous account out and its success
            // callback has not cleared the flag yet; completes without allowing a smart scan.
            OnComplete(false);
        }
        #endregion GuaranteeLoggedIn()

        #region RevertToManualAccountCreation
        /// <summary>
        /// ANON_LOCK should be locked when calling this to avoid weirdness, but I don't think it's necessary
        /// when it's being called at the beginning of the GUI, when the view model is being constructed
        /// </summary>
        public void RevertToManualAccountCreation()
        {
            // Turns off the install option's anonymous flag, marks the anonymous attempt failed so
            // AnonymousLogin turns false, lifts the status suppression and shows the manual form
            // without the busy state.
            InstallOptions.Instance.AnonymousLogin = false;
            SuppressSdkDownloadStatusUpdates = false;
            AnonymousLoginFailed = true; // Used only on first timeout/failure to use anonymous signup 
            SetupGuiMode = ViewModel.SetupGuiMode.LoginSignup;
            IsBusy = false;
        }
        #endregion // RevertToManualAccountCreation

        #region DoSignup (not from GUI)
        private void DoSignup(string email, string password, string fullName, Action successCallback, Action<Exception> failedCallback)
        {
            // Busy stays on until the account-creation callback, which clears it before checking
            // the result.
            IsBusy = true;

            string previousEmailAddress = Details.Instance.EmailAddress;
            // Same rule as DoLogin: a case-insensitive change of email resets the UI state for the
            // new account.
            if (!email.Trim().Equals(previousEmailAddress, StringComparison.OrdinalIgnoreCase))
            {
                UIState.ResetForDifferentUser();
            }

            UIState.Instance.LoginTimestamp = DateTime.UtcNow.ToUnixTimestamp();
            UIState.SaveInstanceAsync();

            Log.Info($"Request account InstallOptions.ShouldRequestTrial: {InstallOptions.Instance.ShouldRequestTrial()}, InstallOptions.RequestTrialLength: {InstallOptions.Instance.RequestTrialLength}");
            // The trial request and its length come from the install options, and are logged just
            // above.
            AppState.CreateAccountAsync(
                fullName,
                email,
                password,
                InstallOptions.Instance.ShouldRequestTrial(),
                InstallOptions.Instance.RequestTrialLength,
                (ar) =>
                {
                    // Cleared before the result is checked, so both outcomes start with busy off.
                    IsBusy = false;
                    try
                    {
                        AppState.EndCreateAccount(ar);

                        // Reset before the website task starts, so the task waits for this run's
                        // completion and not an earlier signal.
                        _launchPixelReady.Reset();

                        AsyncHelper.BeginExecute(
                            () =>
                            {
                                // Waits until OnComplete, or a sign-up failure, sets the event;
                                // only a non-paid, non-OEM account then opens the website with the
                                // guest origin.
                                _launchPixelReady.WaitOne();
                                if (!Account.Instance.IsPaid &&
                                    !InstallOptions.Instance.OEM)
                                {
                                    AppState.WebsiteLinks.LoginToWebsiteAsync(SS_URL.Website, SS_URL_ORIGIN.Guest);
                                }
                            }
                        );
                        
                        // Runs inside the try, so an exception from successCallback, including one
                        // from WaitForSDKAndComplete, is also passed to failedCallback.
                        successCallback();
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex, Strings.Unknown);
                        failedCallback(ex);
                    }
                }
            );
        }
        #endregion

        #region SendErrorReport
        /// <summary>
        /// Sends it to AppCenter
        /// </summary>
        private void SendErrorReport(Exception ex, string mode, string email)
        {
            // Forwards only to the AppCenter report.
            SendAppCenterError(ex, mode, email);
        }

        private void SendAppCenterError(Exception ex, string mode, string email)
        {
            try
            {
                // Defaults to status 0 and the Unknown body unless the exception is an
                // ApiException, which supplies its status code and full response.
                int statusCode = 0;
                string bodyContents = Strings.Unknown;
                if (ex is ApiException rex)
                {
                    statusCode = rex.StatusCode;
                    bodyContents = rex.FullResponse;
                }

                // Name comes from the FullName property, while email comes from the parameter,
                // which for anonymous sign-up is the generated address.
                var properties = new Dictionary<string, string> {
                    { "Name", FullName },
                    { "Email", email },
                    { "Status code", $"{statusCode}" },
                    { "Request mode", mode },
                };
                AppCenterHelper.TrackError(ex, properties, bodyContents);
            }
            catch (Exception ix)
            {
                // A failure while reporting is logged and does not reach the caller.
                Log.Exception(ix);
            }
        }

        private void SendRaygunError(Exception ex, string mode, string email)
        {
            try
            {
                int statusCode = 0;
                if (ex is ApiException restException)
                {
                    statusCode = restException.StatusCode;
                }

                // Builds a Raygun client tagged with the given email and the app version, then
                // sends the exception in the background with OS version, mode and partner tags
                // plus the custom data below; any exception is discarded.
                var raygun = new RaygunClient(Strings.RaygunNet_Sylario_API_Key)
                {
                    User = email,
                    ApplicationVersion = Engine.Win.SSApp.VERSION_STRING,
                };

                raygun.SendInBackground(
                    ex,
                    new List<string> {
                        Platform.OSVersionHuman,
                        mode,
                        Strings.ViaPartnerWelvatiaSylario
                    },
                    new Dictionary<string, object> {
                        { "Name", FullName },
                        { "Email", Email },
                        { "Status code", statusCode },
                        { "Request mode", mode }
                    }
                );
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region ForgotPassword
        private void ForgotPassword(object paramter = null)
        {
            // Opens the forgot-password page with the Windows login origin.
            AppState.WebsiteLinks.GoToWebsite(SS_URL.Url_user_forgot_password, SS_URL_ORIGIN.GUI_Windows_Login);
        }
        #endregion

        #region ForgotPasswordOrSignup
        /// <summary>
        /// Routes the secondary link: the forgot-password page in login mode, a switch to the login
        /// view in registration mode.
        /// </summary>
        private void ForgotPasswordOrSignup(object paramter = null)
        {
            if (IsLoginMode)
            {
                ForgotPassword();
            }
            else
            {
                SwitchView();
            }
        }
        #endregion

        #region SwitchView
        /// <summary>
        /// Flipping IsLoginMode updates every bound text; ClearValidation with its default argument
        /// clears errors but keeps what was typed.
        /// </summary>
        private void SwitchView(object paramter = null)
        {
            IsLoginMode = !IsLoginMode;
            ClearValidation();
        }
        #endregion

        #region OpenEulaLink
        private void OpenEulaLink(object parameter = null)
        {
            // Uses LoginToWebsite, unlike ForgotPassword, which calls GoToWebsite.
            AppState.WebsiteLinks.LoginToWebsite(SS_URL.Url_legal_eula,  SS_URL_ORIGIN.GUI_Windows_Login);
        }
        #endregion // OpenEulaLink

        #region OpenPrivacyLink
        private void OpenPrivacyLink(object parameter = null)
        {
            AppState.WebsiteLinks.LoginToWebsite(SS_URL.Url_legal_privacy, SS_URL_ORIGIN.GUI_Windows_Login);
        }
        #endregion // OpenPrivacyLink

        #region AnonymousCompleteNoAccount
        /// <summary>
        /// During the paid-login switch this opens the account page on the website; otherwise it
        /// only returns to the anonymous completion view.
        /// </summary>
        private void AnonymousCompleteNoAccount(object parameter = null)
        {
            // If we are expecting to set up a paid account then go to home
            if (LoggingOutOfAnonIntoPaid)
            {
                AppState.WebsiteLinks.LoginToWebsite(SS_URL.Url_user_account);
            }
            else
            {
                SetupGuiMode = ViewModel.SetupGuiMode.AnonymousComplete;
            }
        }
        #endregion

        #region AnonymousCompleted
        /// <summary>
        /// Stops the auto-close timer and completes under ANON_LOCK, so the timer handler cannot
        /// complete at the same time. Any exception is logged.
        /// </summary>
        private void AnonymousCompleted(object parameter = null)
        {
            try
            {
                lock (ANON_LOCK)
                {
                    AppCenterHelper.TrackEvent(Strings.TelemetryInformation.AnonymousUserClickedTakeEmailOrSocialMediaOwnership);

                    _anonCompleteTimer?.Stop();

                    // pass the flag of whether they should start scanning straight away (if they clicked the
                    // button specifically, then scanning is appropriate in the next GUI start)
                    if (parameter is bool canStart) 
                    {
                        OnComplete(canStart);
                    } 
                    else 
                    {
                        OnComplete(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
            }
        }
        #endregion

        #region ShowAnonymousPaidLogin
        private void ShowAnonymousPaidLogin(object parameter = null)
        {
            // In this mode GetStarted runs the paid login, the LoggedOut handler leaves the form
            // alone and the timer does not auto-complete.
            SetupGuiMode = ViewModel.SetupGuiMode.AnonymousCompleteLoginToPaid;
        }
        #endregion

        #region HELPER

        /// <summary>
        /// Fields are emptied only on request; the errors of all three validators are always
        /// cleared.
        /// </summary>
        public void ClearValidation(bool emptyFields = false)
        {
            if (emptyFields)
            {
                FullName = null;
                Email = null;
                Password = null;
            }

            FullNameValidater.ClearErrors();
            EmailValidater.ClearErrors();
            PasswordValidater.ClearErrors();
        }

        /// <summary>
        /// so we can prevent the window from closing etc
        /// </summary>
        public void SetLightBoxInfo(LightBoxInfo info)
        {
            // The close state is applied at once, so a lightbox attached mid-flow matches the
            // current mode.
            _lightBoxInfo = info;
            UpdateLightBoxCloseState();
        }

        private void UpdateLightBoxCloseState()
        {
            // Does nothing until SetLightBoxInfo has supplied a lightbox.
            if (_lightBoxInfo == null) return;

            // Closing is allowed only when not busy, while switching from anonymous to paid, and
            // in one of the two paid-login modes. For example, in AnonymousCompleteLoginToPaid
            // with IsBusy true, HasClose is false.
            _lightBoxInfo.HasClose = !IsBusy && LoggingOutOfAnonIntoPaid &&
                (SetupGuiMode == ViewModel.SetupGuiMode.AnonymousCompleteLoginToPaid ||
                 SetupGuiMode == ViewModel.SetupGuiMode.AnonymousCompleteLoginToPaidSetup);
        }
        #endregion

        /// <summary>
        /// true = sign into premium account after completing GUI. false = just run regular smart scan after completing GUI.
        /// </summary>
        #region OnComplete
        protected virtual void OnComplete(bool canStartSmartScan)
        {
            // Set first so the website task from account creation can go ahead, even if a Complete
            // handler throws.
            _launchPixelReady.Set();

            // Trial details are refreshed before Complete is raised.
            AppState.RefreshTrialDetails();
            Complete?.Invoke(this, new LoginCompleteEventArgs
            {
                CanStartSmartScan = canStartSmartScan
            });

            // Resetting this through the setter also recomputes the lightbox close state.
            LoggingOutOfAnonIntoPaid = false;
        }
        #endregion

        #region OnSetupGuiModeInvalidated
        protected virtual void OnSetupGuiModeInvalidated()
        {
            // Called from the SetupGuiMode setter after the property notifications and before the
            // lightbox close state is updated.
            SetupGuiModeInvalidated?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
