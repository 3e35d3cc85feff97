/*
 * Extends a SmartScan result section with inline sub-views: results, complete and error as LazyUI,
 * plus a settable current InlineView. It adds flags for which view to show, one action button,
 * working progress and completion data points. It inherits IDisposable both directly and through
 * ISmartScanResultsViewModel.
 */
using GUI.Win.View.SmartScan;
using GUI.Win.ViewModel.SmartScan;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System;
using GUI.Win.Model;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel.SmartScan
{
    public interface ISmartScanActionableResultsViewModel : ISmartScanResultsViewModel, IDisposable
    {
        LazyUI ResultsView { get; }
        LazyUI CompleteView { get; }
        LazyUI ErrorView { get; }
        InlineView CurrentView { get; set; }

        bool ShowResultsView { get; }
        bool ShowWorkingView { get; }
        bool ShowCompleteView { get; }
        bool ShowErrorView { get; }

        ICommand ButtonCommand { get; }
        GetText.ITranslatable ButtonText { get; }
        InlineViewButtonColour ButtonColour { get; }
        double InlineWorkingProgressPercent { get; set; }
        ObservableCollection<DataPointInfo> InlineCompleteDataPoints { get; set; }
        string NoResultsText { get; }
        string NoResultsTextInfoTip { get; }
    }
}
