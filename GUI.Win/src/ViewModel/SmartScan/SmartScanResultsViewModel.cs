using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GetText;
using GUI.Win.Notifications.LightBox.App;
using Utilzr.WPF;
using Utilzr.WPF.Model;

namespace GUI.Win.ViewModel.SmartScan
{
    /// <summary>
    /// The results of a finished smart scan (the dashboard's results view): a section per scanner that found
    /// something to act on, each acting through its page's view model, and the lightbox the sections show their
    /// lists, questions and warnings in. A new one is made for each scan and disposed when the scan is reset.
    /// </summary>
    public class SmartScanResultsViewModel : ParentViewModel, IDisposable
    {
        private LightBoxInfo _currentLightBox = LightBoxInfo.Empty();
        private bool _resetScrollViewToTop;

        public SmartScanRecommendationsViewModel RecommendationViewModel { get; }
        public JunkResultsViewModel JunkViewModel { get; }
        public StartupResultsViewModel StartupViewModel { get; }
        public BrowserResultsViewModel BrowserViewModel { get; }
        public DuplicateResultsViewModel DuplicateViewModel { get; }

        /// <summary>
        /// Every section, in their Index order; the view lists those with results.
        /// </summary>
        public List<ISmartScanResultsViewModel> Sections { get; }

        public ObservableCollection<ISmartScanResultsViewModel> SectionsWithResults { get; }

        public ITranslatable HeaderText => L._ip("The Smart Scan found 1 area to look at.", "The Smart Scan found {0} areas to look at.",
            () => SectionsWithResults.Count, () => L.args(SectionsWithResults.Count));

        public ICommand CloseLightBoxCommand { get; }

        public LightBoxInfo CurrentLightBox
        {
            get => _currentLightBox;
            set
            {
                if (Equals(_currentLightBox, value))
                    return;
                _currentLightBox = value;
                OnPropertyChanged(nameof(CurrentLightBox));
            }
        }

        /// <summary>
        /// Set to move the results list back to its top (a new scan's results).
        /// </summary>
        public bool ResetScrollViewToTop
        {
            get => _resetScrollViewToTop;
            set
            {
                _resetScrollViewToTop = value;
                OnPropertyChanged(nameof(ResetScrollViewToTop));
            }
        }

        public SmartScanResultsViewModel()
        {
            CloseLightBoxCommand = new RelayCommand(CloseLightBox);
            RecommendationViewModel = new SmartScanRecommendationsViewModel();
            JunkViewModel = new JunkResultsViewModel();
            StartupViewModel = new StartupResultsViewModel();
            BrowserViewModel = new BrowserResultsViewModel();
            DuplicateViewModel = new DuplicateResultsViewModel();
            Sections = new List<ISmartScanResultsViewModel> { RecommendationViewModel, new CookieResultsViewModel(), JunkViewModel, StartupViewModel, BrowserViewModel, DuplicateViewModel }
                .OrderBy(p => p.Index).ToList();
            SectionsWithResults = new ObservableCollection<ISmartScanResultsViewModel>(Sections.Where(p => p.HasResults));

            // The first section with results is opened.
            var first = SectionsWithResults.FirstOrDefault();
            if (first != null)
                first.IsExpanded = true;

            L.LocaleChanged += OnLocaleChanged;
        }

        private void OnLocaleChanged(object sender, EventArgs e)
        {
            Sections.ForEach(p => p.InitText());
            OnPropertyChanged(nameof(HeaderText));
        }

        public void CloseLightBox(object parameter = null)
        {
            if (CurrentLightBox != null)
                CurrentLightBox.Show = false;
        }

        public void ShowWarning(ITranslatable message)
        {
            CurrentLightBox = new LightBoxInfo(new Warning { Message = message, ButtonMessage = L._i("Close"), ButtonCommand = CloseLightBoxCommand });
        }

        public void ShowWarning(ITranslatable title, ITranslatable message)
        {
            var buttons = new List<SSMessageBoxButton> { new SSMessageBoxButton(L._i("Close"), CloseLightBoxCommand, SSMessageBoxButtonColour.Blue) };
            CurrentLightBox = new LightBoxInfo(new SSMessageBox(title, message, buttons), true, true, true);
        }

        public void Dispose()
        {
            L.LocaleChanged -= OnLocaleChanged;
            CloseLightBox();
            Sections.ForEach(p => p.Dispose());
        }
    }
}
