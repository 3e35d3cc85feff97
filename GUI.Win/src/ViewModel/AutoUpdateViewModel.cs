/*
 * View model for an update dialog. It starts in a checking state with a timed progress estimate,
 * then changes state as events arrive from the update service callbacks. The constructor
 * subscribes handlers to the `SSAppServiceCallbacks` singleton. Found, status, success, no-update,
 * failure and disconnect events each set the message, button text, percent and flags. The two busy
 * flags drive `IsButtonEnabled` and the lightbox close button, and the result flags drive `Icon`.
 * Call `Dispose` to detach the handlers, because the singleton otherwise keeps this instance
 * reachable.
 */
using Branding.Desktop;
using Engine.Win.ipc.SSApp;
using GetText;
using GUI.Win.Util;
using SharedDesktop;
using SharedDesktop.SoftwareUpdate;
using System;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Util;
using Utilzr.WPF;
using Utilzr.WPF.Model;

namespace GUI.Win.ViewModel
{
    public class AutoUpdateViewModel : ParentViewModel, IDisposable
    {
        /// <summary>
        /// Written both by the estimator's `PercentChanged` handler and directly by status and
        /// failure callbacks.
        /// </summary>
        private double _percentComplete;
        private bool _hasUpdateSucceeded;
        private bool _hasUpdateFailed;
        private bool _isCheckingForUpdates;
        private bool _isDoingUpdate;
        private ITranslatable _messageText;
        private ITranslatable _buttonText;
        private readonly Action _closeAction;
        /// <summary>
        /// Simulates progress while checking; its `PercentChanged` handler copies `Percent` into
        /// `PercentComplete`.
        /// </summary>
        private readonly SSProgressEstimator _progressEstimator;
        /// <summary>
        /// Null until the first `UpdateStatusChanged`; `ServiceDisconnected` reads it to decide
        /// whether a disconnect counts as failure.
        /// </summary>
        private UpdateProgressStatus? _lastStatusUpdate;
        /// <summary>
        /// Null until `UpdateLightBoxCloseButton(lbi)` is called, and until then close-button
        /// updates are skipped.
        /// </summary>
        private LightBoxInfo _lightBoxInfo;

        public double PercentComplete
        {
            get { return _percentComplete; }
            set
            {
                // Exact equality guard, so repeated estimator ticks with the same value raise no
                // notifications.
                if (_percentComplete == value)
                    return;

                _percentComplete = value;
                OnPropertyChanged("IsPercentCompleteIndeterminate");
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(PercentComplete));
            }
        }

        public bool HasUpdateSucceeded
        {
            get { return _hasUpdateSucceeded; }
            set
            {
                if (_hasUpdateSucceeded == value)
                    return;

                _hasUpdateSucceeded = value;
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged("IsPercentCompleteIndeterminate");
            }
        }

        public bool HasUpdateFailed
        {
            get { return _hasUpdateFailed; }
            set
            {
                if (_hasUpdateFailed == value)
                    return;

                _hasUpdateFailed = value;
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged("IsErrorState");
            }
        }

        public bool IsCheckingForUpdates
        {
            get { return _isCheckingForUpdates; }
            set
            {
                // No equality guard here: every assignment re-raises the derived properties and
                // re-applies the lightbox close state.
                _isCheckingForUpdates = value;
                OnPropertyChanged(nameof(IsCheckingForUpdates), "IsBusy", nameof(IsCheckingOrDoingUpdate), nameof(IsButtonEnabled));
                UpdateLightBoxCloseButton();
            }
        }

        public bool IsDoingUpdate
        {
            get { return _isDoingUpdate; }
            set
            {
                _isDoingUpdate = value;
                OnPropertyChanged(nameof(IsDoingUpdate), "IsBusy", nameof(IsCheckingOrDoingUpdate), nameof(IsButtonEnabled));
                UpdateLightBoxCloseButton();
            }
        }

        public string Icon
        {
            get
            {
                // Failure is checked first. After `NoUpdateRequired` sets success, a later
                // disconnect also sets failure, and with both flags true this returns ":FailIcon".
                if (HasUpdateFailed)
                    return ":FailIcon";
                else if (HasUpdateSucceeded)
                    return ":SuccessIcon";
                else
                    return ":FancyLoaderIcon";
            }
        }

        public ITranslatable MessageText
        {
            get { return _messageText; }
            set
            {
                if (Equals(_messageText, value))
                    return;

                _messageText = value;
                OnPropertyChanged(nameof(MessageText));
            }
        }

        public ITranslatable ButtonText
        {
            get { return _buttonText; }
            set
            {
                if (Equals(_buttonText, value))
                    return;

                _buttonText = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        public ITranslatable Title { get; } = L._i("Automatic Update");

        public bool IsCheckingOrDoingUpdate
        {
            get { return IsCheckingForUpdates || IsDoingUpdate; }
        }

        public System.Windows.Input.ICommand ButtonCommand { get; }

        public bool UserInitiated { get; }


        /// <summary>
        /// True only when neither busy flag is set. The constructor starts in the checking state,
        /// so the initial "Cancel" button is disabled until a service event clears it.
        /// </summary>
        public bool IsButtonEnabled {
            get { return !IsCheckingForUpdates && !IsDoingUpdate; }
        }

        public string Stream
        {
            // Read from the settings singleton on every get; no change notification is raised for
            // it.
            get { return Loadable<SharedDesktop.Settings>.Instance.ReleaseStream; }
        }

        public AutoUpdateViewModel(bool userInitiated, Action closeAction)
        {
            _closeAction = closeAction;
            // At this point `_lightBoxInfo` is null, so the setter's close-button update returns
            // early.
            IsCheckingForUpdates = true;
            UserInitiated = userInitiated;

            _progressEstimator = new SSProgressEstimator();
            _progressEstimator.PercentChanged += (s, e) => { this.PercentComplete = _progressEstimator.Percent; };
            CheckingForUpdatesState();

            this.ButtonText = L._i("Cancel");
            this.ButtonCommand = new RelayCommand(Close);

            // Handlers on the singleton hold a reference to this instance until `Dispose` removes
            // them.
            SSAppServiceCallbacks.Instance.UpdateFound += UpdateFound;
            SSAppServiceCallbacks.Instance.NoUpdateRequired += NoUpdateRequired;
            SSAppServiceCallbacks.Instance.UpdateStatusChanged += UpdateStatusChanged;
            SSAppServiceCallbacks.Instance.UpdateFailed += UpdateFailed;
            SSAppServiceCallbacks.Instance.UpdatedSuccessfullyManualReboot += UpdateManualReboot;
            SSAppServiceCallbacks.Instance.Disconnected += ServiceDisconnected;

            try
            {
                // If the service is not running at construction, the failure state is shown at
                // once. `_lastStatusUpdate` is still null, so the early return in
                // `ServiceDisconnected` cannot apply. If the check throws, the exception is only
                // logged and the dialog stays in the checking state.
                if (!Engine.Win.ServiceUtil.IsRunning())
                    ServiceDisconnected();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Error checking if service is running");
            }

            // Re-raises the translatable properties so bindings re-read their text in the new
            // locale.
            L.LocaleChanged += (s, e) => OnPropertyChanged(nameof(Title), nameof(MessageText), nameof(ButtonText));
        }

        private void CheckingForUpdatesState()
        {
            this.MessageText = L._i("Checking for updates...");

            // Stops any earlier run and clears its segments before queueing a single segment of
            // duration 6000 (1000 * 6).
            _progressEstimator.Finished(false);
            _progressEstimator.ClearSegments();
            _progressEstimator.AddSegments(
                    new ProgressEstimatorSegment(duration: 1000 * 6));
            _progressEstimator.Start();
            IsCheckingForUpdates = true;
        }

        private void UpdateFound(bool isUserAction)
        {
            Log.Info(LogCat, string.Format("{0} ({1}: {2})", nameof(UpdateFound), nameof(isUserAction), isUserAction));

            // `IsDoingUpdate` is set before `IsCheckingForUpdates` is cleared, so there is no
            // moment where both are false, which would briefly enable the button and close. The
            // percent resets to 0 so the service's progress values start from zero.
            _progressEstimator.Finished(true);
            IsDoingUpdate = true;
            IsCheckingForUpdates = false;
            PercentComplete = 0;
            MessageText = L._i("A new DorlaTor update is available.");
        }

        private void UpdateStatusChanged(bool isUserAction, double progress, UpdateProgressStatus status)
        {
            // Stored for `ServiceDisconnected`. The service's progress replaces the percent
            // directly, and `isUserAction` is not used.
            _lastStatusUpdate = status;
            MessageText = UpdateMangerEx.ToTranslatable(status);
            PercentComplete = progress;
        }

        private void UpdateFailed(bool isUserAction, string errorMessage)
        {
            Log.Info(LogCat, string.Format("{0} service event ({1}: {2}, {3}: {4})",
                        nameof(UpdateFailed),
                        nameof(isUserAction),
                        isUserAction,
                        nameof(errorMessage),
                        errorMessage));

            // The arguments are passed through a lambda and supplied when the text is formatted.
            // The `{0}` newline puts the message on its own line before the error text.
            var error = L._i("{0}Failed to install DorlaTor. Please retry, or contact support for assistance with error '{1}'.", () => L.args(Environment.NewLine, errorMessage));
            var buttonText = L._i("Close");
            HandleFailure(error, buttonText);
        }

        private void UpdateManualReboot(bool isUserAction)
        {
            Log.Info(LogCat, string.Format("{0} ({1}: {2})",
                            nameof(UpdateManualReboot),
                            nameof(isUserAction),
                            isUserAction));

            MessageText = L._i("Update installed. Please reboot as soon as possible to complete the update.");
            ButtonText = L._i("Close");
            // Clearing both busy flags enables the button and shows the lightbox close, and the
            // success flag switches the icon.
            _progressEstimator.Finished(true);
            IsCheckingForUpdates = false;
            IsDoingUpdate = false;
            HasUpdateSucceeded = true;
        }

        private void ServiceDisconnected(object sender, EventArgs e)
        {
            ServiceDisconnected();
        }

        private void ServiceDisconnected()
        {
            // A disconnect that arrives after the last status was `InstallkFinished` is ignored
            // and the current state is kept. Any other disconnect, including one before any status
            // arrives, is reported as a failure.
            if (_lastStatusUpdate.HasValue &&
                _lastStatusUpdate == UpdateProgressStatus.InstallkFinished)
            {
                return;
            }

            Log.Info(LogCat, "Service disconnected");

            var error = L._i("Failed to install update. Please retry, or contact support for assistance.");
            var buttonText = L._i("Close");
            HandleFailure(error, buttonText);
        }

        /// <summary>
        /// Shared by `UpdateFailed` and `ServiceDisconnected`. It resets the percent to 0, clears
        /// both busy flags so the Close button and lightbox close become available, and sets the
        /// failure flag that `Icon` checks first.
        /// </summary>
        private void HandleFailure(ITranslatable error, ITranslatable buttonText)
        {
            this.MessageText = error;
            this.ButtonText = buttonText;
            _progressEstimator.Finished(false);
            PercentComplete = 0;
            IsCheckingForUpdates = false;
            IsDoingUpdate = false;
            HasUpdateFailed = true;
        }

        private void NoUpdateRequired(bool isUserAction)
        {
            Log.Info(LogCat, string.Format("{0} ({1}: {2})",
                        nameof(NoUpdateRequired),
                        nameof(isUserAction),
                        isUserAction));

            // Ends the estimate through `FinishedWithAnimation` instead of `Finished`, unlike the
            // other terminal handlers.
            _progressEstimator.FinishedWithAnimation();
            IsCheckingForUpdates = false;
            IsDoingUpdate = false;
            MessageText = L._i("{0} is already the latest version!", () => L.args(Loadable<Config>.Instance.BrandDisplayName));
            ButtonText = L._i("Close");
            HasUpdateSucceeded = true;
        }

        private void Close(object paramter = null)
        {
            // The button command calls this whatever its text is; with a null close action it does
            // nothing.
            _closeAction?.Invoke();
        }

        public void UpdateLightBoxCloseButton(LightBoxInfo lbi)
        {
            // Stores the lightbox and immediately applies the current busy state to its close
            // button.
            _lightBoxInfo = lbi;
            UpdateLightBoxCloseButton();
        }

        private void UpdateLightBoxCloseButton()
        {
            if (_lightBoxInfo == null)
                return;

            // The close button is shown only when neither checking nor doing an update.
            _lightBoxInfo.HasClose = !IsDoingUpdate && !IsCheckingForUpdates;
        }

        public void Dispose()
        {
            // Removes exactly the six handlers added in the constructor; the locale handler is not
            // removed here.
            SSAppServiceCallbacks.Instance.UpdateFound -= UpdateFound;
            SSAppServiceCallbacks.Instance.NoUpdateRequired -= NoUpdateRequired;
            SSAppServiceCallbacks.Instance.UpdateStatusChanged -= UpdateStatusChanged;
            SSAppServiceCallbacks.Instance.UpdateFailed -= UpdateFailed;
            SSAppServiceCallbacks.Instance.UpdatedSuccessfullyManualReboot -= UpdateManualReboot;
            SSAppServiceCallbacks.Instance.Disconnected -= ServiceDisconnected;
        }
    }
}
