/*
 * Drives the quarantine page: it loads quarantined items from the antivirus service over IPC into
 * the observable Items list, lets the user select items, and after a confirmation lightbox sends
 * restore or delete requests back to the service. Busy state lives in the IsLoading, IsRestoring
 * and IsDeleting flags, each set under lock(this) at the start of an operation and cleared by the
 * IPC call's second delegate or by the catch block when Invoke itself throws. Every derived flag
 * and the Title read those three flags, so their setters raise change notifications for each
 * dependent property. Service callbacks trigger reloads, feed ProgressPercentage and ask the user
 * where to restore items from removable drives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Utilzr.WPF;
using Utilizr.Logging;
using System.Collections.ObjectModel;
using System.Windows;
using JalleLix;
using Branding.Desktop;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Utilizr;
using System.ComponentModel;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.Util;
using GUI.Win.Model;
using GUI.Win.View;
using GetText;
using Utilizr.Async;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;
using System.Threading;
using QuarantineItem = GUI.Win.Model.QuarantineItem;

namespace GUI.Win.ViewModel
{
    public class QuarantineViewModel : ParentViewModel, INavigationProvider
    {
        /// <summary>
        /// Created on first access through the protected constructor, so the service callback
        /// subscriptions in that constructor happen once for that instance.
        /// </summary>
        public static QuarantineViewModel Instance => _instance ?? (_instance = new QuarantineViewModel());
        private static QuarantineViewModel _instance;
        
        public NavigationItemViewModel NavItemVm { get; }
        
        public ITranslatable RestoreButtonTitle { get; } = L._i("Restore files");
        public ITranslatable DeleteButtonTitle { get; } = L._i("Delete for good");
        public ICommand RestoreCommand { get; }
        public ICommand DeleteCommand { get; }
        public ITranslatable EmptyMessage { get; } = L._i("%1$s didn\u2019t detect any threats yet. But if it does, it\u2019ll be quarantined here until you decide what\u2019s next.", () => L.args(Loadable<Config>.Instance.BrandDisplayName));
        public ITranslatable InfoTooltip { get; } = L._i("Quarantined items can be concerning – %1$s may be unable to delete certain dangerous programs completely. We'll help you restore them if you think there's been a mistake. Just know that restoring an infected file could pose a threat to your computer.");
        public ITranslatable ColumnHeaderFile { get; } = L._i("File");
        public ITranslatable ColumnHeaderThreat { get; } = L._i("Threat");
        public ITranslatable ColumnHeaderDate { get; } = L._i("Quarantined on");

        /// <summary>
        /// Holds wrappers around the service items; each wrapper's PropertyChanged is hooked to
        /// Item_PropertyChanged while it is in the list.
        /// </summary>
        public ObservableCollection<QuarantineItem> Items { get; }
        
        /// <summary>
        /// Equality check keeps a reassignment of the same LightBoxInfo from raising a change.
        /// </summary>
        public LightBoxInfo CurrentLightBox
        {
            get => _currentLightbox;
            set
            {
                if (Equals(_currentLightbox, value)) { return; }
                _currentLightbox = value;
                OnPropertyChanged(nameof(CurrentLightBox));
            }
        }
        private LightBoxInfo _currentLightbox = LightBoxInfo.Empty();
        private bool _isLoading;
        /// <summary>
        /// HasData, IsEmpty, AreButtonsEnabled, Title and the combined flags are computed from
        /// this, so they are all re-announced whenever it changes.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value) { return; }
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                OnPropertyChanged(nameof(HasSelection));
                OnPropertyChanged(nameof(AllSelected));
                OnPropertyChanged(nameof(HasData));
                OnPropertyChanged(nameof(IsEmpty));
                OnPropertyChanged(nameof(AreButtonsEnabled));
                OnPropertyChanged(nameof(IsLoadingOrDeletingOrRestoring));
                OnPropertyChanged(nameof(Title));
            }
        }
        private bool _isRestoring;
        /// <summary>
        /// Raises its own name last, after the properties derived from it; IsDeleting below follows
        /// the same pattern.
        /// </summary>
        public bool IsRestoring
        {
            get => _isRestoring;
            set
            {
                if (_isRestoring == value) { return; }
                _isRestoring = value;
                OnPropertyChanged(nameof(HasData));
                OnPropertyChanged(nameof(IsEmpty));
                OnPropertyChanged(nameof(AreButtonsEnabled));
                OnPropertyChanged(nameof(IsLoadingOrDeletingOrRestoring));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(IsDeletingOrRestoring));
                OnPropertyChanged(nameof(IsRestoring));
            }
        }
        
        private bool _isDeleting;
        public bool IsDeleting
        {
            get => _isDeleting;
            set
            {
                if (_isDeleting == value) { return; }
                _isDeleting = value;
                OnPropertyChanged(nameof(HasData));
                OnPropertyChanged(nameof(IsEmpty));
                OnPropertyChanged(nameof(AreButtonsEnabled));
                OnPropertyChanged(nameof(IsLoadingOrDeletingOrRestoring));
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(IsDeletingOrRestoring));
                OnPropertyChanged(nameof(IsDeleting));
            }
        }
        
        private double _progressPercentage;
        /// <summary>
        /// Both the loading estimator and service progress events write here; every operation
        /// resets it to 0 at start, and restore and delete set it to 1 when finished.
        /// </summary>
        public double ProgressPercentage
        {
            get => _progressPercentage;
            set
            {
                if (_progressPercentage == value) { return; }
                _progressPercentage = value;
                OnPropertyChanged(nameof(ProgressPercentage));
            }
        }
        public bool IsDeletingOrRestoring => IsDeleting || IsRestoring;

        public bool IsLoadingOrDeletingOrRestoring => IsLoading || IsDeletingOrRestoring;

        /// <summary>
        /// HasData and IsEmpty are both false during any operation, so neither the list nor the
        /// empty message shows while busy.
        /// </summary>
        public bool HasData => !IsLoading && !IsDeletingOrRestoring && Items.Any();

        public bool IsEmpty => !IsLoading && !IsDeletingOrRestoring && Items.Count == 0;
        
        public bool HasSelection => Items.Any(a => a.Selected);
        
        public bool AreButtonsEnabled => HasSelection && !IsLoadingOrDeletingOrRestoring;
        
        /// <summary>
        /// With no items, All returns true, so this reads true and setting it to true changes
        /// nothing.
        /// </summary>
        public bool AllSelected
        {
            get => Items.All(a => a.Selected);
            set
            {
                if (AllSelected == value) { return; }
                // Applies the value to every item; each item's own change also reaches
                // Item_PropertyChanged.
                foreach (var item in Items) { item.Selected = value; }
                OnPropertyChanged(new [] { nameof(AllSelected), nameof(HasSelection), nameof(AreButtonsEnabled) });
                OnPropertyChanged(nameof(AllSelected));
            }
        }
        
        /// <summary>
        /// Checks run in priority order: if restoring and loading are both true, the restoring text
        /// wins; only when idle with items does it show the count, e.g. 3 items gives the form with
        /// 3.
        /// </summary>
        public ITranslatable Title
        {
            get
            {
                if (IsRestoring) { return L._i("We're restoring your quarantined files..."); }
                if (IsDeleting) { return L._i("We're deleting your quarantined files..."); }
                if (IsLoading) { return L._i("We're loading your quarantined files..."); }
                if (IsEmpty) { return L._i("Your quarantine is empty"); }
                return L._ip("Your quarantine", "Your quarantine (%1$d)", () => Items.Count, () => L.args(Items.Count));
            }
        }

        /// <summary>
        /// Built on first use of Value; InitText checks IsValueLoaded so a locale change doesn't
        /// create it early.
        /// </summary>
        private readonly LazyLoadDispatch<ConfirmList> _guiConfirm;
        private readonly SSProgressEstimator _loadingEstimator;
        private readonly RateLimiter _progressLimiter;

        /// <summary>
        /// Protected so other code goes through Instance rather than adding a second set of service
        /// subscriptions.
        /// </summary>
        protected QuarantineViewModel()
        {
            NavItemVm = new NavigationItemViewModel(SiteInfoConstants.QuarantineUrl, L._i("Quarantine"), L._i("40-60% of systems are already infected. %1$s found infected files - what's next?"),
                NavCategory.Security, true, "quarantined-threats.png");
            NavItemVm.View = new LazyUI(() => new View.Quarantine { DataContext = this });
            // Reloads each time the page is about to show, unless a load, restore or delete is
            // already running.
            NavItemVm.PreNavItemShown = () =>
            {
                if (IsLoadingOrDeletingOrRestoring) { return; }
                ReloadQuarantineItems();
            };
            // One ConfirmList is reused by Restore and Delete, which overwrite its texts, items
            // and confirm command each time.
            _guiConfirm = new LazyLoadDispatch<ConfirmList>(() => new ConfirmList
            {
                CancelButtonText = L._i("Cancel"),
                CancelCommand = new RelayCommand(CloseCurrentLightBox)
            });
            // Updates trigger a reload only while this page is the current view.
            AntivirusServiceCallbacks.Instance.QuarantineUpdated += OnQuarantineUpdated;
            AntivirusServiceCallbacks.Instance.QuarantineDeleteProgress += QuarantineProgress;
            AntivirusServiceCallbacks.Instance.QuarantineRestoreProgress += QuarantineProgress;
            // Assigned with = rather than +=, since the service expects a single path back from
            // this handler.
            AntivirusServiceCallbacks.Instance.QuarantineRemovableDriveItemRestore = QuarantineRemovableDriveRestore;
            AntivirusServiceCallbacks.Instance.QuarantineRestoreFailure += OnQuarantineFailure;

            RestoreCommand = new RelayCommand(Restore);
            DeleteCommand = new RelayCommand(Delete);
            _progressLimiter = new RateLimiter(100);
            _loadingEstimator = new SSProgressEstimator(new Utilizr.Util.ProgressEstimatorSegment(5000));
            // During loading, the estimator's percentage drives ProgressPercentage instead of
            // service events.
            _loadingEstimator.PercentChanged += (s, e) => { ProgressPercentage = _loadingEstimator.Percent; };
            Items = new ObservableCollection<QuarantineItem>();
            // Re-announces the text properties so bindings pick up the new locale.
            L.LocaleChanged += (s, e) => InitText();
        }

        private void OnQuarantineFailure(object sender, QuarantineRestoreFailureEventArgs args)
        {
            GUI.Win.Notifications.NotificationHelper.Instance.ShowQuarantineFail(args.FailureCount);
        }

        /// <summary>
        /// Raises change notifications for every text property, including Title, whose text depends
        /// on current state.
        /// </summary>
        private void InitText()
        {
            OnPropertyChanged(new []
            {
                nameof(RestoreButtonTitle),
                nameof(Title),
                nameof(DeleteButtonTitle),
                nameof(EmptyMessage),
                nameof(InfoTooltip),
                nameof(ColumnHeaderFile),
                nameof(ColumnHeaderThreat),
                nameof(ColumnHeaderDate)
            });
            // Skips the confirm dialog if it hasn't been built yet, since it will be built with
            // current text anyway.
            if (!_guiConfirm.IsValueLoaded) { return; }
            _guiConfirm.Value.InvalidateLocale();
        }
        
        private void OnQuarantineUpdated(object sender, EventArgs e) { ReloadQuarantineItems(true); }
        
        /// <summary>
        /// Delete and restore progress both arrive here and pass through _progressLimiter rather
        /// than being set directly.
        /// </summary>
        private void QuarantineProgress(object sender, QuarantineProgressEventArgs e)
        {
            _progressLimiter.ExecuteActionDrop(new Utilizr.Async.Action(() => {
                ProgressPercentage = e.Progress;
            }));
        }
        /// <summary>
        /// Returns the path the service should restore a removable-drive item to, either
        /// e.RestoreLocation or e.FailoverLocation.
        /// </summary>
        private string QuarantineRemovableDriveRestore(object sender, QuarantineRemovableDriveItemRestoreEventArgs e)
        {
            var rememberedOption = RemovableQuarantineRestoreConfirm.RememberedDriveOption(e.RestoreLocation);
            // A remembered answer avoids asking again: true picks the restore location, false the
            // failover one. Restore clears these memories before each new restore.
            if (rememberedOption != null)
            {
                return rememberedOption == true
                    ? e.RestoreLocation
                    : e.FailoverLocation;
            }
            // The dialog runs on the dispatcher while this method must return a value, so the
            // calling thread waits on this event until the dialog's callback stores chosenPath and
            // sets it.
            var done = new ManualResetEvent(false);
            string chosenPath = null;
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => {
                var confirmView = new RemovableQuarantineRestoreConfirm(e.RestoreLocation, e.FailoverLocation, (path) => {
                    CloseCurrentLightBox();
                    chosenPath = path;
                    done.Set();
                });
                CurrentLightBox = new LightBoxInfo(confirmView, false);
            });
            // The callback that sets done comes from the dialog, so this wait must not happen on
            // the dispatcher thread.
            done.WaitOne();
            return chosenPath;
        }
        private void CloseCurrentLightBox(string selection)
        {
            if (CurrentLightBox == null) { return; }
            CurrentLightBox.Show = false;
        }
        /// <summary>
        /// With onlyReloadIfViewingNow true, nothing happens unless the quarantine page is the
        /// current view.
        /// </summary>
        public void ReloadQuarantineItems(bool onlyReloadIfViewingNow = false)
        {
            if (onlyReloadIfViewingNow && MainWindowViewModel.Instance.CurrentView != NavItemVm)
            {
                Log.Info(LogCat, "Not pre-reloading as we're not shown now.");
                return;
            }
            // The check and set of IsLoading happen under the lock so two concurrent calls can't
            // both start a load; the second simply returns.
            lock (this)
            {
                if (IsLoading) { return; }
                ProgressPercentage = 0;
                IsLoading = true;
                _loadingEstimator.Start();
            }
            // Selected ids are captured before clearing so the same items are selected again after
            // the reload.
            var preservedSelection = Items.Where(a => a.Selected).Select(a => a.Item.Id).ToList();
            // Unhooks the old wrappers so they stop raising selection notifications once removed.
            foreach (var i in Items) { i.PropertyChanged -= Item_PropertyChanged; }
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, Items.Clear);
            
            try
            {
                // The first delegate fetches items and adds them on the dispatcher; the second
                // ends the load by finishing the estimator, clearing IsLoading and refreshing text
                // so Title shows the new count.
                IpcClients.Invoke<IAntivirusService>(av =>
                {
                    var qItems = av.Wrapper().GetQuarantineItems();
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () => {
                        foreach (var i in qItems)
                        {
                            var itemVm = new QuarantineItem(i);
                            // Items whose id was selected before the reload come back selected;
                            // new ids start unselected.
                            itemVm.Selected = preservedSelection.Contains(i.Id);
                            itemVm.PropertyChanged += Item_PropertyChanged;
                            Items.Add(itemVm);
                        }
                    });
                }, ar =>
                {
                    _loadingEstimator.FinishedWithAnimation();
                    IsLoading = false;
                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, InitText);
                });
            }
            catch (Exception e)
            {
                // Reached when Invoke itself throws; the load is marked finished here so IsLoading
                // doesn't stay true and block later reloads.
                _loadingEstimator.Finished(true);
                IsLoading = false;
                Log.Exception(LogCat, e, "Error getting quarantined items");
            }
        }
        /// <summary>
        /// Only Selected changes matter, since they drive AllSelected, HasSelection and the button
        /// state.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(QuarantineItem.Selected))
            {
                OnPropertyChanged(new []
                {
                    nameof(AllSelected),
                    nameof(HasSelection),
                    nameof(AreButtonsEnabled)
                });
            }
        }
        /// <summary>
        /// Bound to RestoreCommand; it only fills and shows the confirmation, and the actual
        /// restore runs from the confirm command.
        /// </summary>
        private void Restore(object paramter = null)
        {
            if (!HasSelection) { return; }
            // The selection is copied now, so changing checkboxes while the dialog is open doesn't
            // change what gets restored.
            var toRestore = Items.Where(a => a.Selected).Select(a => a.Item).ToList();
            // Clears drive choices remembered from an earlier restore so this run asks again.
            RemovableQuarantineRestoreConfirm.ClearRememberedDrives();
            _guiConfirm.Value.HeaderText = L._i("Restore files");
            _guiConfirm.Value.SubheaderText = L._ip("Only restore files if you think you've got nothing to worry about.", "You're restoring %1$s items", () => toRestore.Count, () => L.args(toRestore.Count));
            _guiConfirm.Value.MessageText = L._i("These files will be restored to their previous locations on your computer:%1$s%1$sAre you sure you want to do this?", () => L.args(Environment.NewLine));
            _guiConfirm.Value.ConfirmButtonText = L._i("Restore now");
            // Passing the List resolves to the Restore overload below, not this object one, so
            // confirming starts the IPC call.
            _guiConfirm.Value.ConfirmCommand = new RelayCommand(o =>
            {
                CloseCurrentLightBox();
                Restore(toRestore);
            });
            // The dialog lists the original paths sorted alphabetically.
            _guiConfirm.Value.ConfirmItems = toRestore
                .Select(p => new ConfirmItem { DisplayText = p.OriginalPath })
                .OrderBy(p => p.DisplayText)
                .ToList();
            CurrentLightBox = new LightBoxInfo(_guiConfirm.Value);
        }
        /// <summary>
        /// The IsRestoring guard under the lock ignores a second confirm while a restore is
        /// running.
        /// </summary>
        private void Restore(List<JalleLix.QuarantineItem> toRestore)
        {
            lock (this)
            {
                if (IsRestoring) { return; }
                ProgressPercentage = 0;
                IsRestoring = true;
            }
            try
            {
                // The service is given the items and the user's desktop path; removable-drive
                // items may also trigger QuarantineRemovableDriveRestore during this call.
                IpcClients.Invoke<IAntivirusService>(av =>
                {
                    // Errors from the service call are logged here, inside the first delegate.
                    try
                    {
                        av.Wrapper().RestoreQuarantineItems(toRestore, Util.UserEnvironment.UserDesktopPath);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e, "Error restoring quarantined items");
                    }
                }, ar => {
                    // Completion ends the operation; the list itself is reloaded separately when
                    // the service raises QuarantineUpdated.
                    ProgressPercentage = 1;
                    IsRestoring = false;
                    Log.Info(LogCat, "Restore complete..");
                });
            }
            catch (Exception e)
            {
                // Same reset as the completion delegate, for the case where Invoke throws before
                // it runs.
                ProgressPercentage = 1;
                IsRestoring = false;
                Log.Exception(LogCat, e, "Error restoring quarantined items");
            }
        }
        /// <summary>
        /// Mirrors Restore(object): it snapshots the selection, fills the shared dialog and defers
        /// the real delete to the confirm command.
        /// </summary>
        private void Delete(object paramter = null)
        {
            if (!HasSelection) { return; }
            var toDelete = Items.Where(a => a.Selected).Select(a => a.Item).ToList();
            _guiConfirm.Value.HeaderText = L._i("Delete items for good");
            _guiConfirm.Value.SubheaderText = L._ip("Only restore files if you think you've got nothing to worry about.", "You're restoring %1$s items", () => toDelete.Count, () => L.args(toDelete.Count));
            _guiConfirm.Value.MessageText = L._i("Permanently deleted items will be gone for good. That means you won't be able to restore them later if you continue with this action.");
            _guiConfirm.Value.ConfirmButtonText = L._i("Delete");
            _guiConfirm.Value.ConfirmCommand = new RelayCommand(o =>
            {
                CloseCurrentLightBox();
                Delete(toDelete);
            });
            _guiConfirm.Value.ConfirmItems = toDelete
                .Select(p => new ConfirmItem { DisplayText = p.OriginalPath })
                .OrderBy(p => p.DisplayText)
                .ToList();
            CurrentLightBox = new LightBoxInfo(_guiConfirm.Value);
        }
        /// <summary>
        /// Uses IsDeleting as its own guard, separate from IsRestoring.
        /// </summary>
        private void Delete(List<JalleLix.QuarantineItem> toDelete)
        {
            lock (this)
            {
                if (IsDeleting) { return; }
                ProgressPercentage = 0;
                IsDeleting = true;
            }
            try
            {
                // Errors from the service call are logged inside, and the second delegate clears
                // IsDeleting and sets progress to 1.
                IpcClients.Invoke<IAntivirusService>(av =>
                {
                    try
                    {
                        av.Wrapper().DeleteQuarantineItems(toDelete);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e, "Error deleting quarantine item");
                    }
                }, ar => {
                    ProgressPercentage = 1;
                    IsDeleting = false;
                    Log.Info(LogCat, "Delete complete..");
                });
            }
            catch (Exception e)
            {
                ProgressPercentage = 1;
                IsDeleting = false;
                Log.Exception(LogCat, e, "Error deleting quarantine item");
            }
        }
        /// <summary>
        /// Hides the current lightbox rather than clearing it, so CurrentLightBox keeps its last
        /// value until another is assigned.
        /// </summary>
        private void CloseCurrentLightBox(object parameter = null)
        {
            if (CurrentLightBox == null) { return; }
            CurrentLightBox.Show = false;
        }
    }
}
