/*
 * Defines a scanner that runs as one segment of a SmartScan. Callers start it with
 * StartScanAsSmartScanSegment, stop it with StopScan and clear results with ResetValues. They
 * follow it through the PropertyChanged, ProgressPercentChanged, ScanCompleted and SmartScanError
 * events. Its getters repeat the status members of IScanProgressViewModel and add segment flags.
 */
using System;
using System.ComponentModel;

using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using PropertyChanged;
using Utilizr;


using GetText;
using SharedDesktop.Model;
using GUI.Win.Controls;
using GUI.Win.View.SmartScan;
using GUI.Win.Model;

namespace GUI.Win.ViewModel.SmartScan
{
    public interface ISmartScanScannerViewModel
    {
        event PropertyChangedEventHandler PropertyChanged;
        event EventHandler ScanCompleted;
        event EventHandler<SmartScanEventArgs> SmartScanError;
        event EventHandler<PercentEventArgs> ProgressPercentChanged;

        string ScannerKeyName { get; }
        HealthStatus HealthStatus { get; }        
        bool HasScanned { get; }
        bool HasScannedAndFoundIssues { get; }
        bool HasScannedAndFoundNoIssues { get; }
        bool HasScannedAsSegmentInCurrentSmartScan { get; }
        bool IsSmartScanSegmentSatisfied { get; }
        double ProgressPercent { get; }
        OperationControlState ProgressState { get; }
        ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }

        void ResetValues();
        void StartScanAsSmartScanSegment();
        /// <summary>
        /// The parameter defaults to null, so callers may omit it.
        /// </summary>
        void StopScan(object parameter = null);
    }
}
