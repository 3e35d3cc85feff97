/*
 * Exposes read-only state for a cleaning-progress display: a completion flag, title and label
 * text, percent, health, icon, control state, current object and data points. It declares getters
 * only.
 */
using CyleRia;

using System.Collections.ObjectModel;
using GetText;
using SharedDesktop.Model;
using GUI.Win.Controls;
using GUI.Win.Model;


namespace GUI.Win.ViewModel
{
    public interface ICleanProgressViewModel
    {
        bool HasCleaned { get; }
        ITranslatable CleanProgressTitle { get; }
        ITranslatable CleanProgressCurrentLabel { get; }
        double ProgressPercent { get; }
        HealthStatus HealthStatus { get; }
        string ProgressCircleIcon { get; }
        OperationControlState ProgressState { get; }
        string ProgressCurrentObject { get; }
        ObservableCollection<DataPointInfo> CleanProgressDataPoints { get; }
    }
}
