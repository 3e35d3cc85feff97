/*
 * Backs the tracking-cookie section of the smart scan results: on construction it copies the
 * malware scan's cookie results into TrackingCookieContainer wrappers and derives the header
 * count, icon and colour from their total. The bound view switches between results, working,
 * complete and error layouts through CurrentView, which drives the Show* flags and the button
 * text. Clearing runs a restriction check and takes the containers marked DeleteAll. If an
 * affected browser is running, it asks for the browser to be closed and runs again; otherwise it
 * deletes cookies on a background call with estimated progress. It subscribes to BrowsersViewModel
 * progress in the constructor, and Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GetText;
using GUI.Win.Model;
using GUI.Win.View.SmartScan;
using Utilizr.Logging;
using Utilzr.WPF;

namespace GUI.Win.ViewModel.SmartScan
{
    public class CookieResultsViewModel : ParentViewModel, ISmartScanActionableResultsViewModel, ISmartScanResultsViewModel, IDisposable, IRestrictedViewModel
    {
        #region events
        /// <summary>
        /// Raised by every IsExpanded assignment, including one that does not change the value.
        /// </summary>
        public event EventHandler IsExpandedInvalidated;
        #endregion

        #region private variables
        private string _introText;
        private string _noResultsText;
        private bool _isExpanded;
        private InlineView _currentView;
        private ObservableCollection<DataPointInfo> _inlineCompleteDataPoints;
        private double _inlineWorkingProgressPercent;
        /// <summary>
        /// The only entry of InlineCompleteDataPoints. ClearTrackingCookies resets its Total to
        /// zero and adds to it, and UpdateCookiesRemoved overwrites it.
        /// </summary>
        private readonly DataPointInfo _cookiesRemoved;
        #endregion

        #region Public Props
        /// <summary>
        /// False only once the evaluation trial's grace period has expired; this is read fresh on
        /// each access.
        /// </summary>
        public bool AllowedOnExpiredTrial => !CyleRia.User.Account.Instance.EvaluationTrialGracePeriodExpired;

        public string ExpanderHeaderIcon { get; }

        public bool HasSeparator { get; } = false;

        /// <summary>
        /// Plural-aware header. CookieCount picks the singular or plural form and is also the
        /// format argument; both are lambdas, so a re-translation uses the current count.
        /// </summary>
        public ITranslatable ExpanderHeaderText => GetText.L._ip(
            aga.ati.aeJ(),
            aga.ati.aej(),
            () => CookieCount,
            () => GetText.L.args(CookieCount));

        /// <summary>
        /// Complete and Error share one button label, and every other view uses the second label.
        /// </summary>
        public ITranslatable ButtonText =>
            CurrentView == InlineView.Complete || CurrentView == InlineView.Error
            ? GetText.L._i(aga.ati.aea())
            : GetText.L._i(aga.ati.aeK());

        public string IntroText
        {
            get => _introText;
            set
            {
                // Ordinal comparison, so reassigning identical text raises no PropertyChanged.
                if (string.Equals(_introText, value, StringComparison.Ordinal)) return;
                _introText = value;
                OnPropertyChanged(nameof(IntroText));
            }
        }

        public string NoResultsText
        {
            get => _noResultsText;
            set
            {
                if (string.Equals(_noResultsText, value, StringComparison.Ordinal)) return;
                _noResultsText = value;
                OnPropertyChanged(nameof(NoResultsText));
            }
        }

        public string NoResultsTextInfoTip { get; }

        public Utilzr.WPF.Util.LazyUI View { get; }
        public Utilzr.WPF.Util.LazyUI ResultsView { get; }
        public Utilzr.WPF.Util.LazyUI CompleteView { get; }
        public Utilzr.WPF.Util.LazyUI ErrorView { get; }

        public ExpanderTextForeground ExpanderTextForeground { get; }

        public List<TrackingCookieContainer> Cookies { get; }

        /// <summary>
        /// Sums the cookies of every container, so containers holding 5 and 18 cookies give 23. The
        /// ?? 0 keeps this at zero if Cookies were null.
        /// </summary>
        public int CookieCount => Cookies?.Sum(p => p.Cookies.Count) ?? 0;

        public bool HasResults => CookieCount > 0;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Only a collapsed-to-expanded change is tracked, yet the notifications below fire
                // on every set.
                if (value && !_isExpanded)
                {
                    Engine.Win.AppCenterHelper.TrackEvent(aga.ati.aek());
                }
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                OnIsExpandedInvalidated();
            }
        }

        /// <summary>
        /// The Show* flags and ButtonText are computed from this value, so they are notified
        /// together whenever it changes.
        /// </summary>
        public InlineView CurrentView
        {
            get => _currentView;
            set
            {
                if (_currentView == value) return;
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
                OnPropertyChanged(nameof(ShowWorkingView));
                OnPropertyChanged(nameof(ShowCompleteView));
                OnPropertyChanged(nameof(ShowResultsView));
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        public bool ShowResultsView => CurrentView == InlineView.Results;

        public bool ShowWorkingView => CurrentView == InlineView.Working;

        /// <summary>
        /// Error has no layout of its own here and reuses the complete layout.
        /// </summary>
        public bool ShowCompleteView => CurrentView == InlineView.Complete || CurrentView == InlineView.Error;

        public bool ShowErrorView => false;

        public ObservableCollection<DataPointInfo> InlineCompleteDataPoints
        {
            get => _inlineCompleteDataPoints;
            set
            {
                // An assignment that object.Equals treats as equal to the current collection is
                // ignored and raises no notification.
                if (object.Equals(InlineCompleteDataPoints, value)) return;
                _inlineCompleteDataPoints = value;
                OnPropertyChanged(nameof(InlineCompleteDataPoints));
            }
        }

        public double InlineWorkingProgressPercent
        {
            get => _inlineWorkingProgressPercent;
            set
            {
                // Uses exact double equality, so repeated reports of the same percent do not
                // notify again.
                if (_inlineWorkingProgressPercent == value) return;
                _inlineWorkingProgressPercent = value;
                OnPropertyChanged(nameof(InlineWorkingProgressPercent));
            }
        }

        public ICommand ButtonCommand { get; }

        public bool AllowedOnFree { get; } = true;

        public bool AllowedOnTrial { get; } = true;

        public int Index { get; } = 2;

        public ITranslatable BrowserColumnHeader { get; } = GetText.L._i(aga.ati.aeL());
        public ITranslatable CountColumnHeader { get; } = GetText.L._i(aga.ati.qK());
        public ITranslatable RemoveColumnHeader { get; } = GetText.L._i(aga.ati.aCM());
        public ITranslatable ViewAllText { get; } = GetText.L._i(aga.ati.ael());

        public InlineViewButtonColour ButtonColour { get; } = InlineViewButtonColour.Blue;
        #endregion

        #region constructor
        /// <summary>
        /// Order matters here. Cookies must be filled before CookieCount picks the icon, and
        /// _cookiesRemoved must exist before InitText calls InvalidateLocale on it.
        /// </summary>
        public CookieResultsViewModel()
        {
            // This is a singleton event, so it keeps this instance referenced until Dispose
            // detaches it.
            BrowsersViewModel.Instance.ProgressPercentChanged += BrowsersViewModel_ProgressPercentChanged;
            _cookiesRemoved = new DataPointInfo(GetText.L._i(aga.ati.aeM()), null);
            InlineCompleteDataPoints = new ObservableCollection<DataPointInfo> { _cookiesRemoved };
            View = new Utilzr.WPF.Util.LazyUI(() => new InlineActionableContainer(), null);
            ResultsView = new Utilzr.WPF.Util.LazyUI(() => new CookiesResults(), null);
            CompleteView = new Utilzr.WPF.Util.LazyUI(() => new DataPointsComplete(), null);
            ButtonCommand = new Utilzr.WPF.RelayCommand(ClearTrackingCookies);
            Cookies = new List<TrackingCookieContainer>();
            // A snapshot of the scan results. If they are null, Cookies stays an empty list,
            // CookieCount is 0 and HasResults is false.
            var scannedCookies = MalwareScanViewModel.Instance.CookieResults?.ToList();
            if (scannedCookies != null)
            {
                foreach (var container in scannedCookies)
                {
                    Cookies.Add(new TrackingCookieContainer(container));
                }
            }
            // ShowAll ignores any parameter that is not a TrackingCookieContainer, so the view
            // must pass the container as the command parameter.
            Cookies?.ForEach(p => p.ShowAllCommand = new Utilzr.WPF.RelayCommand(ShowAll));
            // More than 20 cookies switches to the warning icon and foreground; exactly 20 still
            // counts as normal.
            bool manyCookies = CookieCount > 20;
            ExpanderHeaderIcon = manyCookies ? aga.ati.aeN() : aga.ati.aem();
            ExpanderTextForeground = manyCookies ? ExpanderTextForeground.Warning : ExpanderTextForeground.Normal;
            InitText();
        }
        #endregion

        /// <summary>
        /// Public and repeatable. It reassigns both texts, raises change notifications for the
        /// listed names including CurrentView so bound translated text re-evaluates, and
        /// re-localises the removed-count data point and every container.
        /// </summary>
        public void InitText()
        {
            IntroText = GetText.L.@_(aga.ati.aen());
            NoResultsText = GetText.L.@_(aga.ati.aeO(), Branding.Desktop.Config.Instance.BrandDisplayName);

            OnPropertyChanged(aga.ati.ut(), aga.ati.aeo(), aga.ati.aeP(), aga.ati.aep(), nameof(CurrentView));
            _cookiesRemoved.InvalidateLocale();
            Cookies?.ForEach(i => i.InvalidateLocale());
        }

        #region Functions
        /// <summary>
        /// Does nothing unless the parameter is a container and a results view model exists.
        /// Otherwise it opens a cookie viewer lightbox listing that container's cookie infos,
        /// titled with the browser's friendly name and closed through the results view model.
        /// </summary>
        public void ShowAll(object parameter = null)
        {
            var trackingCookie = parameter as TrackingCookieContainer;
            if (trackingCookie == null || SmartScanViewModel.Instance.ResultsViewModel == null) return;

            var cookieViewer = new Notifications.LightBox.App.CookieViewer(
                trackingCookie.Browser,
                trackingCookie.Cookies.Select(p => p.Info).ToList(),
                new Utilzr.WPF.RelayCommand(SmartScanViewModel.Instance.ResultsViewModel.CloseLightBox),
                GetText.L._i(aga.ati.aeQ(), () => GetText.L.args(trackingCookie.FriendlyBrowserName.Translation)));
            SmartScanViewModel.Instance.ResultsViewModel.CurrentLightBox = new Utilzr.WPF.Model.LightBoxInfo(cookieViewer, true, true);
        }

        /// <summary>
        /// Object-parameter overload used by ButtonCommand; it forwards an empty collection to the
        /// overload below.
        /// </summary>
        public void ClearTrackingCookies(object parameter = null)
        {
            var previousOpenState = new ObservableCollection<SystemToolsWindows.WebData.BrowserManagerItem>();
            ClearTrackingCookies(previousOpenState);
        }

        /// <summary>
        /// Remove the selected tracking cookies, asking first to close any browser that is still running.
        /// </summary>
        public void ClearTrackingCookies(ObservableCollection<SystemToolsWindows.WebData.BrowserManagerItem> previousOpenState = null)
        {
            // Shows the warning in the results view model when one exists, and falls back to the
            // main window's error lightbox otherwise.
            void showWarning(ITranslatable msg)
            {
                var resultsVm = SmartScanViewModel.Instance.ResultsViewModel;
                if (resultsVm != null)
                {
                    resultsVm.ShowWarning(msg);
                    return;
                }
                MainWindowViewModel.Instance.ShowErrorLightbox(msg, null, null);
            }

            // Returns without any change when the restriction check for this view model fails.
            if (!GUI.Win.Util.UserEnvironment.CanPreformRestrictionCheck(this))
            {
                return;
            }

            // Read once up front, so the completion callback updates the same browsers view model
            // even if the results view model changes later.
            var inlineBrowsersVm = SmartScanViewModel.Instance.ResultsViewModel?.BrowserViewModel;
            // Cleared before the early returns, so it stays false even when nothing is selected or
            // a close prompt interrupts the run.
            SmartScanViewModel.Instance.ScanNothingActioned = false;

            // With no container marked DeleteAll, a warning is shown and no view state or count is
            // touched.
            var deleteCookies = Cookies?.Where(p => p.DeleteAll)?.ToList();
            if (deleteCookies == null || !deleteCookies.Any())
            {
                showWarning(GetText.L._i(aga.ati.aeq(), () => new LArgsInfo(new object[] { Environment.NewLine })));
                return;
            }

            var toCheckRunning = deleteCookies.Select(p => p.Browser).ToArray();

            // Shows the close-and-clean lightbox. Confirming closes it and calls
            // ClearTrackingCookies again, which repeats the running-browser check; cancelling only
            // closes it. The lightbox is hosted by the results view model, or by the main window
            // when there is none.
            void askToCloseBrowsers(ObservableCollection<SystemToolsWindows.WebData.BrowserManagerItem> openBrowsers)
            {
                var resultsVm = SmartScanViewModel.Instance.ResultsViewModel;
                Action closeAction = resultsVm == null
                    ? new Action(() => MainWindowViewModel.Instance.CloseCurrentLightBox())
                    : new Action(() => resultsVm.CloseLightBox(null));
                var lightBox = BrowsersViewModel.Instance.GetBrowsersCloseAndClean(openBrowsers, () =>
                {
                    closeAction();
                    ClearTrackingCookies(openBrowsers);
                }, closeAction);
                if (resultsVm != null)
                {
                    resultsVm.CurrentLightBox = lightBox;
                    return;
                }
                MainWindowViewModel.Instance.CurrentLightBox = lightBox;
            }

            var webData = SystemToolsWindows.WebData.WebDataManagement.Create(GUI.Win.Util.UserEnvironment.UserSID);
            // The prompt is needed only when an affected browser is running and has no termination
            // setting yet. A browser already set to Terminate or Skip does not trigger it, so the
            // retry after the dialog goes on to removal.
            if (webData.Browsers.Any(p => toCheckRunning.Contains(p.WebBrowser) && p.IsCurrentlyRunning && p.ProcessTerminateRequested == SystemToolsWindows.WebData.Implementation.ProcessTerminationSetting.None))
            {
                // Lists every affected browser that is running or already has a setting. For
                // example, Chrome running with None and Firefox set to Skip are both shown.
                var openBrowsers = Utilizr.Extensions.ObservableCollectionEx.ToObservableCollection(
                    webData.Browsers
                        .Where(p => toCheckRunning.Contains(p.WebBrowser) && (p.IsCurrentlyRunning || p.ProcessTerminateRequested != SystemToolsWindows.WebData.Implementation.ProcessTerminationSetting.None))
                        .Select(s => new SystemToolsWindows.WebData.BrowserManagerItem(s)));
                if (openBrowsers.Any())
                {
                    askToCloseBrowsers(openBrowsers);
                    return;
                }
            }

            // This view model and the inline browsers view model both enter the working view and
            // share one progress percentage.
            var vms = new List<ISmartScanActionableResultsViewModel> { this };
            if (inlineBrowsersVm != null)
            {
                vms.Add(inlineBrowsersVm);
            }
            vms.ForEach(vm =>
            {
                vm.CurrentView = InlineView.Working;
                vm.InlineWorkingProgressPercent = 0d;
            });
            _cookiesRemoved.Total = 0;

            var progressEstimator = new GUI.Win.Util.SSProgressEstimator();
            // One segment of 3000 per selected container. With three containers, each finished
            // container moves the estimate by about a third.
            progressEstimator.AddSegments(deleteCookies.Select(p => new Utilizr.Util.ProgressEstimatorSegment(3000)));
            // Kept in a variable so the completion callback can detach exactly this handler.
            EventHandler onPercentChanged = (sender, args) => vms.ForEach(vm => vm.InlineWorkingProgressPercent = progressEstimator.Percent);
            progressEstimator.PercentChanged += onPercentChanged;
            progressEstimator.Start();

            // Runs on the background call started below. It creates a fresh WebDataManagement so
            // running state and termination settings are read at removal time.
            void removeCookies()
            {
                var webDataToClean = SystemToolsWindows.WebData.WebDataManagement.Create(GUI.Win.Util.UserEnvironment.UserSID);
                foreach (var trackingContainer in deleteCookies)
                {
                    var browserData = webDataToClean.Browsers.FirstOrDefault(p => p.WebBrowser == trackingContainer.Browser);
                    // A container whose browser is not found is skipped and never marks its
                    // segment done; Finished in the completion callback closes the estimate
                    // anyway.
                    if (browserData == null) continue;

                    // Terminate kills the browser process, passing 300000 to TerminateProcess,
                    // before its cookies are deleted.
                    if (browserData.ProcessTerminateRequested == SystemToolsWindows.WebData.Implementation.ProcessTerminationSetting.Terminate)
                    {
                        browserData.TerminateProcess(300000);
                    }
                    // Deletes when the browser is not running, or when its setting is anything
                    // other than Skip. A running browser set to Skip keeps its cookies, and its
                    // segment is not advanced.
                    if (!browserData.IsCurrentlyRunning || browserData.ProcessTerminateRequested != SystemToolsWindows.WebData.Implementation.ProcessTerminationSetting.Skip)
                    {
                        foreach (var cookie in trackingContainer.Cookies)
                        {
                            // Each cookie has its own try, so one failure is logged and the others
                            // are still processed. Total adds the count that RemoveCookie returns
                            // rather than one per cookie.
                            try
                            {
                                int removed = browserData.RemoveCookie(cookie.Info);
                                BrowsersViewModel.Instance.UpdateTrackingCookieRemoval(trackingContainer.Browser, cookie.Info);
                                _cookiesRemoved.Total += removed;
                            }
                            catch (Exception removeException)
                            {
                                Log.Exception(LogCat, removeException, aga.ati.i());
                            }
                        }
                        progressEstimator.SegmentDoneWithAnimation(1d);
                    }
                }
            }

            void removeCookiesCompleted(IAsyncResult ar)
            {
                // EndExecute sits inside the try, so an exception it raises leads to the Error
                // view instead of Complete.
                try
                {
                    Utilizr.Async.AsyncHelper.EndExecute(ar);
                    CurrentView = InlineView.Complete;
                    if (inlineBrowsersVm != null)
                    {
                        // The browsers view goes back to Results while it still has results, and
                        // to Complete otherwise; its cookie count is then reloaded.
                        inlineBrowsersVm.CurrentView = inlineBrowsersVm.HasResults ? InlineView.Results : InlineView.Complete;
                        inlineBrowsersVm.ReloadCookieCount(null);
                    }
                }
                catch (Exception completeException)
                {
                    Log.Exception(LogCat, completeException, aga.ati.i());
                    CurrentView = InlineView.Error;
                }
                finally
                {
                    // The finally block runs after success or failure. It completes the estimate,
                    // detaches the handler, resets every browser's termination setting to None on
                    // the UI dispatcher so the next run prompts again, and reports the segment
                    // satisfied.
                    progressEstimator.Finished(true);
                    progressEstimator.PercentChanged -= onPercentChanged;
                    Utilzr.WPF.SafeInvoker.SafeInvoke(System.Windows.Application.Current.Dispatcher, new Action(() =>
                    {
                        foreach (var browser in BrowsersViewModel.Instance.WebBrowsers)
                        {
                            browser.BrowserData.ProcessTerminateRequested = SystemToolsWindows.WebData.Implementation.ProcessTerminationSetting.None;
                        }
                    }));
                    SmartScanViewModel.OnSegmentSatisfied();

                    // The nag appears only when at least one cookie was removed and the account is
                    // free or evaluation. A free scan trial gets its own body text and URL
                    // origins; other accounts get the evaluation ones.
                    if (_cookiesRemoved.Total > 0 && CyleRia.User.Account.Instance.IsFreeOrEvaluation)
                    {
                        var bodyText = CyleRia.User.Account.Instance.IsFreeScanTrial
                            ? GetText.L._i(aga.ati.aGD(), () => GetText.L.args(GUI.Win.Util.Text.BrandDisplayNameEdition.Translation, Branding.Desktop.Config.Instance.BrandDisplayName))
                            : GetText.L._i(aga.ati.aGc(), () => GetText.L.args(GUI.Win.Util.Text.BrandDisplayNameEdition.Translation, Branding.Desktop.Config.Instance.BrandDisplayName));
                        var mainWindow = MainWindowViewModel.Instance;
                        var title = GetText.L._i(aga.ati.aGd());
                        var heading = GetText.L._ip(aga.ati.aGE(), aga.ati.aGe(), () => _cookiesRemoved.Total, () => GetText.L.args(Branding.Desktop.Config.Instance.BrandDisplayName, _cookiesRemoved.Total));
                        var dataPoints = new List<Notifications.LightBox.Marketing.FreeAndTrialNagDataPoint>
                        {
                            new Notifications.LightBox.Marketing.FreeAndTrialNagDataPoint(
                                string.Format(aga.ati.aGF(), _cookiesRemoved.Total).WrapAsTranslatable(),
                                GetText.L._ip(aga.ati.aGf(), aga.ati.aGG(), () => _cookiesRemoved.Total, null))
                        };
                        mainWindow.ShowFreeOrTrialUserNagLightBox(
                            title,
                            heading,
                            dataPoints,
                            bodyText,
                            CyleRia.User.Account.Instance.IsFreeScanTrial ? CyleRia.SS_URL_ORIGIN.FreeScanTrial_Cookies_Nag : CyleRia.SS_URL_ORIGIN.Evaluation_Cookies_Nag,
                            CyleRia.User.Account.Instance.IsFreeScanTrial ? CyleRia.SS_URL_ORIGIN.FreeScanTrial_Cookies_Nag_Secondary : CyleRia.SS_URL_ORIGIN.Evaluation_Cookies_Nag_Secondary,
                            aga.ati.aGg(),
                            new[] { string.Format(aga.ati.aGH(), _cookiesRemoved.Total) });
                    }
                }
            }

            // Starts the removal without waiting, so the event below is tracked before the removal
            // finishes.
            Utilizr.Async.AsyncHelper.BeginExecute(removeCookies, removeCookiesCompleted, true, null);
            Engine.Win.AppCenterHelper.TrackEvent(aga.ati.aeR());
        }

        /// <summary>
        /// Progress reported by BrowsersViewModel also drives this view model's working percentage.
        /// </summary>
        private void BrowsersViewModel_ProgressPercentChanged(object sender, PercentEventArgs e)
        {
            InlineWorkingProgressPercent = e.Percent;
        }

        /// <summary>
        /// Sets Total to the cookie count of each container whose browser is in the list, replacing
        /// the old value rather than adding to it. For example, Chrome with 4 cookies and Edge with
        /// 7, with only Chrome cleared, gives 4.
        /// </summary>
        public void UpdateCookiesRemoved(List<SystemToolsWindows.WebData.Implementation.Browser> browsersCleared)
        {
            int removedCount = 0;
            foreach (var container in Cookies)
            {
                if (browsersCleared.Contains(container.Browser))
                {
                    removedCount += container.Cookies.Count;
                }
            }
            _cookiesRemoved.Total = removedCount;
        }

        /// <summary>
        /// Detaches the singleton subscription made in the constructor, so the instance is no
        /// longer referenced from it.
        /// </summary>
        public void Dispose()
        {
            BrowsersViewModel.Instance.ProgressPercentChanged -= BrowsersViewModel_ProgressPercentChanged;
        }
        #endregion

        #region irestricted
        /// <summary>
        /// Opens the main window's free-user paywall with this section's texts and origin, and
        /// passes closedCallback through unchanged.
        /// </summary>
        public void ShowFreeUserPaywallLightBox(Action closedCallback)
        {
            MainWindowViewModel.Instance.ShowFreeUserPaywallLightBox(aga.ati.aAG(), GetText.L._i(aga.ati.aer()), GetText.L._i(aga.ati.zL(), () => GetText.L.args(Branding.Desktop.Config.Instance.BrandDisplayName)), GetText.L._i(aga.ati.aeS(), () => GetText.L.args(Branding.Desktop.Config.Instance.BrandDisplayName, Environment.NewLine)), GetText.L._i(aga.ati.eJ()), CyleRia.SS_URL_ORIGIN.Free_User_Tracking_Cookies_Paywall, aga.ati.aaA(), closedCallback);
        }

        public void ShowTrialUserPaywallLightBox(Action closedCallback)
        {
        }
        #endregion

        /// <summary>
        /// Virtual so a subclass can add behaviour, while the null-conditional call still allows
        /// having no subscribers.
        /// </summary>
        protected virtual void OnIsExpandedInvalidated()
        {
            IsExpandedInvalidated?.Invoke(this, EventArgs.Empty);
        }
    }
}
