/*
 * Presents junk-file scan results as a collapsible smart scan section, with the same header,
 * intro, view and progress members as the duplicates section plus column headers, the junk group
 * list and a show-files command. Data comes from the JunkCleanerViewModel singleton: Items and the
 * clean-progress data points are its own collection instances, JunkBytes is read from it on every
 * access, and its progress event feeds InlineWorkingProgressPercent until Dispose unsubscribes.
 * Unlike the duplicates section, the button cleans in place: Clear flags the singleton and calls
 * DeleteSelected, routing any warning to the smart scan results view model. ShowFiles opens a
 * per-group lightbox there, using that view model's close command as the back action.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using GetText;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Extensions;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using Engine.Win;
using GUI.Win.Model;
using GUI.Win.View.SmartScan;
using Utilzr.WPF.Model;

namespace GUI.Win.ViewModel.SmartScan
{
    public class JunkResultsViewModel : ParentViewModel, ISmartScanActionableResultsViewModel
    {
        #region Members

        private string _introText;
        private string _noResultsText;
        private bool _isExpanded;
        private InlineView _currentView;
        private double _inlineWorkingProgressPercent;

        #endregion

        #region Properties

        /// <summary>
        /// Constant per section; the duplicates section uses 6.
        /// </summary>
        public int Index { get; } = 3;

        public GetText.ITranslatable ExpanderHeaderText
        {
            get
            {
                // JunkBytes is formatted into a readable size string each time the lambda runs, so
                // the header follows the singleton's current total after a re-notification.
                return L._i(S.String_JunkToRemove, () => L.args(Utilizr.Conversion.ByteConverter.ToBytesString(JunkBytes)));
            }
        }

        public GetText.ITranslatable ButtonText
        {
            get
            {
                // Complete and Error share the Done label, matching ShowCompleteView.
                if (CurrentView == InlineView.Complete || CurrentView == InlineView.Error) return L._i(S.String_Done);
                return L._i(S.String_RemoveJunk);
            }
        }

        public string ExpanderHeaderIcon { get; } = "junk";

        public bool HasSeparator { get; }

        public string IntroText
        {
            get => _introText;
            set
            {
                // Skips the notification when the text is unchanged.
                if (string.Equals(_introText, value)) return;
                _introText = value;
                OnPropertyChanged(nameof(IntroText));
            }
        }

        public string NoResultsText
        {
            get => _noResultsText;
            set
            {
                if (string.Equals(_noResultsText, value)) return;
                _noResultsText = value;
                OnPropertyChanged(nameof(NoResultsText));
            }
        }

        public string NoResultsTextInfoTip { get; }

        public LazyUI View { get; }

        public LazyUI ResultsView { get; }

        public LazyUI CompleteView { get; }

        public LazyUI ErrorView { get; }

        public ExpanderTextForeground ExpanderTextForeground { get; }

        /// <summary>
        /// Created once at construction; InitText raises their names so bindings read them again
        /// after a language change.
        /// </summary>
        public ITranslatable CategoryColumnHeader { get; } = L._i(S.Common_Category);
        public ITranslatable FilesColumnHeader { get; } = L._i(S.Common_Files);
        public ITranslatable SpaceColumnHeader { get; } = L._i(S.Common_Space);
        public ITranslatable RemoveColumnHeader { get; } = L._i(S.Common_CategoryHeaderRemove);

        /// <summary>
        /// Same instance as the singleton's Items, so group changes made there show up here
        /// directly.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<JunkShredderGroup> Items { get; }

        public long JunkBytes
        {
            get
            {
                return JunkCleanerViewModel.Instance.TotalFilesBytes;
            }
        }

        public bool HasResults
        {
            get
            {
                // Depends only on the byte total: groups that add up to 0 bytes still count as no
                // results.
                return JunkBytes > 0;
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Tracks only the false-to-true transition; notification and IsExpandedInvalidated
                // still fire on every set.
                if (value && !_isExpanded)
                {
                    AppCenterHelper.TrackEvent(S.String_Junk_Expanded, null, AccountTypeFilter.Both);
                }
                _isExpanded = value;

                OnPropertyChanged(nameof(IsExpanded));
                OnIsExpandedInvalidated();
            }
        }

        public InlineView CurrentView
        {
            get => _currentView;
            set
            {
                if (_currentView == value) return;
                _currentView = value;
                // The Show flags and ButtonText derive from CurrentView and must be re-notified;
                // ShowErrorView is constant and is not.
                OnPropertyChanged(nameof(CurrentView));
                OnPropertyChanged(nameof(ShowResultsView));
                OnPropertyChanged(nameof(ShowWorkingView));
                OnPropertyChanged(nameof(ShowCompleteView));
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        /// <summary>
        /// Set explicitly to Blue, whereas the duplicates section leaves the default value.
        /// </summary>
        public InlineViewButtonColour ButtonColour { get; } = InlineViewButtonColour.Blue;

        public bool ShowResultsView { get => CurrentView == InlineView.Results; }

        public bool ShowWorkingView { get => CurrentView == InlineView.Working; }

        public bool ShowCompleteView { get => CurrentView == InlineView.Complete || CurrentView == InlineView.Error; }

        /// <summary>
        /// Always false; the Error state is displayed through the complete panel.
        /// </summary>
        public bool ShowErrorView { get => false; }

        public double InlineWorkingProgressPercent
        {
            get => _inlineWorkingProgressPercent;
            set
            {
                if (_inlineWorkingProgressPercent == value) return;
                _inlineWorkingProgressPercent = value;
                OnPropertyChanged(nameof(InlineWorkingProgressPercent));
            }
        }

        public ICommand ButtonCommand { get; }

        public ICommand ShowFilesCommand { get; }

        private System.Collections.ObjectModel.ObservableCollection<DataPointInfo> _inlineCompleteDataPoints;
        public System.Collections.ObjectModel.ObservableCollection<DataPointInfo> InlineCompleteDataPoints
        {
            get => _inlineCompleteDataPoints; 
            set 
            {
                // Assigning the same collection again raises nothing.
                if (object.Equals(InlineCompleteDataPoints, value)) return;
                _inlineCompleteDataPoints = value;
                OnPropertyChanged(nameof(InlineCompleteDataPoints));
            } 
        }

        #endregion

        #region Events

        public event EventHandler IsExpandedInvalidated;

        #endregion

        #region Constructor

        public JunkResultsViewModel()
        {
            // Shares the singleton's collection instance rather than a copy.
            InlineCompleteDataPoints = JunkCleanerViewModel.Instance.CleanProgressDataPoints;
            // Removed again in Dispose.
            JunkCleanerViewModel.Instance.ProgressPercentChanged += JunkCleanerViewModel_ProgressPercentChanged;
            View = new LazyUI(() => new InlineActionableContainer());
            ResultsView = new LazyUI(() => new View.SmartScan.JunkResults());
            CompleteView = new LazyUI(() => new DataPointsComplete());

            ButtonCommand = new RelayCommand(Clear);
            // Bound per row; the row's group arrives as the command parameter.
            ShowFilesCommand = new RelayCommand(ShowFiles);

            Items = JunkCleanerViewModel.Instance.Items;

            InitText();
        }
        #endregion

        #region Methods
        
        private void JunkCleanerViewModel_ProgressPercentChanged(object sender, PercentEventArgs e)
        {
            InlineWorkingProgressPercent = e.Percent;
        }

        public void InitText()
        {
            IntroText = L._(S.JunkCleaner_Intro);
            NoResultsText = L._(S.JunkCleaner_NoOptions);
            // Every computed header and the button label are re-raised so bindings pick up the new
            // language.
            OnPropertyChanged(nameof(ExpanderHeaderText), nameof(CategoryColumnHeader), nameof(FilesColumnHeader), nameof(SpaceColumnHeader), nameof(RemoveColumnHeader), nameof(ButtonText));

            // The null check covers a singleton that supplied no clean-progress collection.
            InlineCompleteDataPoints?.ForEach(p => p.InvalidateLocale());
        }

        private void Clear(object parameter = null)
        {
            // Set before DeleteSelected so the flag is already in place when deletion starts.
            JunkCleanerViewModel.Instance.CleaningViaSmartScanResults = true;
            JunkCleanerViewModel.Instance.DeleteSelected(message =>
            {
                // With no results view model present, the warning message is dropped.
                SmartScanViewModel.Instance.ResultsViewModel?.ShowWarning(message);
            }, true);

            AppCenterHelper.TrackEvent(S.String_Junk_Clear, null, AccountTypeFilter.Both);
        }

        private void ShowFiles(object parameter = null)
        {
            // Anything other than a JunkShredderGroup, including null, is ignored.
            if (!(parameter is JunkShredderGroup group)) return;

            var backCommand = SmartScanViewModel.Instance.ResultsViewModel.CloseLightBoxCommand;
            var lightbox = JunkCleanerViewModel.Instance.GetShowFiles(group, backCommand);
            // A null lightbox leaves any lightbox already shown unchanged.
            if(lightbox == null)
            {
                return;
            }

            SmartScanViewModel.Instance.ResultsViewModel.CurrentLightBox = lightbox;
        }

        public void Dispose()
        {
            JunkCleanerViewModel.Instance.ProgressPercentChanged -= JunkCleanerViewModel_ProgressPercentChanged;
        }

        protected virtual void OnIsExpandedInvalidated()
        {
            // Raised after every IsExpanded assignment.
            IsExpandedInvalidated?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
