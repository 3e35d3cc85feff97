/*
 * Backs the unlocked password vault list. It copies vault entries from PwdManager into an
 * observable collection, which a sorted and filterable ListCollectionView wraps. It exposes
 * commands that each act on the single list item passed as the command parameter. Entry actions
 * mostly open a dialog by assigning PasswordVaultVm.CurrentLightBox, so the parent view model
 * decides how dialogs appear. ReloadAll fetches entries off the UI thread and swaps them in on the
 * dispatcher, while AddEntry and RemoveEntry edit the collection in place.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GetText;
using GUI.Win.Model;
using GUI.Win.View.PasswordManager.LightboxContent;
using GUI.Win.ViewModel.Settings;
using PWM;
using Utilizr;
using Utilizr.Async;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Extensions;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Texts = GUI.Win.Strings.ViewModels.PasswordVaultListViewModel;
using SecureStringEx = Utilizr.SecureStringEx;

namespace GUI.Win.ViewModel
{
    public class PasswordVaultListViewModel : ParentViewModel
    {
        /// <summary>
        /// Current search text, where null or empty means no filter; the filter predicate reads it
        /// each time the view evaluates an item.
        /// </summary>
        private string _searchTerm;
        public PasswordVaultViewModel PasswordVaultVm { get; }

        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                if (_searchTerm == value) return;
                // Equal values have already returned, so this is false only when moving between
                // null and the empty string, e.g. null to "", and that switch leaves the Filter
                // untouched. Typing "ab" after "a" still reassigns the Filter, which makes the
                // view run the predicate over every entry again.
                var wasSearching = !_searchTerm.IsNullOrEmpty() || !value.IsNullOrEmpty();
                _searchTerm = value;

                if (wasSearching)
                {
                    // we used to check if searching and then reapply
                    // the filter in that case, however switching between
                    // locked/unlocked triggered this, triggering a crash
                    PasswordEntriesCollection.Filter = _searchTerm.IsNullOrEmpty() ? null : _searchPredicate;
                }
                OnPropertyChanged(nameof(SearchTerm));
            }
        }

        /// <summary>
        /// Source list for the view below; all edits go through it, while the view only sorts and
        /// filters it.
        /// </summary>
        public ObservableCollection<PasswordListItem> PasswordEntries { get; }

        public ListCollectionView PasswordEntriesCollection { get; }

        public ICommand LockCommand { get; }
        public ICommand ClearSearchCommand { get; }

        public ICommand AddCommand { get; }
        public ICommand ChangeMasterPwdCommand { get; }

        public ICommand SettingsCommand { get; }

        public ICommand EntryNavigateCommand { get; }
        public ICommand EntryViewCommand { get; }
        public ICommand EntryCopyUsernameCommand { get; }
        public ICommand EntryCopyPasswordCommand { get; }

        public ICommand EntryEditCommand { get; }
        public ICommand EntryDeleteCommand { get; }
        /// <summary>
        /// Held as one delegate instance so the SearchTerm setter always assigns the same predicate
        /// object as the Filter.
        /// </summary>
        private readonly Predicate<object> _searchPredicate;

        public bool PreventFavIcons { get; } = Platform.IsWin8Variant;

        public ITranslatable SearchWatermarkText { get; } = Texts.SearchPasswordsWatermark;
        public ITranslatable UnlockedLabel { get; } = Texts.UnlockedLabel;
        public ITranslatable LockButtonText { get; } = Texts.LockPasswordVaultButtonText;
        public ITranslatable ViewToolTip { get; } = Texts.ShowPasswordButtonToolTip;
        public ITranslatable CopyToolTip { get; } = Texts.CopyPasswordButtonToolTip;
        public ITranslatable EditToolTip { get; } = Texts.EditEntryButtonToolTip;
        public ITranslatable DeleteToolTip { get; } = Texts.DeleteEntryButtonToolTip;
        public ITranslatable AddToolTip { get; } = Texts.AddEntryButtonToolTip;
        public ITranslatable ChangeMasterPasswordToolTip { get; } = Texts.ChangeMasterPasswordButtonToolTip;
        public ITranslatable SettingsToolTip { get; } = Texts.SettingsButtonToolTip;
        public ITranslatable HelpToolTip { get; } = Texts.HelpButtonToolTip;

        public PasswordVaultListViewModel(PasswordVaultViewModel vm)
        {
            PasswordVaultVm = vm;
            PasswordEntries = new ObservableCollection<PasswordListItem>();
            PasswordEntriesCollection = new ListCollectionView(PasswordEntries);
            // nameof yields only the last identifier, "Title", so that is the property path the
            // view sorts on, ascending.
            PasswordEntriesCollection.SortDescriptions.Add(new SortDescription(nameof(PasswordListItem.PwdEntry.Title), ListSortDirection.Ascending));
            LockCommand = new RelayCommand(LockVault);
            ClearSearchCommand = new RelayCommand(ClearSearch);
            AddCommand = new RelayCommand(CreateNewEntry);
            ChangeMasterPwdCommand = new RelayCommand(ChangeMasterPassword);
            SettingsCommand = new RelayCommand(ShowPwdVaultSettings);

            EntryNavigateCommand = new RelayCommand(NavigateToEntrySite);
            EntryViewCommand = new RelayCommand(ViewEntryPassword);
            EntryCopyUsernameCommand = new RelayCommand(CopyUsernameToClipboard);
            EntryCopyPasswordCommand = new RelayCommand(CopyEntryPasswordToClipboard);
            EntryEditCommand = new RelayCommand(EditEntry);
            EntryDeleteCommand = new RelayCommand(DeleteEntry);
            _searchPredicate = PredicateFunc_SearchFilter;
            // Each locale change re-raises the text properties, so bindings read the translated
            // strings again.
            GetText.L.LocaleChanged += (s, e) => InitText();
        }

        private void InitText()
        {
            OnPropertyChanged(nameof(UnlockedLabel),
                nameof(SearchWatermarkText),
                nameof(LockButtonText),
                nameof(ViewToolTip),
                nameof(CopyToolTip),
                nameof(EditToolTip),
                nameof(DeleteToolTip),
                nameof(AddToolTip),
                nameof(ChangeMasterPasswordToolTip),
                nameof(SettingsToolTip),
                nameof(HelpToolTip));
            // List items carry their own translated text, so each one is told to refresh as well.
            PasswordEntries.ForEach(p => p.InvalidateLocale());
        }

        private void LockVault(object parameter = null) => PwdManager.Lock();

        /// <summary>
        /// Setting null goes through the SearchTerm setter, which removes the Filter from the view.
        /// </summary>
        private void ClearSearch(object parameter = null) => SearchTerm = null;

        /// <summary>
        /// A fresh entry from PwdManager opens in the same dialog used for editing, with isEditing
        /// set to false.
        /// </summary>
        private void CreateNewEntry(object paramter = null) =>
            ShowAddEditLightBox(PwdManager.CreateNewEntry(), isEditing: false);

        private void ChangeMasterPassword(object paramter = null)
        {
            var content = new ChangePasswordView(new PasswordVaultChangeMasterPassword(PasswordVaultVm));
            PasswordVaultVm.CurrentLightBox = new LightBoxInfo(content);
        }

        private void ShowPwdVaultSettings(object paramter = null) =>
            MainWindowViewModel.Instance.ShowSettingsPage(PasswordVaultSettingsViewModel.Instance);

        /// <summary>
        /// Opens the entry's address in the default browser through shell execute; a parameter that
        /// is not a list item is ignored.
        /// </summary>
        internal void NavigateToEntrySite(object parameter = null)
        {
            var entry = parameter as PasswordListItem;
            if (entry is null) return;
            string launchUrl = null;
            try
            {
                launchUrl = entry.PwdEntry.Url;
                const string protocol = "http";
                const string protocolSecure = protocol + "s";
                const string wwwSubdomain = "www";
                // Any address starting with "http" passes unchanged, which also covers "https";
                // anything else gets a scheme, plus a www prefix unless it already has one.
                if (!launchUrl.StartsWith(protocol, StringComparison.OrdinalIgnoreCase) &&
                    !launchUrl.StartsWith(protocolSecure, StringComparison.OrdinalIgnoreCase))
                {
                    launchUrl = launchUrl.TrimStart('.');
                    launchUrl = launchUrl.StartsWith(wwwSubdomain + ".", StringComparison.OrdinalIgnoreCase)
                        ? $"{protocol}://" + launchUrl
                        : $"{protocol}://{wwwSubdomain}." + launchUrl;
                }
                Process.Start(new ProcessStartInfo(launchUrl) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                // Any failure ends here and is logged with the address as far as it was built,
                // including a null Url failing in StartsWith.
                Log.Exception(LogCat, e, Texts.CouldNotOpenUrl + launchUrl);
            }
        }

        private void ViewEntryPassword(object paramter = null)
        {
            var entry = paramter as PasswordListItem;
            if (entry is null) return;
            // Only flips the item's flag, so repeated presses alternate between showing and
            // hiding.
            entry.IsPasswordShown = !entry.IsPasswordShown;
        }

        internal void CopyUsernameToClipboard(object parameter = null)
        {
            var entry = parameter as PasswordListItem;
            if (entry is null) return;
            System.Windows.Clipboard.SetDataObject(entry.PwdEntry.Username);
        }

        internal void CopyEntryPasswordToClipboard(object parameter = null)
        {
            var entry = parameter as PasswordListItem;
            if (entry is null) return;
            // The SecureString from PwdManager is disposed when the block ends, after the
            // clipboard has received its plain-text copy.
            using (System.Security.SecureString secure = PwdManager.GetPasswordForEntry(entry.PwdEntry))
            {
                System.Windows.Clipboard.SetDataObject(SecureStringEx.ToUnsecureString(secure));
            }
        }

        internal void EditEntry(object parameter = null)
        {
            var entry = parameter as PasswordListItem;
            if (entry is null) return;
            ShowAddEditLightBox(entry.PwdEntry, isEditing: true);
        }

        private void ShowAddEditLightBox(PwdEntry entry, bool isEditing)
        {
            // Add and edit share this dialog, and isEditing tells the dialog view model which mode
            // it runs in.
            var content = new AddEditView(new PasswordVaultAddEditViewModel(PasswordVaultVm, entry, isEditing));
            PasswordVaultVm.CurrentLightBox = new LightBoxInfo(content);
        }

        internal void DeleteEntry(object paramter = null)
        {
            var item = paramter as PasswordListItem;
            if (item is null) return;
            // The delete dialog gets the whole list item plus the PreventFavIcons flag, and it is
            // attached through DataContext rather than a constructor argument.
            var vm = new PasswordVaultDeleteViewModel(PasswordVaultVm, item, PreventFavIcons);
            var content = new DeleteView { DataContext = vm };
            PasswordVaultVm.CurrentLightBox = new LightBoxInfo(content);
        }

        public void ReloadAll()
        {
            // Entries are read and wrapped in list items on a background task. The collection is
            // then replaced on the application dispatcher, so the bound view only sees changes on
            // that thread.
            AsyncHelper.BeginExecute(() =>
            {
                var entries = PwdManager.All().Select(p => new PasswordListItem(p)).ToList();
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                {
                    lock (PasswordEntries)
                    {
                        // Clear followed by AddRange replaces the whole list, so items added
                        // earlier through AddEntry are dropped and rebuilt from what PwdManager
                        // returns.
                        PasswordEntries.Clear();
                        PasswordEntries.AddRange(entries);
                    }
                });
            });
        }

        public void ClearAll()
        {
            lock (PasswordEntries)
            {
                // The clear itself runs on the dispatcher, as it does in ReloadAll.
                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, PasswordEntries.Clear);
            }
        }

        public void AddEntry(PwdEntry entry)
        {
            lock (PasswordEntries)
            {
                // Skips an entry already wrapped by an item, compared with ==, so a repeated add
                // does not show the entry twice.
                if (!PasswordEntries.Any(p => p.PwdEntry == entry)) PasswordEntries.Add(new PasswordListItem(entry));
            }
        }

        public void RemoveEntry(PasswordListItem item)
        {
            lock (PasswordEntries)
            {
                // Looks the item up with ==, and when nothing matches the list is left unchanged.
                var itemToRemove = PasswordEntries.FirstOrDefault(p => p == item);
                if (itemToRemove is null) return;
                PasswordEntries.Remove(itemToRemove);
            }
        }

        /// <summary>
        /// Filter used while a search term is set. It matches when the lower-cased term occurs in
        /// the Title, Url or Username, so "Mail" matches the title "Gmail". Title is read without a
        /// null check, while a null Url or Username counts as no match through the == true
        /// comparison.
        /// </summary>
        private bool PredicateFunc_SearchFilter(object obj)
        {
            if (_searchTerm.IsNullOrEmpty()) return true;
            // This is a direct cast, so only a null object reaches the false return below.
            var passwordListItem = (PasswordListItem) obj;
            if (passwordListItem is null) return false;
            var pwdEntry = passwordListItem.PwdEntry;
            var searchTerm = _searchTerm.ToLowerInvariant();

            if (pwdEntry.Title.ToLowerInvariant().Contains(searchTerm)) return true;

            if (pwdEntry.Url?.ToLowerInvariant()?.Contains(searchTerm) == true) return true;

            if (pwdEntry.Username?.ToLowerInvariant()?.Contains(searchTerm) == true) return true;

            return false;
        }
    }
}
