/*
 * Scanner segment for the smart scan that does no actual scanning: it reports progress, blocks
 * until the main window's app-ready handle is signalled, then marks itself scanned and raises
 * completion. ResetValues returns it to unscanned and stopped before reuse. Its other interface
 * members are fixed: ProgressPercent stays at its default of 0, and the segment always counts as
 * satisfied.
 */
using System;
using System.Collections.ObjectModel;
using GetText;
using GUI.Win.Controls;
using GUI.Win.Model;
using GUI.Win.ViewModel.SmartScan;
using SharedDesktop;
using SharedDesktop.Model;
using Utilizr;
using Utilizr.Extensions;
using Utilizr.Logging;
using Utilzr.WPF;

namespace GUI.Win.ViewModel
{
	public class SmartScanInitialisingViewModel : ParentViewModel, ISmartScanScannerViewModel
	{
		public event EventHandler ScanCompleted;
		public event EventHandler<PercentEventArgs> ProgressPercentChanged;
		public event EventHandler<SmartScanEventArgs> SmartScanError;

		public string ScannerKeyName => "Compliance Checker";

		public HealthStatus HealthStatus { get; }
		public bool HasScanned
		{
			get => _hasScanned;
			set
			{
				if (_hasScanned == value)
				{
					return;
				}

				_hasScanned = value;
				OnPropertyChanged(nameof(HasScanned));
				// Both derived properties simply mirror HasScanned, so they must be re-raised with
				// it.
				OnPropertyChanged(nameof(HasScannedAsSegmentInCurrentSmartScan));
				OnPropertyChanged(nameof(HasScannedAndFoundNoIssues));
			}
		}
		public bool HasScannedAndFoundIssues { get; }
		public bool HasScannedAndFoundNoIssues => HasScanned;
		public bool HasScannedAsSegmentInCurrentSmartScan => HasScanned;
		public double ProgressPercent { get; }
		public bool IsSmartScanSegmentSatisfied { get; } = true;

		private OperationControlState _progressState;
		public OperationControlState ProgressState
		{
			get => _progressState;
			set
			{
				if (_progressState == value)
				{
					return;
				}
				_progressState = value;
				OnPropertyChanged(nameof(ProgressState));
			}
		}
		public ObservableCollection<DataPointInfo> ScanProgressDataPoints { get; }

		private bool _hasScanned;

		public SmartScanInitialisingViewModel()
		{
			ScanProgressDataPoints = new ObservableCollection<DataPointInfo>();
		}

		public void ResetValues()
		{
			HasScanned = false;
			ProgressState = OperationControlState.Stopped;
		}

		public void StartScanAsSmartScanSegment()
		{
			ProgressState = OperationControlState.Started;

			// Exceptions from progress handlers or from the wait are logged and swallowed, so the
			// segment still ends as scanned and completed.
			try
			{
				Log.Info(LogCat, "Starting pretend scan stuff...");

				// ProgressPercent has no setter, so this always reports 0.
				OnProgressPercentChanged(ProgressPercent);

				//Make sure this scanner doesn't finish before the app has opened the login view
				MainWindowViewModel.Instance.AppReadyWaitHandle.SafeWaitOne();
			}
            catch (Exception e)
			{
				Log.Exception(LogCat, e);
			}

			HasScanned = true;
			ProgressState = OperationControlState.Stopped;


			Log.Info(LogCat, "Pretend scan stuff finished");

			// Completion is raised after HasScanned and the Stopped state are set, so handlers see
			// the final state.
			OnScanCompleted();
		}

		/// <summary>
		/// There is nothing to cancel, so a scan blocked on the wait handle keeps waiting.
		/// </summary>
		public void StopScan(object parameter = null) { }

		protected virtual void OnProgressPercentChanged(double percent)
		{
			ProgressPercentChanged?.Invoke(this, new PercentEventArgs(percent));
		}

		protected virtual void OnScanCompleted()
		{
			ScanCompleted?.Invoke(this, EventArgs.Empty);
		}
	}
}
