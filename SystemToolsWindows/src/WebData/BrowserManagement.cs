/*
 * Scans and clears browser data through a background helper and reports progress through events.
 * ScanAsync visits each browser in turn. For every browser it reads history and cookies, and for
 * browsers with extended support it also reads cached items, saved logins and downloads. A pre and
 * post event surrounds each category, and each fully scanned browser is wrapped in a
 * BrowserManagerItem. ClearSelected first runs guard checks that can hand control back to
 * caller-supplied callbacks; then it clears each category that is pending and refetches it.
 * StopWork is read between scan categories.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Utilizr;
using Utilizr.Async;
using Utilizr.Extensions;
using Utilizr.Logging;
using SystemToolsWindows.WebData.Implementation;
using Action = System.Action;

namespace SystemToolsWindows.WebData
{
    /// <summary>
    /// The On* methods below raise the events. Apart from ClearStarted, every event is raised from
    /// inside the delegates passed to AsyncHelper rather than directly in the public methods.
    /// </summary>
    public class BrowserManagement : IManagement
    {
        public delegate void StartingScanDelegate(int browsersFound);
        public delegate void FinishedDelegate(IAsyncResult result);
        public delegate void StartingClearDelegate(List<BrowserManagerItem> browsersToClean);
        public delegate void ProgressDelegate(BrowserCategory browserCategory, AbstractWebData browserData);
        /// <summary>
        /// The current argument is the category's item count captured before clearing, not the
        /// count left afterwards.
        /// </summary>
        public delegate void ProgressDelegateCleared(BrowserCategory browserCategory, long current, AbstractWebData browserData);
        public delegate void FinishedDelegateCleared();

        /// <summary>
        /// Only ScanAsync reads this flag, and nothing here resets it. If it is already true when a
        /// scan starts, the first check breaks out and the scan finishes with an empty list.
        /// </summary>
        public bool StopWork { get; set; } = false;
        public bool IsPaused { get; set; } = false;

        public event StartingScanDelegate ScanStarted;
        public event ProgressDelegate PreCategoryScanned;
        public event ProgressDelegate PostCategoryScanned;
        public event FinishedDelegate ScanFinished;

        public event StartingClearDelegate ClearStarted;
        public event ProgressDelegate PreCategoryCleared;
        public event ProgressDelegateCleared PostCategoryCleared;
        public event FinishedDelegateCleared ClearFinished;

        public void ScanAsync(List<AbstractWebData> browsersToScan)
        {
            try
            {
                // The list returned from this delegate is the scan's result, and OnScanFinished is
                // given as the completion callback.
                AsyncHelper<List<BrowserManagerItem>>.BeginExecute(delegate
                {
                    List<BrowserManagerItem> list = new List<BrowserManagerItem>();
                    // This outer try means a throwing ScanStarted handler still lets the delegate
                    // return the list gathered so far.
                    try
                    {
                        OnScanStarted(browsersToScan.Count);
                        foreach (AbstractWebData item in browsersToScan)
                        {
                            // Failures are caught per browser, so one browser that throws is
                            // logged and left out while the loop moves on to the next.
                            try
                            {
                                // Each break leaves the whole foreach, not only this browser. A
                                // browser that is part-way through its scan is therefore never
                                // added to the list.
                                if (StopWork)
                                {
                                    break;
                                }
                                OnPreCategoryScanned(BrowserCategory.HistoryEntries, item);
                                // The same one-second pause comes before every category fetch, in
                                // both scanning and clearing.
                                Sleeper.Sleep(1000);
                                item.TryGetHistory();
                                OnPostCategoryScanned(BrowserCategory.HistoryEntries, item);
                                if (StopWork)
                                {
                                    break;
                                }
                                OnPreCategoryScanned(BrowserCategory.Cookies, item);
                                Sleeper.Sleep(1000);
                                item.TryGetCookies();
                                OnPostCategoryScanned(BrowserCategory.Cookies, item);
                                if (StopWork)
                                {
                                    break;
                                }
                                // Cached items, saved logins and downloads are only read for
                                // browsers that report extended support.
                                if (item.HasExtendedSupport)
                                {
                                    OnPreCategoryScanned(BrowserCategory.CachedItems, item);
                                    Sleeper.Sleep(1000);
                                    item.TryGetCachedItems();
                                    OnPostCategoryScanned(BrowserCategory.CachedItems, item);
                                    if (StopWork)
                                    {
                                        break;
                                    }
                                    OnPreCategoryScanned(BrowserCategory.SavedLogins, item);
                                    Sleeper.Sleep(1000);
                                    item.TryGetLogons();
                                    OnPostCategoryScanned(BrowserCategory.SavedLogins, item);
                                    if (StopWork)
                                    {
                                        break;
                                    }
                                    OnPreCategoryScanned(BrowserCategory.DownloadEntries, item);
                                    Sleeper.Sleep(1000);
                                    item.TryGetDownloadedItems();
                                    OnPostCategoryScanned(BrowserCategory.DownloadEntries, item);
                                }
                                // A browser is added only after all its applicable categories have
                                // been read without an exception.
                                list.Add(new BrowserManagerItem(item));
                            }
                            catch (Exception ex)
                            {
                                Log.Exception("Something went wrong getting data for " + item.FriendlyName.English + " ", ex, GetType());
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        Log.Exception(ex2, GetType());
                    }
                    return list;
                }, OnScanFinished, asyncComplete: true);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, GetType());
            }
        }

        /// <summary>
        /// The skip flags let a caller run this again after handling a callback, such as after the
        /// user confirms the saved-login warning, without the same guard firing again.
        /// </summary>
        public void ClearSelected(List<BrowserManagerItem> browsersToClean, Action noSelectionCallback = null, bool skipToCleanCheck = false, Action savedLoginsWarningCallback = null, bool skipSavedLoginCheck = false, Action<ObservableCollection<BrowserManagerItem>> openBrowserCallback = null)
        {
            // An empty list with the check enabled calls noSelectionCallback and returns before
            // any event is raised.
            if (!skipToCleanCheck && browsersToClean.Count < 1)
            {
                noSelectionCallback?.Invoke();
                return;
            }
            // The warning fires when any item has logins marked for deletion with at least one
            // login. If Logins is null, both comparisons are false, so that item doesn't trigger
            // it.
            if (!skipSavedLoginCheck && browsersToClean.Any((BrowserManagerItem wb) => wb.Logins?.IsPendingDelete == true && wb.Logins?.Count > 0))
            {
                savedLoginsWarningCallback?.Invoke();
                return;
            }
            // The trigger is a browser that is running and has no termination choice yet. The
            // collection handed to the callback is wider, holding every browser that is running or
            // already has a choice. For example, with A running and Undefined, B stopped and set
            // to Terminate, and C stopped and Undefined, the trigger fires on A and the callback
            // receives A and B.
            if (browsersToClean.Any((BrowserManagerItem b) => b.BrowserData.IsCurrentlyRunning && b.BrowserData.ProcessTerminateRequested == ProcessTerminationSetting.Undefined))
            {
                ObservableCollection<BrowserManagerItem> observableCollection = (from b in browsersToClean
                                                                                 where b.BrowserData.IsCurrentlyRunning || b.BrowserData.ProcessTerminateRequested != ProcessTerminationSetting.Undefined
                                                                                 select b).ToObservableCollection();
                if (observableCollection.Any())
                {
                    openBrowserCallback?.Invoke(observableCollection);
                    return;
                }
            }
            // ClearStarted is raised synchronously, only after every guard has passed and before
            // the background work begins.
            OnClearStarted(browsersToClean);
            try
            {
                AsyncHelper.BeginExecute(delegate
                {
                    (from p in browsersToClean
                     select p.BrowserData).ForEach(delegate (AbstractWebData i)
                     {
                         // Browsers marked for termination are terminated before any of their data
                         // is touched.
                         if (i.ProcessTerminateRequested == ProcessTerminationSetting.Terminate)
                         {
                             i.TerminateProcess(300000);
                         }
                         // Clearing goes ahead unless the browser is running and its setting is
                         // Skip. A browser that is still running after a Terminate request is
                         // therefore still cleared.
                         if (!i.IsCurrentlyRunning || i.ProcessTerminateRequested != ProcessTerminationSetting.Skip)
                         {
                             // The pending flags come from the first item whose WebBrowser
                             // matches, looked up again from the original list.
                             BrowserManagerItem browserManagerItem = browsersToClean.First((BrowserManagerItem b) => b.BrowserData.WebBrowser == i.WebBrowser);
                             // History and Cookies are dereferenced here without null checks, and
                             // the extended categories below are too when extended support is
                             // reported.
                             string text = string.Format("Preparing to clean {0}:", browserManagerItem.BrowserData.WebBrowser) + string.Format("\n\tHistory: [Clean: {0}], Total Items: {1}", browserManagerItem.History.IsPendingDelete, browserManagerItem.History.Count) + string.Format("\n\tCookies: [Clean: {0}], Total Items: {1}", browserManagerItem.Cookies.IsPendingDelete, browserManagerItem.Cookies.Count);
                             if (i.HasExtendedSupport)
                             {
                                 text += string.Format("\n\tCached Items: [Clean: {0}], Total Items: {1}", browserManagerItem.Cache.IsPendingDelete, browserManagerItem.Cache.Count) + string.Format("\n\tDownloaded Items: [Clean: {0}], Total Items: {1}", browserManagerItem.Downloads.IsPendingDelete, browserManagerItem.Downloads.Count) + string.Format("\n\tSaved Logins: [Clean: {0}], Total Items: {1}", browserManagerItem.Logins.IsPendingDelete, browserManagerItem.Logins.Count);
                             }
                             Log.Info(text);
                             // Each category follows the same steps: raise the pre event, capture
                             // the current count, pause, clear, then refetch so the browser data
                             // shows what remains. The finally block makes sure the post event
                             // fires even when clearing fails.
                             if (browserManagerItem.History.IsPendingDeleteAndHasItems)
                             {
                                 OnPreCategoryCleared(BrowserCategory.HistoryEntries, i);
                                 // A null count becomes 0. If the count is 120 before clearing,
                                 // the post event receives 120 whether or not ClearHistory throws.
                                 long current = i.HistoryCount ?? 0;
                                 try
                                 {
                                     Sleeper.Sleep(1000);
                                     i.ClearHistory();
                                     // History is refetched after clearing for every browser
                                     // except Internet Explorer.
                                     if (i.WebBrowser != Browser.InternetExplorer)
                                     {
                                         i.TryGetHistory();
                                     }
                                 }
                                 catch (Exception ex2)
                                 {
                                     Log.Exception(ex2, "Failed to clear history entries for:", i.FriendlyName);
                                 }
                                 finally
                                 {
                                     OnPostCategoryCleared(BrowserCategory.HistoryEntries, current, i);
                                 }
                             }
                             if (browserManagerItem.Cookies.IsPendingDeleteAndHasItems)
                             {
                                 OnPreCategoryCleared(BrowserCategory.Cookies, i);
                                 long current2 = i.CookieCount ?? 0;
                                 try
                                 {
                                     Sleeper.Sleep(1000);
                                     i.ClearCookies();
                                     i.TryGetCookies();
                                 }
                                 catch (Exception ex3)
                                 {
                                     Log.Exception(ex3, "Failed to clear cookies for:", i.FriendlyName);
                                 }
                                 finally
                                 {
                                     OnPostCategoryCleared(BrowserCategory.Cookies, current2, i);
                                 }
                             }
                             // Cache, downloads and logins exist only with extended support.
                             if (i.HasExtendedSupport && browserManagerItem.Cache.IsPendingDeleteAndHasItems)
                             {
                                 OnPreCategoryCleared(BrowserCategory.CachedItems, i);
                                 long current3 = i.CachedItemsCount ?? 0;
                                 try
                                 {
                                     Sleeper.Sleep(1000);
                                     i.ClearCachedItems();
                                     i.TryGetCachedItems();
                                 }
                                 catch (Exception ex4)
                                 {
                                     Log.Exception(ex4, "Failed to clear cached items for:", i.FriendlyName);
                                 }
                                 finally
                                 {
                                     OnPostCategoryCleared(BrowserCategory.CachedItems, current3, i);
                                 }
                             }
                             // Unlike the cache check above, downloads and logins aren't gated on
                             // HasExtendedSupport. Instead they rely on null-conditional checks
                             // that treat a missing collection as nothing to clear.
                             if (browserManagerItem.Downloads?.IsPendingDeleteAndHasItems == true)
                             {
                                 OnPreCategoryCleared(BrowserCategory.DownloadEntries, i);
                                 long current4 = i.DownloadedItemsCount ?? 0;
                                 try
                                 {
                                     Sleeper.Sleep(1000);
                                     i.ClearDownloadedItems();
                                     i.TryGetDownloadedItems();
                                 }
                                 catch (Exception ex5)
                                 {
                                     Log.Exception(ex5, "Failed to clear downloaded items for:", i.FriendlyName);
                                 }
                                 finally
                                 {
                                     OnPostCategoryCleared(BrowserCategory.DownloadEntries, current4, i);
                                 }
                             }
                             if (browserManagerItem.Logins?.IsPendingDeleteAndHasItems == true)
                             {
                                 OnPreCategoryCleared(BrowserCategory.SavedLogins, i);
                                 long current5 = i.LoginCount ?? 0;
                                 try
                                 {
                                     Sleeper.Sleep(1000);
                                     i.ClearLogons();
                                     i.TryGetLogons();
                                 }
                                 catch (Exception ex6)
                                 {
                                     Log.Exception(ex6, "Failed to clear logons for:", i.FriendlyName);
                                 }
                                 finally
                                 {
                                     OnPostCategoryCleared(BrowserCategory.SavedLogins, current5, i);
                                 }
                             }
                         }
                         else
                         {
                             // Running browsers whose setting is Skip are left untouched and only
                             // logged.
                             Log.Info(PrefixLog.DONT_BERATE, "Skipping " + i.WebBrowser.ToFriendlyName().Translation + " since it's running.");
                         }
                     });
                }, delegate
                {
                    // Passed as the completion callback, so ClearFinished is raised once the
                    // delegate for every browser has run.
                    OnClearFinished();
                }, asyncComplete: true);
            }
            catch (Exception ex)
            {
                // If starting the background work throws, ClearStarted has already been raised,
                // and this method itself doesn't raise ClearFinished.
                Log.Exception(ex, GetType());
            }
        }

        /// <summary>
        /// Each raiser is virtual so a subclass can intercept it. The null-conditional invoke makes
        /// raising an event with no subscribers a no-op.
        /// </summary>
        protected virtual void OnScanStarted(int browsersFound)
        {
            this.ScanStarted?.Invoke(browsersFound);
        }

        protected virtual void OnPreCategoryScanned(BrowserCategory category, AbstractWebData browserData)
        {
            this.PreCategoryScanned?.Invoke(category, browserData);
        }

        protected virtual void OnPostCategoryScanned(BrowserCategory category, AbstractWebData browserData)
        {
            this.PostCategoryScanned?.Invoke(category, browserData);
        }

        /// <summary>
        /// The result is what AsyncHelper passes to its completion callback, and it is forwarded to
        /// subscribers unchanged.
        /// </summary>
        protected virtual void OnScanFinished(IAsyncResult result)
        {
            this.ScanFinished?.Invoke(result);
        }

        protected virtual void OnClearStarted(List<BrowserManagerItem> browsersToClean)
        {
            this.ClearStarted?.Invoke(browsersToClean);
        }

        protected virtual void OnPreCategoryCleared(BrowserCategory category, AbstractWebData browserData)
        {
            this.PreCategoryCleared?.Invoke(category, browserData);
        }

        /// <summary>
        /// The current argument is passed through from the count captured before the category was
        /// cleared.
        /// </summary>
        protected virtual void OnPostCategoryCleared(BrowserCategory category, long current, AbstractWebData browserData)
        {
            this.PostCategoryCleared?.Invoke(category, current, browserData);
        }

        protected virtual void OnClearFinished()
        {
            this.ClearFinished?.Invoke();
        }
    }
}
