/*
 * Presents the browser privacy section of the SmartScan results by wrapping the shared
 * BrowsersViewModel.Instance. It reuses that singleton's browser list and clean-progress data
 * points and mirrors its progress event into the inline working view. Category totals are summed
 * live across every browser and drive the header text, HasResults and the switch to the complete
 * view. Cleaning and item lists are handed back to the singleton through callbacks. The resulting
 * lightboxes go to the SmartScan results view model when one exists, otherwise to the main window.
 * Dispose must be called to detach the progress handler from the long-lived singleton.
 */
using GetText;
using GUI.Win.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.View.SmartScan;
using Engine.Win;
using Utilizr.Extensions;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;
using SystemToolsWindows.WebData;
using System;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace GUI.Win.ViewModel.SmartScan
{
    public class BrowserResultsViewModel : ParentViewModel, ISmartScanActionableResultsViewModel, ISmartScanResultsViewModel, IDisposable
    {
        /// <summary>
        /// Raised on every IsExpanded assignment, even when the value is unchanged, so listeners
        /// can re-evaluate layout.
        /// </summary>
        public event EventHandler IsExpandedInvalidated;

        public int Index { get; } = 5;
        public bool HasSeparator { get; }
        public string ExpanderHeaderIcon { get; } = "History";
        /// <summary>
        /// The singular and plural forms are the same string, so only the grouped number changes;
        /// the count is supplied through delegates rather than captured as a value.
        /// </summary>
        public ITranslatable ExpanderHeaderTextPt1 => L._ip("{0:N0}", "{0:N0}", () => HistoryCount, () => L.args(HistoryCount));
        public ITranslatable ExpanderHeaderTextPt2 => L._ip("{0:N0}", "{0:N0}", () => CookieCount, () => L.args(CookieCount));
        public ITranslatable ExpanderHeaderText
        {
            get
            {
                // The browser count is formatted first and its translated text is inserted as
                // argument {1}, so 1250 items over 3 browsers gives "1,250 3" with group
                // separators depending on culture.
                var browsers = L._ip("{0:N0}", "{0:N0}", () => WebBrowsers.Count, () => L.args(WebBrowsers.Count));
                return L._ip("{0:N0} {1}", "{0:N0} {1}", () => AllCategoryCount, () => L.args(AllCategoryCount, browsers.Translation));
            }
        }

        public ITranslatable LoginsText { get; } = L._i("Saved Logins");
        public ITranslatable ButtonText
        {
            get
            {
                // An error ends the flow the same way as completion, so both show the finished
                // label instead of the clean action.
                if (CurrentView == InlineView.Complete || CurrentView == InlineView.Error)
                {
                    return L._i("SmartScan Complete");
                }

                return L._i("Clean Selected");
            }
        }

        public string IntroText
        {
            get { return IntroText_; }
            set
            {
                // Skipping equal values avoids raising change notifications that would make
                // bindings refresh for nothing.
                if (string.Equals(IntroText_, value)) { return; }
                IntroText_ = value;
                OnPropertyChanged(nameof(IntroText));
            }
        }
        private string IntroText_ = null;
        public string NoResultsText
        {
            get { return NoResultsText_; }
            set
            {
                if (string.Equals(NoResultsText_, value)) { return; }
                NoResultsText_ = value;
                OnPropertyChanged(nameof(NoResultsText));
            }
        }
        private string NoResultsText_ = null;

        public string NoResultsTextInfoTip { get; }

        public LazyUI View { get; }
        public LazyUI ResultsView { get; }
        public LazyUI CompleteView { get; }
        public LazyUI ErrorView { get; }

        public ExpanderTextForeground ExpanderTextForeground { get; }

        #region DataItems
        public ObservableCollection<BrowserManagerItem> WebBrowsers { get; }
        /// <summary>
        /// Each total is recomputed on every read by enumerating all browsers, and a null
        /// collection yields 0 instead of throwing.
        /// </summary>
        public long HistoryCount => WebBrowsers?.Sum(p => p.BrowserData.HistoryCount) ?? 0;
        public long CookieCount => WebBrowsers?.Sum(p => p.BrowserData.CookieCount) ?? 0;
        public long CacheCount => WebBrowsers?.Sum(p => p.BrowserData.CachedItemsCount) ?? 0;
        public long DownloadCount => WebBrowsers?.Sum(p => p.BrowserData.DownloadedItemsCount) ?? 0;
        public long LogonsCount => WebBrowsers?.Sum(p => p.BrowserData.LoginCount) ?? 0;
        /// <summary>
        /// Example: 10 history, 5 cookies, 0 cache, 2 downloads and 3 logins give 20.
        /// </summary>
        public long AllCategoryCount => HistoryCount + CookieCount + CacheCount + DownloadCount + LogonsCount;
        /// <summary>
        /// True as soon as any single category has at least one item across any browser.
        /// </summary>
        public bool HasResults => AllCategoryCount > 0;
        #endregion

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Telemetry is recorded only on a collapsed-to-expanded transition; the
                // notification and invalidation below still fire on every set.
                if (value)
                {
                    if (!_isExpanded)
                    {
                        AppCenterHelper.TrackEvent("Expander expanded", properties: null);
                    }
                }

                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                OnIsExpandedInvalidated();
            }
        }
        private bool _isExpanded = false;

        public InlineView CurrentView
        {
            get { return _currentView; }
            set
            {
                // Setting the current value again does nothing, so the derived Show flags are
                // re-notified only on a real change.
                if (_currentView == value) { return; }
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
                OnPropertyChanged(nameof(ShowResultsView));
                OnPropertyChanged(nameof(ShowWorkingView));
                OnPropertyChanged(nameof(ShowCompleteView));
                OnPropertyChanged(nameof(ShowErrorView));
            }
        }
        private InlineView _currentView;
        public bool ShowResultsView => CurrentView == InlineView.Results;
        public bool ShowWorkingView => CurrentView == InlineView.Working;
        /// <summary>
        /// Error reuses the complete view; ShowErrorView is constant false, so this flag never
        /// selects the error view.
        /// </summary>
        public bool ShowCompleteView => CurrentView == InlineView.Complete || CurrentView == InlineView.Error;
        public bool ShowErrorView => false;
        public InlineViewButtonColour ButtonColour { get; } = InlineViewButtonColour.Blue;

        public double InlineWorkingProgressPercent
        {
            get { return _inlineWorkingProgressPercent; }
            set
            {
                if (_inlineWorkingProgressPercent == value) { return; }
                _inlineWorkingProgressPercent = value;
                OnPropertyChanged(nameof(InlineWorkingProgressPercent));
            }
        }
        private double _inlineWorkingProgressPercent;

        public ICommand ButtonCommand { get; }
        public ICommand ShowListLightboxCommand { get; }

        public ObservableCollection<DataPointInfo> InlineCompleteDataPoints
        {
            get { return _inlineCompleteDataPoints; }
            set
            {
                // ObservableCollection does not override Equals, so this compares references and a
                // different collection with the same items still notifies.
                if (Equals(InlineCompleteDataPoints, value)) { return; }
                _inlineCompleteDataPoints = value;
                OnPropertyChanged(nameof(InlineCompleteDataPoints));
            }
        }
        private ObservableCollection<DataPointInfo> _inlineCompleteDataPoints;

        public BrowserResultsViewModel()
        {
            // Subscribing to the singleton keeps this instance reachable until Dispose removes the
            // handler.
            BrowsersViewModel.Instance.ProgressPercentChanged += BrowsersViewModel_ProgressPercentChanged;
            // Takes the collection the singleton exposes at construction; if the singleton later
            // replaces it, this property keeps the old one.
            InlineCompleteDataPoints = BrowsersViewModel.Instance.CleanProgressDataPoints;
            View = new LazyUI(() => new InlineActionableContainer());
            ResultsView = new LazyUI(() => new BrowsersResults());
            CompleteView = new LazyUI(() => new DataPointsComplete());
            // The list is shared with the singleton, so the count properties read the browsers the
            // singleton holds.
            WebBrowsers = BrowsersViewModel.Instance.WebBrowsers;
            ButtonCommand = new RelayCommand(ClearBrowsers);
            ShowListLightboxCommand = new RelayCommand(ShowListLightbox);
            // Runs last because InitText invalidates the locale of InlineCompleteDataPoints, which
            // must already be assigned.
            InitText();
        }

        /// <summary>
        /// Can be called again after a language change; the get-only translatable properties are
        /// re-notified so bindings fetch their texts again.
        /// </summary>
        public void InitText()
        {
            IntroText = L._("To make your computer faster and protect your Internet privacy, we need to remove the information.");
            NoResultsText = L._("No Internet privacy information was found");
            OnPropertyChanged(nameof(NoResultsTextInfoTip));
            OnPropertyChanged(nameof(LoginsText));
            OnPropertyChanged(nameof(ExpanderHeaderText));
            var associatedData = InlineCompleteDataPoints;
            // With no data points there is nothing further to retranslate.
            if (associatedData == null) { return; }
            associatedData.ForEach(p => p.InvalidateLocale());
        }

        public void ClearBrowsers(object parameter = null)
        {
            // Prefers the SmartScan results view model and falls back to a main-window error
            // lightbox that shows only the message, dropping the title.
            void showWarning(ITranslatable title, ITranslatable message)
            {
                var vm = SmartScanViewModel.Instance.ResultsViewModel;
                if (vm != null)
                {
                    vm.ShowWarning(title, message);
                }
                else
                {
                    MainWindowViewModel.Instance.ShowErrorLightbox(message);
                }
            }


            var browserVm = BrowsersViewModel.Instance;
            // Set before ClearSelected so the singleton knows this clean was started from the
            // SmartScan results.
            browserVm.CleaningViaSmartScanResults = true;
            // ClearSelected is given three callbacks: one for warnings, one that builds a
            // confirmation prompt, and HandleOpenBrowsers for browsers that are still running.
            browserVm.ClearSelected(showWarning, (title, message, affirmButton, negativeButton) =>
            {
                var vm = SmartScanViewModel.Instance.ResultsViewModel;
                // Chooses how to close the prompt to match where it will be shown.
                Action closeAction = vm == null ?
                    new Action(() => MainWindowViewModel.Instance.CloseCurrentLightBox()) :
                    new Action(() => vm.CloseLightBox(null));
                // Confirming closes the prompt and then calls ClearSelected again with cleaned and
                // closing set, passing HandleOpenBrowsers again so open browsers are still
                // handled.
                var lb = new LightBoxInfo(new Confirm(title, message, affirmButton, negativeButton, () =>
                {
                    closeAction.Invoke();
                    browserVm.ClearSelected(cleaned: true, closing: true, action: HandleOpenBrowsers);
                }, closeAction, ConfirmButtonColour.Blue, ConfirmButtonColour.Green));

                if (vm != null)
                {
                    vm.CurrentLightBox = lb;
                }
                else
                {
                    MainWindowViewModel.Instance.CurrentLightBox = lb;
                }
            }, HandleOpenBrowsers);
            // Recorded once ClearSelected returns, whether or not anything was actually cleaned.
            AppCenterHelper.TrackEvent("SmartScan - Clean passwords & more", properties: null);
        }

        /// <summary>
        /// Closes whatever lightbox is showing and replaces it with the singleton's close-and-clean
        /// prompt for the given open browsers.
        /// </summary>
        private void HandleOpenBrowsers(ObservableCollection<BrowserManagerItem> openBrowsers)
        {
            var browserVm = BrowsersViewModel.Instance;
            var vm = SmartScanViewModel.Instance.ResultsViewModel;            
            Action closeAction = vm == null ?
                new Action(() => MainWindowViewModel.Instance.CloseCurrentLightBox()) :
                new Action(() => vm.CloseLightBox(null));
            closeAction.Invoke();
            // The retry callback calls ClearSelected with HandleOpenBrowsers again, so if browsers
            // are still open the prompt reappears, repeating until they are closed or the user
            // cancels.
            var lb = browserVm.GetBrowsersCloseAndClean(openBrowsers, () => browserVm.ClearSelected(cleaned: true, closing: true, action: HandleOpenBrowsers), closeAction);
            if (vm != null)
            {
                vm.CurrentLightBox = lb;
            }
            else
            {
                MainWindowViewModel.Instance.CurrentLightBox = lb;
            }
        }

        private void ShowListLightbox(object parameter = null)
        {
            // Parameters that are not a BrowserManagerItemCategory are ignored, and categories
            // without a case below do nothing.
            if (!(parameter is BrowserManagerItemCategory category)) { return; }

            switch (category.Category)
            {
                case SystemToolsWindows.WebData.Implementation.BrowserCategory.History:
                    ShowHistory(category);
                    break;
                case SystemToolsWindows.WebData.Implementation.BrowserCategory.Cookies:
                    ShowCookies(category);
                    break;
                case SystemToolsWindows.WebData.Implementation.BrowserCategory.Downloads:
                    ShowDownloads(category);
                    break;
                case SystemToolsWindows.WebData.Implementation.BrowserCategory.Cache:
                    ShowCache(category);
                    break;
                case SystemToolsWindows.WebData.Implementation.BrowserCategory.Logins:
                    ShowLogins(category);
                    break;
            }
        }

        private void ShowHistory(BrowserManagerItemCategory category)
        {
            // Unlike the cleaning path there is no main-window fallback here, so the SmartScan
            // results view model must exist; a null lightbox leaves the current one unchanged.
            var vm = SmartScanViewModel.Instance.ResultsViewModel;
            var lb = BrowsersViewModel.Instance.GetShowHistory(category, vm.CloseLightBoxCommand);
            if (lb != null) { vm.CurrentLightBox = lb; }
        }

        private void ShowCookies(BrowserManagerItemCategory category)
        {
            var vm = SmartScanViewModel.Instance.ResultsViewModel;
            var lb = BrowsersViewModel.Instance.GetShowCookies(category, vm.CloseLightBoxCommand);
            if (lb != null) { vm.CurrentLightBox = lb; }
        }

        private void ShowCache(BrowserManagerItemCategory category)
        {
            var vm = SmartScanViewModel.Instance.ResultsViewModel;
            var lb = BrowsersViewModel.Instance.GetShowCache(category, vm.CloseLightBoxCommand);
            if (lb != null) { vm.CurrentLightBox = lb; }
        }

        private void ShowDownloads(BrowserManagerItemCategory category)
        {
            var vm = SmartScanViewModel.Instance.ResultsViewModel;
            var lb = BrowsersViewModel.Instance.GetShowDownloadedItems(category, vm.CloseLightBoxCommand);
            if (lb != null) { vm.CurrentLightBox = lb; }
        }

        private void ShowLogins(BrowserManagerItemCategory category)
        {
            var vm = SmartScanViewModel.Instance.ResultsViewModel;
            var lb = BrowsersViewModel.Instance.GetShowLogins(category, vm.CloseLightBoxCommand);
            if (lb != null) { vm.CurrentLightBox = lb; }
        }

        /// <summary>
        /// Forwards the singleton's progress; the setter drops repeated equal values.
        /// </summary>
        private void BrowsersViewModel_ProgressPercentChanged(object sender, PercentEventArgs e)
        {
            InlineWorkingProgressPercent = e.Percent;
        }

        /// <summary>
        /// Refreshes every count-based binding after items were removed, optionally for one browser
        /// only.
        /// </summary>
        public void ReloadCookieCount(BrowserManagerItem webBrowser = null)
        {
            // The browser argument is not used, so each call raises the same four notifications.
            void notify(BrowserManagerItem browser)
            {
                OnPropertyChanged(nameof(HistoryCount));
                OnPropertyChanged(nameof(CookieCount));
                OnPropertyChanged(nameof(CacheCount));
                OnPropertyChanged(nameof(DownloadCount));
            }

            OnPropertyChanged(nameof(LogonsCount));
            OnPropertyChanged(nameof(ExpanderHeaderText));
            OnPropertyChanged(nameof(HasResults));
            if (webBrowser != null)
            {
                notify(webBrowser);
            }
            else
            {
                // With no browser given, the four notifications repeat once per browser; an empty
                // list raises none of them.
                foreach (var browser in WebBrowsers)
                {
                    notify(browser);
                }
            }

            // Once every category totals zero, the section moves to the complete view instead of
            // showing an empty results list.
            if (!HasResults)
            {
                CurrentView = InlineView.Complete;
            }
        }

        /// <summary>
        /// Only detaches the progress handler; the shared browser collection belongs to the
        /// singleton and is left untouched.
        /// </summary>
        public void Dispose()
        {
            BrowsersViewModel.Instance.ProgressPercentChanged -= BrowsersViewModel_ProgressPercentChanged;
        }

        /// <summary>
        /// Virtual so derived classes can add work whenever expansion changes, before or after
        /// raising the event.
        /// </summary>
        protected virtual void OnIsExpandedInvalidated()
        {
            IsExpandedInvalidated?.Invoke(this, EventArgs.Empty);
        }
    }
}
