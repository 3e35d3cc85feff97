/*
 * Wraps one browser's data for a bound view and manages its pending deletes. The constructor
 * builds one category per supported kind of data: history and cookies always, plus cache,
 * downloads and logins when the browser has extended support. It then subscribes to each
 * category's change delegates. A category change feeds back here: a flag change re-raises the
 * aggregate delete state and forwards the change to this item's own listeners, and a count change
 * refreshes derived counts and invalidates the browser data's counts. Dispose removes the handlers
 * added by the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using GetText;
using SystemToolsWindows.WebData.Implementation;

namespace SystemToolsWindows.WebData
{
    [DebuggerDisplay("Browser={BrowserData.WebBrowser}")]
    public class BrowserManagerItem : INotifyPropertyChanged, IDisposable
    {
        public delegate void DeleteChanged(BrowserManagerItemCategory category, bool oldValue, bool newValue);

        public delegate void CountChanged(BrowserManagerItemCategory category, long? oldCount, long? newCount);

        private bool _isExpanded;
        public event PropertyChangedEventHandler PropertyChanged;
        public event DeleteChanged OnDeleteChanged;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Tri-state summary for a parent checkbox: true when every category is pending, null when
        /// only some are, and false when none are. The list always holds at least History and
        /// Cookies, so the empty-list case of All never occurs.
        /// </summary>
        public bool? DeleteAllCategories
        {
            get
            {
                if (AllCategories.All(p => p.IsPendingDelete)) return true;
                if (AllCategories.Any(p => p.IsPendingDelete)) return null;
                return false;
            }
            set
            {
                // A null value, the mixed state, is ignored. True or false is pushed to each
                // category, and each category then raises its own delete-change delegate, which
                // reaches Category_OnDeleteChanged once per category.
                if (value.HasValue)
                {
                    AllCategories.ForEach(p => p.IsPendingDelete = value.Value);
                }
            }
        }

        public AbstractWebData BrowserData { get; }
        /// <summary>
        /// Categories with an unknown (null) count add zero. For example, pending History of 10,
        /// pending Cookies of null and non-pending Cache of 5 give 10.
        /// </summary>
        public long ItemsToClearCount => AllCategories.Where(p => p.IsPendingDelete).Sum(p => p.Count ?? 0);
        public string IconWhite
        {
            get
            {
                switch (BrowserData.WebBrowser)
                {
                    case Browser.Chrome: return Icons.Chrome;
                    case Browser.Firefox: return Icons.Firefox;
                    case Browser.InternetExplorer: return Icons.InternetExplorer;
                    case Browser.Opera: return Icons.Opera;
                    case Browser.Safari: return Icons.Safari;
                    case Browser.Edge: return Icons.Edge;
                    // Browsers without a matching case get no icon.
                    default: return null;
                }
            }
        }

        public bool ErrorBecauseOpenDuringWork
        {
            get
            {
                if (BrowserData == null) return false;
                // These are the counts on the browser data, not the category counts. A missing
                // count is reported as an error only while the browser is running.
                if (BrowserData.CookieCount == null || BrowserData.HistoryCount == null || BrowserData.DownloadedItemsCount == null || BrowserData.CachedItemsCount == null || BrowserData.LoginCount == null)
                {
                    return BrowserData.IsCurrentlyRunning;
                }
                return false;
            }
        }

        public ITranslatable TotalItemCountErrorText => L._i("{0} items to clean", () => L.args(BrowserData.TotalItemCount));

        public ITranslatable GenericBrowserOpenErrorTooltipText => L._i("Cleanup buttons will be unavailable until this browser is closed", null);

        public ITranslatable CleanButtonText => L._i("Clean {0}", () => L.args(BrowserData.FriendlyName.Translation));
        public ITranslatable GroupBoxTitle => L._ip("A total of 1 item can be deleted for {0}", "A total of {1} items can be deleted for {0}", () => BrowserData.TotalItemCount, () => L.args(BrowserData.FriendlyName.Translation, BrowserData.TotalItemCount));

        public ITranslatable GroupBoxErrorTitle => L._ip("No items can be deleted for {0}", "No items can be deleted for {0}", () => BrowserData.TotalItemCount, () => L.args(BrowserData.FriendlyName.Translation, BrowserData.TotalItemCount));

        public BrowserManagerItemCategory History { get; }
        public BrowserManagerItemCategory Cookies { get; }
        public BrowserManagerItemCategory Cache { get; }
        public BrowserManagerItemCategory Downloads { get; }
        public BrowserManagerItemCategory Logins { get; }
        public List<BrowserManagerItemCategory> AllCategories { get; }

        public BrowserManagerItem(AbstractWebData browserData)
        {
            BrowserData = browserData;

            // Every category except Logins starts marked for deletion.
            History = new BrowserManagerItemCategory(this, BrowserCategory.HistoryEntries, browserData.HistoryCount, true, Icons.History, L._i("{0} history will not be cleared", () => L.args(browserData.FriendlyName.Translation)));
            Cookies = new BrowserManagerItemCategory(this, BrowserCategory.Cookies, browserData.CookieCount, true, Icons.Cookie, L._i("{0} cookies will not be cleared", () => L.args(browserData.FriendlyName.Translation)));
 

            // Without extended support Cache, Downloads and Logins stay null, so callers must
            // check them or use AllCategories.
            if (browserData.HasExtendedSupport)
            {
                Cache = new BrowserManagerItemCategory(this, BrowserCategory.CachedItems, browserData.CachedItemsCount, true, Icons.Cache, L._i("{0} cache will not be cleared", () => L.args(browserData.FriendlyName.Translation)));
                Downloads = new BrowserManagerItemCategory(this, BrowserCategory.DownloadEntries, browserData.DownloadedItemsCount, true, Icons.Download, L._i("{0} download entries will not be cleared", () => L.args(browserData.FriendlyName.Translation)));
                Logins = new BrowserManagerItemCategory(this, BrowserCategory.SavedLogins, browserData.LoginCount, false, Icons.Login, L._i("{0} logins will not be cleared", () => L.args(browserData.FriendlyName.Translation)));
            }

            // The list order (History, Cookies, then the extended ones) is the order used by every
            // ForEach over the categories.
            var all = new List<BrowserManagerItemCategory>
            {
                History, Cookies
            };

            if (browserData.HasExtendedSupport)
            {
                all.Add(Cache);
                all.Add(Downloads);
                all.Add(Logins);
            }
            AllCategories = all;

            // Handlers are attached only after each category is built, so the count and flag set
            // inside a category's constructor are not reported here.
            AllCategories.ForEach(cat => 
            { 
                cat.OnDeleteChanged += Category_OnDeleteChanged;
                cat.OnCountChanged += Category_OnCountChanged;
            });

            L.LocaleChanged += InitText;
        }

        private void Category_OnDeleteChanged(BrowserManagerItemCategory category, bool oldValue, bool newValue)
        {
            OnPropertyChanged(nameof(DeleteAllCategories));
            OnDeleteChanged?.Invoke(category, oldValue, newValue);
        }

        private void Category_OnCountChanged(BrowserManagerItemCategory category, long? oldValue, long? newValue)
        {
            // A count change alters the derived totals and the open-browser error state, so
            // bindings on those are refreshed before the browser data's counts are invalidated.
            OnPropertyChanged(nameof(ErrorBecauseOpenDuringWork), nameof(ItemsToClearCount), nameof(TotalItemCountErrorText));
            BrowserData.InvalidateCounts();
        }

        /// <summary>
        /// Runs on locale change. It re-raises every text-bearing property so bindings fetch the
        /// new translations, then lets each category refresh its own texts.
        /// </summary>
        private void InitText(object sender, EventArgs e)
        {
            OnPropertyChanged("NoItemsCanBeDeleted", nameof(CleanButtonText), nameof(ErrorBecauseOpenDuringWork), nameof(ItemsToClearCount), nameof(TotalItemCountErrorText), nameof(GroupBoxTitle));
            AllCategories.ForEach(p => p.InvalidateLocale());
        }

        /// <summary>
        /// Undoes exactly the subscriptions made in the constructor. Categories that were never
        /// created are not in AllCategories and are not touched.
        /// </summary>
        public void Dispose()
        {
            L.LocaleChanged -= InitText;
            AllCategories.ForEach(cat =>
            {
                cat.OnDeleteChanged -= Category_OnDeleteChanged;
                cat.OnCountChanged -= Category_OnCountChanged;
            });
        }

        /// <summary>
        /// One PropertyChanged event is raised per name, in the order given.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
