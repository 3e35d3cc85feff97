/*
 * Holds the lists of file and folder paths excluded from duplicate detection for a settings page,
 * backed by the shared settings store. A singleton created on first access builds its view lazily.
 * LoadState copies the stored exclusions into two observable collections and sets StateLoaded. All
 * four commands run the same save routine, which writes both collections back to the settings and
 * raises SaveState. The commands do not add or remove entries themselves, so the collections must
 * already be changed before a command runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GetText;
using SharedDesktop;
using Utilizr;
using Utilizr.Extensions;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using GUI.Win.View.Settings;

namespace GUI.Win.ViewModel.Settings
{
    public class DuplicatesSettingsViewModel : ParentViewModel, ISettingsMenuViewModel
    {
        #region Singleton instance
        private static DuplicatesSettingsViewModel _instance;
        public static DuplicatesSettingsViewModel Instance
        {
            // The instance is created on first access. The constructor is protected, so subclasses
            // can be built but outside code goes through this property.
            get { return _instance ?? (_instance = new DuplicatesSettingsViewModel()); }
        }
        #endregion
        
        #region Events
        public event EventHandler SaveState;
        #endregion

        #region Public Properties
        public LazyUI View { get; }
        public bool StateLoaded
        {
            get => stateLoaded;
            private set
            {
                // Raises a change notification only when the value actually flips.
                if (stateLoaded == value) return;
                stateLoaded = value;
                OnPropertyChanged(nameof(StateLoaded));
            }
        }
        public bool IpcRequired { get; }
        public string MenuIcon { get; } = "Images/Icon_Duplicates_v3_Settings.png";
        public ITranslatable MenuTitle { get; } = L._i("Duplicates");
        public ITranslatable TipMessage { get; } = L._i("Drag files or folders here to ignore them, even when they are duplicates of found malware. The full path to these files or folders are saved to the client.config.xml file and is never reported to Bitdefender.");
        public ITranslatable NoExcludedFoldersText { get; } = L._i("No excluded folders");
        public ITranslatable NoExcludedFilesText { get; } = L._i("No excluded files");
        public ITranslatable AddFoldersText { get; } = L._i("Drag folders to start excluding.");
        public ITranslatable AddFilesText { get; } = L._i("Drag and drop files to start excluding.");
        public ICommand AddFileCommand { get; }
        public ICommand AddFolderCommand { get; }
        public ICommand RemoveFolderCommand { get; }
        public ICommand RemoveFileCommand { get; }
        public ObservableCollection<string> ExcludedFolders
        {
            get => excludedFolders;
            set
            {
                // ObservableCollection does not override Equals, so this compares references.
                // Assigning the same instance is a no-op, and replacing it notifies bindings of
                // the new collection.
                if (Equals(ExcludedFolders, value)) return;
                excludedFolders = value;
                OnPropertyChanged(nameof(ExcludedFolders));
            }
        }
        public ObservableCollection<string> ExcludedFiles
        {
            get => excludedFiles;
            set
            {
                if (Equals(ExcludedFiles, value)) return;
                excludedFiles = value;
                OnPropertyChanged(nameof(ExcludedFiles));
            }
        }
        #endregion

        #region Constructor
        protected DuplicatesSettingsViewModel()
        {
            // The view is only constructed when LazyUI first needs it, not when the view model is
            // built.
            View = new LazyUI(() => new DuplicatesSettings());

            ExcludedFiles = new ObservableCollection<string>();
            ExcludedFolders = new ObservableCollection<string>();
            // Add and remove share one handler because the view is expected to have already edited
            // the collections. The command only persists the result.
            AddFileCommand = new RelayCommand(SaveChanges);
            AddFolderCommand = new RelayCommand(SaveChanges);
            RemoveFileCommand = new RelayCommand(SaveChanges);
            RemoveFolderCommand = new RelayCommand(SaveChanges);
        }
        #endregion

        #region Public Methods
        public void InitText()
        {
            // Raises change notifications for the translatable texts so bound elements re-read
            // their current translations.
            OnPropertyChanged(nameof(NoExcludedFoldersText), nameof(NoExcludedFilesText), nameof(AddFoldersText), nameof(AddFilesText), nameof(TipMessage), nameof(MenuTitle));
        }
        public void LoadState()
        {
            // The stored entries are appended to whatever the collections already hold, and
            // nothing is cleared first.
            ExcludedFiles.AddRange(Loadable<SharedDesktop.Settings>.Instance.GetExcludedDuplicateFiles());
            ExcludedFolders.AddRange(Loadable<SharedDesktop.Settings>.Instance.GetExcludedDuplicateFolders());
            StateLoaded = true;
        }
        #endregion

        #region Private Methods
         /// <summary>
         /// The command parameter is ignored. Both lists are always written, even when only one of
         /// them changed.
         /// </summary>
         private void SaveChanges(object parameter = null)
        {
            Loadable<SharedDesktop.Settings>.Instance.SetExcludedDuplicateFiles(ExcludedFiles);
            Loadable<SharedDesktop.Settings>.Instance.SetExcludedDuplicateFolders(ExcludedFolders);

            // Raised after both settings are written, so handlers see the updated values.
            OnSaveState();
        }
        #endregion

        #region Event Handlers
        protected virtual void OnSaveState()
        {
            SaveState?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Backing Fields
        private bool stateLoaded;
        private ObservableCollection<string> excludedFolders;
        private ObservableCollection<string> excludedFiles;
        #endregion
    }
}
