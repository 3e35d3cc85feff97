/*
 * Presents the startup programs that the startup manager reports as enabled as one smart scan
 * result section, preselects all of them, and lets the user disable the selected ones from an
 * inline view. CurrentView drives what is shown, normally moving from Results to Working to
 * Complete. DisableButton takes that path: it disables the items one at a time on a background
 * worker and feeds a progress estimator, whose percent is mirrored into
 * InlineWorkingProgressPercent. Each successful disable adds to a shared data point that the
 * complete view shows. InitText sets the localized text and can be called again to refresh it.
 */
using Engine.Win;
using GetText;
using GUI.Win.Model;
using GUI.Win.Util;
using GUI.Win.View;
using GUI.Win.View.SmartScan;
using SystemToolsWindows.StartupItems;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Utilizr.Async;
using Utilizr.Extensions;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using GUI.Win.ViewModel.Settings;
using SystemToolsWindows;
using Utilizr.Logging;
using Color = GUI.Win.View.SmartScan.InlineViewButtonColour;

namespace GUI.Win.ViewModel.SmartScan
{
    /// <summary>
    /// Describes the view model for smart scan startup program results.
    /// </summary>
    public class StartupResultsViewModel : ParentViewModel, ISmartScanActionableResultsViewModel, ISmartScanResultsViewModel, IDisposable
    {
        #region Internal Properties
        private string _introText;
        private string _noResultsText;
        private bool _isExpanded;
        private InlineView _currentView;
        private double _inlineWorkingProgressPercent;
        private ObservableCollection<DataPointInfo> _inlineCompleteDataPoints;

        /// <summary>
        /// Counts successful disables for the complete view. It is built with singular and plural
        /// messages so the label matches the total, and it is the only entry in
        /// InlineCompleteDataPoints.
        /// </summary>
        private readonly DataPointInfo _disabledCount;

        #endregion

        #region Public Properties

        public event EventHandler IsExpandedInvalidated;
        public bool HasSeparator { get; }

        /// <summary>
        /// Chooses the singular or plural header from StartupProgramsCount, so 1 gives the singular
        /// form and 3 gives the plural form with 3 as the argument.
        /// </summary>
        public ITranslatable ExpanderHeaderText => L._ip(view_model.startup_results.ExpanderHeaderText.Plural(),
            view_model.startup_results.ExpanderHeaderText.Singular(), () => StartupProgramsCount,
            () => L.args(StartupProgramsCount));

        public ITranslatable ButtonText
        {
            get
            {
                // Once work has ended, whether successfully or not, the same button acts as done
                // instead of disable.
                if (CurrentView == InlineView.Complete || CurrentView == InlineView.Error)
                {
                    return L._i(view_model.tab_viewmodel.done);
                }

                return L._i(view_model.core.disable);
            }
        }

        public string IntroText
        {
            get => _introText;
            set
            {
                if (string.Equals(_introText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _introText = value;
                OnPropertyChanged(nameof(IntroText));
            }
        }

        public string NoResultsText
        {
            get => _noResultsText;
            set
            {
                if (string.Equals(_noResultsText, value, StringComparison.Ordinal))
                {
                    return;
                }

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
        public ObservableCollection<StartupProgramWrapper> StartupPrograms { get; }
        /// <summary>
        /// Fixed at construction, so it does not drop as items are disabled.
        /// </summary>
        public int StartupProgramsCount { get; }
        public bool HasResults => StartupProgramsCount > 0;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Track Analytics - Smart scan expanded 
                if (value && _isExpanded != true)
                {
                    AppCenterHelper.TrackEvent("Smart scan expanded - startup programs",
                        null,
                        AccountTypeFilter.AllTesters);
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
                if (_currentView == value)
                {
                    return;
                }

                _currentView = value;
                // The Show properties are derived from CurrentView, so they are notified here too
                // or bound visibility would go stale.
                OnPropertyChanged(nameof(CurrentView));
                OnPropertyChanged(nameof(ShowResultsView));
                OnPropertyChanged(nameof(ShowWorkingView));
                OnPropertyChanged(nameof(ShowCompleteView));
                OnPropertyChanged(nameof(ShowErrorView));
            }
        }
        public bool ShowResultsView => CurrentView == InlineView.Results;
        public bool ShowWorkingView => CurrentView == InlineView.Working;
        /// <summary>
        /// Error has no view of its own and reuses the complete view, which is why ShowErrorView is
        /// constantly false.
        /// </summary>
        public bool ShowCompleteView => CurrentView == InlineView.Complete || CurrentView == InlineView.Error;
        public bool ShowErrorView => false;
        public double InlineWorkingProgressPercent
        {
            get => _inlineWorkingProgressPercent;
            set
            {
                if (_inlineWorkingProgressPercent == value)
                {
                    return;
                }

                _inlineWorkingProgressPercent = value;
                OnPropertyChanged(nameof(InlineWorkingProgressPercent));
            }
        }
        public ICommand ButtonCommand { get; }
        public ObservableCollection<DataPointInfo> InlineCompleteDataPoints
        {
            get => _inlineCompleteDataPoints;
            set
            {
                if (object.Equals(InlineCompleteDataPoints, value))
                {
                    return;
                }

                _inlineCompleteDataPoints = value;
                OnPropertyChanged(nameof(InlineCompleteDataPoints));
            }
        }
        #endregion

        #region IInlineActionableViewModel

        public int Index { get; } = 4;
        public string ExpanderHeaderIcon { get; } = view_model.smart_scan.optimizations_badge_test;

        // Table Column Headers
        public ITranslatable StartupColumnHeader { get; } = L._i(view_model.startup_results.StartupColumnHeader);
        public ITranslatable PublisherColumnHeader { get; } = L._i(view_model.startup_results.PublisherColumnHeader);
        public ITranslatable DisableColumnHeader { get; } = L._i(view_model.startup_results.DisableColumnHeader);
        public Color ButtonColour { get; } = Color.Blue;
        #endregion
        
        public StartupResultsViewModel()
        {
            _disabledCount = new DataPointInfoPlural(L._m(view_model.startup_results.StartupDataPoint),
                L._m(view_model.startup_results.StartupsDataPoint), null);
            InlineCompleteDataPoints = new ObservableCollection<DataPointInfo>
            {
                _disabledCount
            };

            View = new LazyUI(() => new InlineActionableContainer());
            ResultsView = new LazyUI(() => new StartupResults());
            CompleteView = new LazyUI(() => new DataPointsComplete());
            // Takes a snapshot of only the enabled programs at construction time. Later changes to
            // the manager's results are not reflected here.
            StartupPrograms = StartupManagerViewModel.Instance.Results.Where(p => p.StartupProgram.IsEnabled).ToObservableCollection();
            StartupProgramsCount = StartupPrograms.Count();
            ButtonCommand = new RelayCommand(DisableButton);
            InitText();

            //ensure all are selected when we view the startup results
            foreach (StartupProgramWrapper p in StartupPrograms)
            {
                // PendingDelete doubles as the selection flag that DisableButton filters on.
                p.StartupProgram.PendingDelete = true;
            }
        }

        #region Internal Methods

        public void InitText()
        {
            IntroText = L._(view_model.page_startup.smart_scan_intro_text);
            NoResultsText = L._(view_model.startup_results.NoResultsText);
            // nameof keeps only the last identifier, so the view_model entries notify this class's
            // own NoResultsTextInfoTip, StartupColumnHeader and DisableColumnHeader properties.
            // CurrentView is included so that ButtonText and the view bindings re-evaluate in the
            // new language.
            OnPropertyChanged(
                nameof(NoResultsTextInfoTip),
                nameof(view_model.startup_results.NoResultsTextInfoTip),
                nameof(view_model.startup_results.StartupColumnHeader),
                nameof(view_model.startup_results.DisableColumnHeader),
                nameof(CurrentView)
            );
            _disabledCount.InvalidateLocale();
        }
        #endregion

        /// <summary>
        /// The button command for the startups results - Disables checked off results.
        /// </summary>
        /// <param name="parameter">Necessary for events other than a command clicked event.</param>
        private void DisableButton(object parameter = null)
        {
            // If the restriction check fails, nothing changes: the view stays on Results and no
            // analytics event is sent.
            if (!UserEnvironment.CanPreformRestrictionCheck(StartupManagerViewModel.Instance))
                return;

            List<StartupProgramWrapper> toDisable = StartupPrograms.Where(p => p.StartupProgram.PendingDelete).ToList();

            if (!toDisable.Any())
            {
                // nothing to disable since no items are selected
                return;
            }
            // These flags are set on the calling thread before the background work starts, so they
            // are already in place even if every disable later fails.
            SmartScanViewModel.Instance.ScanNothingActioned = false;
            CurrentView = InlineView.Working;
            StartupManagerViewModel.Instance.CleaningViaSmartScanResults = true;
            // Asynchronously progress through the selected disables, updating the progress bar and status text accordingly
            AsyncHelper.BeginExecute(() =>
            {
                var progressEstimator = new SSProgressEstimator();
                const int estimatedDisableMs = 2000; // rough estimated time to disable a list item

                void OnProgressEstimatorPercentChanged(object sender, EventArgs e)
                {
                    InlineWorkingProgressPercent = progressEstimator.Percent;
                }

                // One equal segment per selected item, so 4 items give four 2000 ms segments and
                // each finished item moves the bar by about 25 percent.
                progressEstimator.AddSegments(toDisable.Select(p => new Utilizr.Util.ProgressEstimatorSegment(estimatedDisableMs)));
                progressEstimator.PercentChanged += OnProgressEstimatorPercentChanged;
                progressEstimator.Start();

                try
                {
                    int index = 0;
                    bool lacksPermissions = false;

                    // The handle is reset at the top of each pass and set only by the completion
                    // callback. This keeps disables strictly sequential: the worker waits for one
                    // item before starting the next.
                    ManualResetEvent waitHandle = new ManualResetEvent(true);
                    StartupProgramEventArgs lastItem = null;
                    // The loop advances only through index++ inside the completion callback.
                    // lacksPermissions is checked only after the wait, so it ends the loop at the
                    // next iteration.
                    while (index < toDisable.Count && !lacksPermissions)
                    {
                        waitHandle.Reset();
                        var item = toDisable[index].StartupProgram;
                        StartupManagerViewModel.Instance.ChangeState(item,
                            () => { lacksPermissions = true; },
                            (wasSuccessful) =>
                            {
                                index++;
                                if (wasSuccessful)
                                {
                                    // Total changes only on success, so a failed item still
                                    // advances the loop and the progress bar but is not counted.
                                    _disabledCount.Total++;
                                    lastItem = item;
                                }
                                waitHandle.Set();
                            },
                            true);
                        waitHandle.WaitOne();
                        progressEstimator.SegmentDoneWithAnimation();
                    }
                    // Only the last successfully disabled item is passed on, so the nag is shown
                    // at most once per run, on the UI dispatcher.
                    if (lastItem != null)
                    {
                        SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                        {
                            StartupManagerViewModel.Instance.ShowFreeOrTrialEditionNag(lastItem);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown. The finally block still completes
                    // the progress and shows the complete view.
                    Log.Exception(LogCat, ex);
                }
                finally
                {
                    // The handler is removed after Finished so the final percent still reaches
                    // InlineWorkingProgressPercent before the subscription ends.
                    progressEstimator.Finished(true);
                    progressEstimator.PercentChanged -= OnProgressEstimatorPercentChanged;

                    // Complete is set in every outcome, including a permissions stop or an
                    // exception. Any failure therefore shows the same view as success, with the
                    // disabled count showing how many succeeded.
                    CurrentView = InlineView.Complete;
                }
            });

            // Track Analytics - disable button clicked on results
            AppCenterHelper.TrackEvent("Smart scan disable button clicked - startup programs",
                null,
                AccountTypeFilter.AllTesters);
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Raises the <see cref="IsExpandedInvalidated"/> event.
        /// </summary>
        protected virtual void OnIsExpandedInvalidated()
        {
            IsExpandedInvalidated?.Invoke(this, EventArgs.Empty);
        }
    }
}
