/*
 * Presents the duplicate-file scan results as one collapsible section of the smart scan results,
 * exposing header text, intro text, lazily built views and progress for binding. Every figure and
 * data point collection is read from the shared DuplicatesViewModel singleton, and that
 * singleton's progress event is mirrored into InlineWorkingProgressPercent. CurrentView picks the
 * inline panel; changing it re-notifies the derived Show flags and ButtonText. The button does not
 * clean here: Manage flags the singleton and switches the main window to the duplicates page.
 * Until Dispose runs, the singleton's event keeps a reference to this instance.
 */
using System;
using System.Windows.Input;
using GetText;
using Utilizr.Extensions;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using Engine.Win;
using GUI.Win.Model;
using GUI.Win.View.SmartScan;

namespace GUI.Win.ViewModel.SmartScan
{
    public class DuplicateResultsViewModel : ParentViewModel, ISmartScanActionableResultsViewModel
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
        /// Constant per section; the junk section uses 3.
        /// </summary>
        public int Index { get; } = 6;
        public bool HasSeparator { get; }

        public ITranslatable ExpanderHeaderText
        {
            get
            {
                // Both lambdas read the scanned-file total each time they are invoked rather than
                // capturing it now, so a re-raised notification (as InitText does) shows the
                // current count.
                return L._ip(S.String_Duplicates, P.String_MQueryHuman, () => DuplicatesViewModel.Instance.FilesScannedDataPoint.Total, () => L.args(DuplicatesViewModel.Instance.FilesScannedDataPoint.Total));
            }
        }

        public ITranslatable ButtonText
        {
            get
            {
                // Complete and Error share the Done label, matching ShowCompleteView, which covers
                // both states.
                if (CurrentView == InlineView.Complete || CurrentView == InlineView.Error) return L._i(S.String_Done);
                return L._i(S.String_Clean__d_);
            }
        }

        public string ExpanderHeaderIcon { get; } = "duplicates";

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

        public InlineViewButtonColour ButtonColour { get; }

        public bool HasResults 
        {
            get
            {
                // Either positive total counts as results, e.g. 0 files but a positive space total
                // still gives true.
                return DuplicatesViewModel.Instance.FilesScannedDataPoint.Total > 0 || DuplicatesViewModel.Instance.SpaceScannedDataPoint.Total > 0; 
            }
        }

        public bool IsExpanded 
        { 
            get => _isExpanded; 
            set 
            {
                // Tracks only the false-to-true transition, but the notification and
                // IsExpandedInvalidated are raised on every set, even when the value is unchanged.
                if (value && !_isExpanded)
                {
                    AppCenterHelper.TrackEvent(S.String_Duplicates_Expanded, null, AccountTypeFilter.Both);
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
                // ShowResultsView, ShowWorkingView, ShowCompleteView and ButtonText are computed
                // from CurrentView, so they must be re-notified here; ShowErrorView is constant
                // and is not.
                OnPropertyChanged(nameof(CurrentView));
                OnPropertyChanged(nameof(ShowResultsView));
                OnPropertyChanged(nameof(ShowWorkingView));
                OnPropertyChanged(nameof(ShowCompleteView));
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        public bool ShowResultsView { get => CurrentView == InlineView.Results; }

        public bool ShowWorkingView { get => CurrentView == InlineView.Working; }

        public bool ShowCompleteView { get => CurrentView == InlineView.Complete || CurrentView == InlineView.Error; }

        /// <summary>
        /// Always false; the Error state is displayed through the complete panel instead.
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

        public System.Collections.ObjectModel.ObservableCollection<DataPointInfo> InlineResultsDataPoints { get; }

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

        public DuplicateResultsViewModel()
        {
            // Removed again in Dispose.
            DuplicatesViewModel.Instance.ProgressPercentChanged +=
            DuplicatesViewModel_ProgressPercentChanged;
            View = new LazyUI(() => new InlineActionableContainer());
            ResultsView = new LazyUI(() => new View.SmartScan.DuplicateResults());
            CompleteView = new LazyUI(() => new DataPointsComplete());

            // These are the singleton's own collection instances, so items it adds or clears
            // appear in the bound views without further notification.
            InlineResultsDataPoints = DuplicatesViewModel.Instance.ScanProgressDataPoints;
            InlineCompleteDataPoints = DuplicatesViewModel.Instance.CleanProgressDataPoints;

            // Manage's parameter is optional and ignored.
            ButtonCommand = new RelayCommand(Manage);

            InitText();
        }

        #endregion

        #region Methods

        public void InitText()
        {
            IntroText = L._(S.Duplicates_SmartScanIntro);
            NoResultsText = L._(S.Duplicates_SmartScanNone);
            // Header and button texts are computed on read, so raising their names makes bindings
            // pick up the newly loaded language.
            OnPropertyChanged(nameof(ExpanderHeaderText), nameof(ButtonText));

            // The null check covers a singleton that supplied no clean-progress collection.
            InlineCompleteDataPoints?.ForEach(p => p.InvalidateLocale());
        }

        private void Manage(object parameter = null)
        {
            // Both flags are set before the view switch so the duplicates page sees them when it
            // becomes current.
            DuplicatesViewModel.Instance.CleaningViaSmartScanResults = true;
            DuplicatesViewModel.Instance.ShowSmartScanResultsNavButton = true;
            MainWindowViewModel.Instance.CurrentView = DuplicatesViewModel.Instance.NavItemVm;

            AppCenterHelper.TrackEvent(S.String_Duplicates_Manage, null, AccountTypeFilter.Both);
        }

        private void DuplicatesViewModel_ProgressPercentChanged(object sender, PercentEventArgs e)
        {
            // The setter drops repeated values, so identical percents cause no notification.
            InlineWorkingProgressPercent = e.Percent;
        }

        public void Dispose()
        {
            DuplicatesViewModel.Instance.ProgressPercentChanged -=
            DuplicatesViewModel_ProgressPercentChanged;
        }

        protected virtual void OnIsExpandedInvalidated()
        {
            // Raised after every IsExpanded assignment.
            IsExpandedInvalidated?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
