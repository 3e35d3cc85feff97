/*
 * Describes the bindable state of a scan-progress screen: completion and outcome flags, percent,
 * health, control state, current object and data points. It also adds pause, resume, stop and
 * show-intro commands. It repeats the progress members of ICleanProgressViewModel and adds result
 * outcomes and run controls.
 */
using CyleRia;
using System.Windows.Input;
using SharedDesktop.Model;
using GetText;
using GUI.Win.Controls;
using System.Collections.ObjectModel;
using GUI.Win.Model;


namespace GUI.Win.ViewModel
{
    public interface IScanProgressViewModel
    {
        bool HasScanned { get; }
        bool HasScannedAndFoundIssues { get; }
        bool HasScannedAndFoundNoIssues { get; }
        /// <summary>
        /// Enabled and Show are separate flags, so controls may be visible yet disabled.
        /// </summary>
        bool ScanProgressControlsEnabled { get; }
        bool ShowScanProgressControls { get; }
        ICommand ScanProgressPauseCommand { get; }
        ICommand ScanProgressResumeCommand { get; }
        ICommand ScanProgressStopCommand { get; }
        ICommand ScanProgressShowIntroCommand { get; }
        HealthStatus HealthStatus { get; }
        double ProgressPercent { get; }
        OperationControlState ProgressState { get; }
        ITranslatable ScanProgressTitle { get; }
        ITranslatable ScanProgressNoIssuesTitle { get; }
        string ProgressCircleIcon { get; }
        ITranslatable ScanProgressCurrentLabel { get; }
        string ProgressCurrentObject { get; }
        ITranslatable NoResultsButtonText { get; }
        ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }
    }
}
