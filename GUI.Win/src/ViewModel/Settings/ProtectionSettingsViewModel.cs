/*
 * Backs the real-time protection settings page, keeping each option in step with the antivirus
 * service reached over IPC. LoadState reads every setting from the service, then fills the backing
 * fields on the UI dispatcher. Writing those fields directly means the property setters do not
 * send the values straight back. A user edit goes through a property setter, which sends the new
 * value to the service. Failures show an error, and the displayed value either snaps back to the
 * stored one or is restored from a remembered old entry. Settings kept in local config raise
 * SaveState only after the service accepts the change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JalleLix;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using GUI.Win.Controls;
using GUI.Win.Model;
using GUI.Win.Util;
using GUI.Win.View.Settings;
using GetText;
using Microsoft.Win32;
using Utilizr;
using Utilizr.Async;
using Utilizr.Logging;
using Utilzr.WPF;
using Utilzr.WPF.Util;
using Engine.Win;
using static Engine.Win.SSApp;
using Branding.Desktop;
using CyleRia.User;
using SharedDesktop;
using Action = System.Action;

namespace GUI.Win.ViewModel.Settings
{
	/// <summary>
	/// Single shared view model, reached through Instance, that exposes localized labels, selection
	/// lists, exclusion lists and commands for binding.
	/// </summary>
	public class ProtectionSettingsViewModel : ParentViewModel, ISettingsMenuViewModel
	{
		/// <summary>
		/// Created lazily by Instance on first access; the constructor is protected, so Instance is
		/// the usual way to get one.
		/// </summary>
		private static ProtectionSettingsViewModel _instance;

		/// <summary>
		/// Set to true once LoadState has read the service and queued the UI update; it is never
		/// reset to false here.
		/// </summary>
		private bool _stateLoaded;

		/// <summary>
		/// Local copy of the service's autostart flag. It changes only after the service confirms a
		/// write, or when LoadState reads it.
		/// </summary>
		private bool _autostartRealtimeScanner;

		private bool _realtimeEnabled;

		private ScanFileExtensionSelectionWrapper _selectedOnAccessFileExtensions;

		/// <summary>
		/// True while a file-extension selection change is waiting for the service; it is cleared
		/// in the update callback whether the change succeeded or failed.
		/// </summary>
		private bool _isUpdatingSelectedOnAccessFileExtensions;

		private VirusActionSelectionItem _selectedOnAccessDetectedAction;

		private DefinitionIntervalSelectionItem _selectedDefinitionUpdateInterval;

		private bool _hasCustomQuarantineFailoverFolder;

		private ObservableCollection<string> _quarantineFallbackFolders;

		private ObservableCollection<string> _excludedOnAccessFiles;

		private ObservableCollection<string> _excludedOnAccessFolders;

		private ObservableCollection<string> _excludedOnAccessProcesses;

		/// <summary>
		/// Starts with only a default desktop folder name. LoadState replaces it with the object
		/// the service returns, and a successful failover change updates its user location.
		/// </summary>
		private QuarantineRestoreInfo _quarantineRestoreInfo;

		/// <summary>
		/// Lazy singleton: the first caller constructs the instance and later callers get the same
		/// object.
		/// </summary>
		public static ProtectionSettingsViewModel Instance => _instance ?? (_instance = new ProtectionSettingsViewModel());

		public event EventHandler SaveState;

		public LazyUI View
		{
			get;
		}

		public string MenuIcon
		{
			get;
		} = "/GUI.Win;component/Assets/Images/new-ui/main_menu/icon_rtplus.png";

		public ITranslatable MenuTitle
		{
			get;
		} = GetText.L._i("Real-Time Protection", (Func<LArgsInfo>)null);

		public bool StateLoaded
		{
			get
			{
				return _stateLoaded;
			}
			private set
			{
				if (_stateLoaded != value)
				{
					_stateLoaded = value;
					OnPropertyChanged("StateLoaded");
				}
			}
		}

		public bool IpcRequired
		{
			get;
		} = true;

		public ITranslatable EnableRealtimeLabel
		{
			get;
		} = GetText.L._i("Real-Time Protection Enabled", (Func<LArgsInfo>)null);

		public ITranslatable RealtimeStartupLabel
		{
			get;
		} = GetText.L._i("Real-Time Automatically Starts on System Startup", (Func<LArgsInfo>)null);

		public ITranslatable CloudFilesLabel
		{
			get;
		} = GetText.L._i("Scan cloud files when on-demand", (Func<LArgsInfo>)null);

		public ITranslatable CloudFilesToolTip
		{
			get;
		} = GetText.L._i("{0} will automatically scan local files on-demand. Check this box to also scan files from OneDrive/Google Drive.", () => GetText.L.args(Loadable<Config>.Instance.BrandDisplayName));

		public PathSelector.AllowAdditionalPathsDelegate CanChangeQuarantineFailoverFolder
		{
			get;
		}

		public ICommand SelectQuarantineFailoverFolderCommand
		{
			get;
		}

		public ICommand RevertQuarantineFailoverFolderCommand
		{
			get;
		}

		public ITranslatable FileExtensionsLabel
		{
			get;
		} = GetText.L._i("Scan the following file extensions", (Func<LArgsInfo>)null);

		public ITranslatable DetectedActionLabel
		{
			get;
		} = GetText.L._i("Virus Detected Action", (Func<LArgsInfo>)null);

		public ITranslatable QuarantineFallbackFolderLabel
		{
			get;
		} = GetText.L._i("Where to restore files detected by Real-Time Protection", (Func<LArgsInfo>)null);

		public ITranslatable QuarantineFallbackToolTipText
		{
			get;
		} = GetText.L._i("Files quarantined by Real-Time Protection are normally restored to their original location on the hard drive. Where’s the fallback, if that location no longer exists?", (Func<LArgsInfo>)null);

		public ITranslatable ExcludedFilesLabel
		{
			get;
		} = GetText.L._i("Real-time scan exclusions by file name and/or file extension", (Func<LArgsInfo>)null);

		public ITranslatable NoFilesText
		{
			get;
		} = GetText.L._i("No Files", (Func<LArgsInfo>)null);

		public ITranslatable ExcludedFoldersLabel
		{
			get;
		} = GetText.L._i("Real-time scan exclusions by folder", (Func<LArgsInfo>)null);

		public ITranslatable NoFoldersText
		{
			get;
		} = GetText.L._i("No Folders", (Func<LArgsInfo>)null);

		public ITranslatable ExcludedProcessesLabel
		{
			get;
		} = GetText.L._i("Real-time scan - Exclude Processes", (Func<LArgsInfo>)null);

		public ITranslatable NoProcessesText
		{
			get;
		} = GetText.L._i("No Processes", (Func<LArgsInfo>)null);

		public bool ShowApcOptions => Loadable<Account>.Instance.CanUseApc;

		public ITranslatable ScanArchiveLabel
		{
			get;
		} = GetText.L._i("Scan inside ZIP archives", (Func<LArgsInfo>)null);

		public ITranslatable VerboseLoggingLabel
		{
			get;
		} = GetText.L._i("Verbose Logging", (Func<LArgsInfo>)null);

		public ITranslatable VerboseLoggingInfoTip
		{
			get;
		} = GetText.L._i("Selecting this option will collect additional system information upon submission of a new ticket. To improve troubleshooting, we highly recommend users to disable this access file logging once the issue is resolved with the help of our support team. If there are no issues with the computer, we recommend keeping this setting disabled.", (Func<LArgsInfo>)null);

		public ITranslatable DefinitionUpdateLabel
		{
			get;
		} = GetText.L._i("Virus definitions update", (Func<LArgsInfo>)null);

		/// <summary>
		/// The getter returns the local flag, which may be ahead of the service until the
		/// asynchronous status change reports back.
		/// </summary>
		public bool RealtimeEnabled
		{
			get
			{
				return _realtimeEnabled;
			}
			set
			{
				// Optimistic update. Going from false to true stores true and notifies at once; if
				// the callback reports failure, false is put back and the UI is notified again.
				bool originalValue = _realtimeEnabled;
				_realtimeEnabled = value;
				OnPropertyChanged("RealtimeEnabled");
				ProtectionStatusViewModel.Instance.SetRealtimeStatusAsync(value, isInitializing: false, showNotification: false, force: false, ipcWaitForUnlock: false, callback: delegate(bool success)
				{
					if (!success)
					{
						_realtimeEnabled = originalValue;
						OnPropertyChanged("RealtimeEnabled");
					}
				});
			}
		}

		/// <summary>
		/// Updates the displayed flag from an outside source without calling the service, so it
		/// cannot trigger another status change.
		/// </summary>
		public void SyncRealtimeValue(bool isEnabled)
		{
			_realtimeEnabled = isEnabled;
			OnPropertyChanged("RealtimeEnabled");
		}

		/// <summary>
		/// Returns a check function rather than running it. CanPreformRestrictionCheck decides the
		/// result and when to close the current lightbox or reshow this settings page.
		/// </summary>
		public Func<bool> PreEnableRealtimeToggledCheck
		{
			get
			{
				return () => UserEnvironment.CanPreformRestrictionCheck(ProtectionStatusViewModel.Instance, forceCheck: false, delegate
				{
					MainWindowViewModel.Instance.CloseCurrentLightBox();
				}, delegate
				{
					MainWindowViewModel.Instance.ShowSettingsPage(this);
				});
			}
		}

		/// <summary>
		/// Unlike the other IPC toggles, this setter stores the value in a field rather than local
		/// settings and does not raise SaveState.
		/// </summary>
		public bool RealtimeEnabledAtStartup
		{
			get
			{
				return _autostartRealtimeScanner;
			}
			set
			{
				IpcClients.Invoke<IAntivirusService>(delegate(IAntivirusService av)
				{
					bool succeeded = false;
					string error = null;
					try
					{
						AvOperationResult result = av.Wrapper().SetAutostartRealtimeScanner(value);
						// Success needs a non-null result reporting Successful; a null result
						// counts as failure, with a null error text.
						succeeded = result?.Successful ?? false;
						error = result?.ErrorFromFlags?.Translation?.ToString();
					}
					catch (Exception ex)
					{
						error = ex.Message;
						Log.Exception(LogCat, ex, "");
					}
					if (succeeded)
					{
						_autostartRealtimeScanner = value;
					}
					else
					{
						SettingsViewModel.ShowFailedToUpdateValue(error);
					}
					// Raised whether or not the write worked. On failure the binding rereads the
					// old field value, so the control snaps back.
					SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
					{
						OnPropertyChanged("RealtimeEnabledAtStartup");
					});
				});
			}
		}

		/// <summary>
		/// The getter reads local settings, so the shown value changes only after the service
		/// accepts the write below.
		/// </summary>
		public bool ScanCloudFiles
		{
			get
			{
				return Loadable<SharedDesktop.Settings>.Instance.OnAccessScanCloudFiles;
			}
			set
			{
				IpcClients.Invoke<IAntivirusService>(delegate(IAntivirusService av)
				{
					bool succeeded = false;
					string error = null;
					try
					{
						AvOperationResult result = av.Wrapper().SetOnAccessApcEnabled(value);
						succeeded = result?.Successful ?? false;
						error = result?.ErrorFromFlags?.Translation?.ToString();
					}
					catch (Exception ex)
					{
						error = ex.Message;
						Log.Exception(LogCat, ex, "");
					}
					if (succeeded)
					{
						// The local setting is written only after the service confirms, and
						// SaveState follows so listeners can save it.
						Loadable<SharedDesktop.Settings>.Instance.OnAccessScanCloudFiles = value;
						OnSaveState();
					}
					else
					{
						SettingsViewModel.ShowFailedToUpdateValue(error);
					}
					SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
					{
						OnPropertyChanged("ScanCloudFiles");
					});
				}, delegate(IAsyncResult ar)
				{
					try
					{
						IpcClients.EndInvoke(ar);
					}
					catch (Exception ex)
					{
						Log.Exception(LogCat, ex, "");
						SettingsViewModel.ShowFailedToUpdateValue(ex.Message);
					}
				});
			}
		}

		/// <summary>
		/// Same write-then-confirm pattern as ScanCloudFiles, for scanning inside archives.
		/// </summary>
		public bool ScanArchives
		{
			get
			{
				return Loadable<SharedDesktop.Settings>.Instance.OnAccessScannerScanArchives;
			}
			set
			{
				IpcClients.Invoke<IAntivirusService>(delegate(IAntivirusService av)
				{
					bool succeeded = false;
					string error = null;
					try
					{
						AvOperationResult result = av.Wrapper().SetOnAccessScanArchives(value);
						succeeded = result?.Successful ?? false;
						error = result?.ErrorFromFlags?.Translation?.ToString();
					}
					catch (Exception ex)
					{
						Log.Exception(LogCat, ex, "");
						error = ex.Message;
					}
					if (succeeded)
					{
						Loadable<SharedDesktop.Settings>.Instance.OnAccessScannerScanArchives = value;
						OnSaveState();
					}
					else
					{
						SettingsViewModel.ShowFailedToUpdateValue(error);
					}
					SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
					{
						OnPropertyChanged("ScanArchives");
					});
				}, delegate(IAsyncResult ar)
				{
					try
					{
						IpcClients.EndInvoke(ar);
					}
					catch (Exception ex)
					{
						Log.Exception(LogCat, ex, "");
						SettingsViewModel.ShowFailedToUpdateValue(ex.Message);
					}
				});
			}
		}

		/// <summary>
		/// Same write-then-confirm pattern as ScanCloudFiles, for the verbose logging switch.
		/// </summary>
		public bool EnableVerboseLogging
		{
			get
			{
				return Loadable<SharedDesktop.Settings>.Instance.EnableVerboseLogging;
			}
			set
			{
				IpcClients.Invoke<IAntivirusService>(delegate(IAntivirusService av)
				{
					bool succeeded = false;
					string error = null;
					try
					{
						AvOperationResult result = av.Wrapper().SetVerboseLoggingEnabled(value);
						succeeded = result?.Successful ?? false;
						error = result?.ErrorFromFlags?.Translation?.ToString();
					}
					catch (Exception ex)
					{
						error = ex.Message;
						Log.Exception(LogCat, ex, "");
					}
					if (succeeded)
					{
						Loadable<SharedDesktop.Settings>.Instance.EnableVerboseLogging = value;
						OnSaveState();
					}
					else
					{
						SettingsViewModel.ShowFailedToUpdateValue(error);
					}
					SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
					{
						OnPropertyChanged("EnableVerboseLogging");
					});
				}, delegate(IAsyncResult ar)
				{
					try
					{
						IpcClients.EndInvoke(ar);
					}
					catch (Exception ex)
					{
						Log.Exception(LogCat, ex, "");
						SettingsViewModel.ShowFailedToUpdateValue(ex.Message);
					}
				});
			}
		}

		/// <summary>
		/// Derived from the current selection: true only for IncludeCustomTypes, false when nothing
		/// is selected yet.
		/// </summary>
		public bool ShowCustomExtensionBox
		{
			get
			{
				ScanFileExtensionSelectionWrapper selectedOnAccessFileExtensions = SelectedOnAccessFileExtensions;
				if (selectedOnAccessFileExtensions == null)
				{
					return false;
				}
				return selectedOnAccessFileExtensions.Selection == ScanFileExtensionSelection.IncludeCustomTypes;
			}
		}

		public List<ScanFileExtensionSelectionWrapper> OnAccessFileExtensions
		{
			get;
		}

		public ScanFileExtensionSelectionWrapper SelectedOnAccessFileExtensions
		{
			get
			{
				return _selectedOnAccessFileExtensions;
			}
			// The setter sends the change to the service; value must be non-null because its
			// Selection is read.
			set
			{
				// With no earlier selection, IncludeDefaultProgramFiles is used as the entry to
				// roll back to if the service rejects the change.
				ScanFileExtensionSelection oldSelection = _selectedOnAccessFileExtensions?.Selection ?? ScanFileExtensionSelection.IncludeDefaultProgramFiles;
				_selectedOnAccessFileExtensions = value;
				InvalidateOnAccessFileExtensionProperties();
				UpdateExtensionTypeSelection(oldSelection, value.Selection);
			}
		}

		public bool IsUpdatingOnAccessExtSelection
		{
			get
			{
				return _isUpdatingSelectedOnAccessFileExtensions;
			}
			set
			{
				if (_isUpdatingSelectedOnAccessFileExtensions != value)
				{
					_isUpdatingSelectedOnAccessFileExtensions = value;
					OnPropertyChanged("IsUpdatingOnAccessExtSelection");
				}
			}
		}

		public List<VirusActionSelectionItem> OnAccessDetectedActions
		{
			get;
		}

		/// <summary>
		/// Setting this sends the new action to the service; on failure the field is restored to
		/// the old action.
		/// </summary>
		public VirusActionSelectionItem SelectedOnAccessDetectedAction
		{
			get
			{
				return _selectedOnAccessDetectedAction;
			}
			set
			{
				// With no earlier action, JDIActionJustReport is the fallback to restore on
				// failure.
				JDIScanAction oldAction = _selectedOnAccessDetectedAction?.Value ?? JDIScanAction.JDIActionJustReport;
				_selectedOnAccessDetectedAction = value;
				InvalidateOnAccessDetectedActionProperties();
				UpdateDetectionAction(value.Value, oldAction);
			}
		}

		public List<DefinitionIntervalSelectionItem> DefinitionUpdateIntervals
		{
			get;
		}

		public DefinitionIntervalSelectionItem SelectedDefintionUpdateInterval
		{
			get
			{
				return _selectedDefinitionUpdateInterval;
			}
			// Sends the new interval to the service; both the new item and the previous one are
			// read for their Selection.
			set
			{
				DefinitionIntervalSelectionItem oldValue = _selectedDefinitionUpdateInterval;
				_selectedDefinitionUpdateInterval = value;
				UpdateDefinitionInterval(_selectedDefinitionUpdateInterval.Selection, oldValue.Selection);
				OnPropertyChanged("SelectedDefintionUpdateInterval");
			}
		}

		public bool HasCustomQuarantineFailoverFolder
		{
			get
			{
				return _hasCustomQuarantineFailoverFolder;
			}
			set
			{
				if (_hasCustomQuarantineFailoverFolder != value)
				{
					_hasCustomQuarantineFailoverFolder = value;
					OnPropertyChanged("HasCustomQuarantineFailoverFolder");
				}
			}
		}

		/// <summary>
		/// Filled by UpdateRestoreFailoverLocationGui with a single path, the location currently in
		/// effect.
		/// </summary>
		public ObservableCollection<string> QuarantineFallbackFolders
		{
			get
			{
				return _quarantineFallbackFolders;
			}
			set
			{
				// Uses object.Equals, so for these collections a different instance always counts
				// as a change. A replacement collection raises a change even when its items match.
				if (!object.Equals(QuarantineFallbackFolders, value))
				{
					_quarantineFallbackFolders = value;
					OnPropertyChanged("QuarantineFallbackFolders");
				}
			}
		}

		public ICommand AddFileCommand
		{
			get;
		}

		public ICommand DeleteFileCommand
		{
			get;
		}

		public ICommand AddFolderCommand
		{
			get;
		}

		public ICommand DeleteFolderCommand
		{
			get;
		}

		public ICommand AddProcessCommand
		{
			get;
		}

		public ICommand DeleteProcessCommand
		{
			get;
		}

		public ObservableCollection<string> ExcludedOnAccessFiles
		{
			get
			{
				return _excludedOnAccessFiles;
			}
			set
			{
				if (!object.Equals(ExcludedOnAccessFiles, value))
				{
					_excludedOnAccessFiles = value;
					OnPropertyChanged("ExcludedOnAccessFiles");
				}
			}
		}

		public ObservableCollection<string> ExcludedOnAccessFolders
		{
			get
			{
				return _excludedOnAccessFolders;
			}
			set
			{
				if (!object.Equals(ExcludedOnAccessFolders, value))
				{
					_excludedOnAccessFolders = value;
					OnPropertyChanged("ExcludedOnAccessFolders");
				}
			}
		}

		public ObservableCollection<string> ExcludedOnAccessProcesses
		{
			get
			{
				return _excludedOnAccessProcesses;
			}
			set
			{
				if (!object.Equals(ExcludedOnAccessProcesses, value))
				{
					_excludedOnAccessProcesses = value;
					OnPropertyChanged("ExcludedOnAccessProcesses");
				}
			}
		}

		/// <summary>
		/// Builds the lists, commands and default failover info, then raises the label
		/// notifications once via InitText.
		/// </summary>
		protected ProtectionSettingsViewModel()
		{
			View = new LazyUI(() => new ProtectionSettings());
			ExcludedOnAccessFiles = new ObservableCollection<string>();
			ExcludedOnAccessFolders = new ObservableCollection<string>();
			ExcludedOnAccessProcesses = new ObservableCollection<string>();
			QuarantineFallbackFolders = new ObservableCollection<string>();
			OnAccessFileExtensions = new List<ScanFileExtensionSelectionWrapper>();
			// One wrapper for every ScanFileExtensionSelection value (each once: the GUI's names are aliases), in enum order. LoadState and
			// rollbacks look entries up with First, so every value the service can return must be
			// in this list.
			foreach (ScanFileExtensionSelection selection in Enum.GetValues(typeof(ScanFileExtensionSelection)).Cast<ScanFileExtensionSelection>().Distinct())
			{
				OnAccessFileExtensions.Add(new ScanFileExtensionSelectionWrapper(selection));
			}
			DefinitionUpdateIntervals = new List<DefinitionIntervalSelectionItem>();
			// Every interval except UpdateIntervalAutomatic is added in enum order, then Automatic
			// is appended, so it is always the last choice shown.
			foreach (DefinitionUpdateInterval value in Enum.GetValues(typeof(DefinitionUpdateInterval)).Cast<DefinitionUpdateInterval>().Distinct())
			{
				if (value != DefinitionUpdateInterval.UpdateIntervalAutomatic)
				{
					DefinitionUpdateIntervals.Add(new DefinitionIntervalSelectionItem(value));
				}
			}
			DefinitionUpdateIntervals.Add(new DefinitionIntervalSelectionItem(DefinitionUpdateInterval.UpdateIntervalAutomatic));
			// Only these two actions are offered. LoadState and rollbacks look the service's
			// action up in this list with First.
			OnAccessDetectedActions = new List<VirusActionSelectionItem>
			{
				new VirusActionSelectionItem(JDIScanAction.JDIActionJustReport),
				new VirusActionSelectionItem(JDIScanAction.JDIActionDeleteAndReport)
			};
			// Default folder name is the brand display name plus a fixed suffix;
			// UpdateRestoreFailoverLocationGui joins it to the desktop path.
			_quarantineRestoreInfo = new QuarantineRestoreInfo
			{
				DefaultDesktopDirectoryName = Loadable<Config>.Instance.BrandDisplayName + " File Quarantine Failover"
			};
			AddFileCommand = new RelayCommand(AddExcludedOnAccessFile);
			DeleteFileCommand = new RelayCommand(DeleteExcludedOnAccessFile);
			AddFolderCommand = new RelayCommand(AddExcludedOnAccessFolder);
			DeleteFolderCommand = new RelayCommand(DeleteExcludedOnAccessFolder);
			AddProcessCommand = new RelayCommand(AddExcludedOnAccessProcess);
			DeleteProcessCommand = new RelayCommand(DeleteExcludedOnAccessProcess);
			CanChangeQuarantineFailoverFolder = AllowQuaratineFailoverFolderChange;
			SelectQuarantineFailoverFolderCommand = new RelayCommand(SelectQuarantineFailoverFolder);
			RevertQuarantineFailoverFolderCommand = new RelayCommand(RevertQuarantineFailoverFolder);
			// ShowApcOptions reads the account on every get, so raising a change is all that is
			// needed to refresh it after account data changes.
			AppState.AccountDataUpdated += delegate
			{
				OnPropertyChanged("ShowApcOptions");
			};
			InitText();
		}

		/// <summary>
		/// Re-raises every label property. It also tells each extension and interval item to
		/// refresh its own localized text, so the page shows the current language.
		/// </summary>
		public void InitText()
		{
			OnPropertyChanged(new string[]
			{
				"MenuTitle", "EnableRealtimeLabel", "RealtimeStartupLabel", "FileExtensionsLabel", "ScanArchiveLabel", "DetectedActionLabel", "CloudFilesLabel", "CloudFilesToolTip", "DefinitionUpdateLabel", "QuarantineFallbackFolderLabel",
				"QuarantineFallbackToolTipText", "ExcludedFilesLabel", "NoFilesText", "ExcludedFoldersLabel", "NoFoldersText", "ExcludedProcessesLabel", "NoProcessesText", "VerboseLoggingLabel", "VerboseLoggingInfoTip"
			});
			OnAccessFileExtensions.ForEach(delegate(ScanFileExtensionSelectionWrapper i)
			{
				i.LocaleChange();
			});
			DefinitionUpdateIntervals.ForEach(delegate(DefinitionIntervalSelectionItem i)
			{
				i.LocaleChange();
			});
		}

		/// <summary>
		/// Defaults below apply only if the service call is skipped; the service delegate
		/// overwrites all of them.
		/// </summary>
		public void LoadState()
		{
			ScanFileExtensionSelection onAccessFileExtensionSelection = ScanFileExtensionSelection.IncludeDefaultProgramFiles;
			JDIScanAction defaultDetectedAction = JDIScanAction.JDIActionJustReport;
			List<string> excludedFiles = new List<string>();
			List<string> excludedFolders = new List<string>();
			List<string> excludedProcesses = new List<string>();
			DefinitionUpdateInterval definitionUpdateInterval = DefinitionUpdateInterval.UpdateDaily;
			// All reads run inside one IPC call. The captured locals carry the values to the
			// completion callback.
			IpcClients.Invoke<IAntivirusService>(delegate(IAntivirusService av)
			{
				onAccessFileExtensionSelection = av.Wrapper().GetOnAccessFileExtensionSelection();
				defaultDetectedAction = av.Wrapper().GetOnAccessDefaultDetectedAction();
				// Exclusion lists are sorted alphabetically by ordinal default string order, so
				// the page shows them in a stable order.
				excludedFiles = av.Wrapper().GetOnAccessExcludedFiles()?.OrderBy((string p) => p)?.ToList();
				excludedFolders = av.Wrapper().GetOnAccessExcludedFolders()?.OrderBy((string p) => p)?.ToList();
				excludedProcesses = av.Wrapper().GetOnAccessExcludedProcesses()?.OrderBy((string p) => p)?.ToList();
				definitionUpdateInterval = av.Wrapper().GetDefinitionUpdateInterval();
				_quarantineRestoreInfo = av.Wrapper().GetQuarantineFailoverLocation();
				_autostartRealtimeScanner = av.Wrapper().GetAutostartRealtimeScanner();
			}, delegate(IAsyncResult ar)
			{
				try
				{
					// Rethrows any failure from the service reads, so the catch below reports a
					// load failure instead of showing partial data.
					AsyncHelper.EndExecute(ar);
					SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
					{
						// Backing fields are written directly so the setters' service updates are
						// not triggered; the Invalidate calls then refresh the bindings.
						_selectedOnAccessFileExtensions = OnAccessFileExtensions.First((ScanFileExtensionSelectionWrapper p) => p.Selection == onAccessFileExtensionSelection);
						InvalidateOnAccessFileExtensionProperties();
						OnRealtimeEnabledAtStartup();
						_selectedOnAccessDetectedAction = OnAccessDetectedActions.First((VirusActionSelectionItem p) => p.Value == defaultDetectedAction);
						InvalidateOnAccessDetectedActionProperties();
						_selectedDefinitionUpdateInterval = DefinitionUpdateIntervals.First((DefinitionIntervalSelectionItem i) => i.Selection == definitionUpdateInterval);
						InvalidateDefinitionUpdateIntervalProperties();
						ExcludedOnAccessFiles = new ObservableCollection<string>(excludedFiles);
						ExcludedOnAccessFolders = new ObservableCollection<string>(excludedFolders);
						ExcludedOnAccessProcesses = new ObservableCollection<string>(excludedProcesses);
						// Shows either the user's restore location or the default desktop folder,
						// based on the info just read.
						UpdateRestoreFailoverLocationGui(_quarantineRestoreInfo);
					});
					StateLoaded = true;
				}
				catch (Exception ex)
				{
					Log.Exception(LogCat, ex, "");
					SettingsViewModel.Instance.ShowLoadStateFailure(this);
				}
			});
		}

		/// <summary>
		/// Marks the selection as busy, writes it to the service, and on failure restores the old
		/// entry. The callback then re-raises the selection so the UI shows the final value and
		/// clears the busy flag.
		/// </summary>
		private void UpdateExtensionTypeSelection(ScanFileExtensionSelection oldSelection, ScanFileExtensionSelection newSelection)
		{
			bool success = false;
			IsUpdatingOnAccessExtSelection = true;
			// Passes no success action; only rollback and the shared callback matter for this
			// setting.
			UpdateAvProperty(delegate(IAntivirusService av)
			{
				success = av.Wrapper().SetOnAccessFileExtensionSelection(newSelection);
			}, null, delegate
			{
				_selectedOnAccessFileExtensions = OnAccessFileExtensions.First((ScanFileExtensionSelectionWrapper p) => p.Selection == oldSelection);
			}, GetText.L._i("Failed to update selected extensions", (Func<LArgsInfo>)null), delegate(SuccessValidationResult sv)
			{
				sv.Success = success;
			}, delegate
			{
				InvalidateOnAccessFileExtensionProperties();
				IsUpdatingOnAccessExtSelection = false;
			});
		}

		/// <summary>
		/// Same rollback pattern as the extension selection, restoring the previous detected action
		/// on failure.
		/// </summary>
		private void UpdateDetectionAction(JDIScanAction newAction, JDIScanAction oldAction)
		{
			bool success = false;
			UpdateAvProperty(delegate(IAntivirusService av)
			{
				success = av.Wrapper().SetOnAccessDefaultDetectedAction(newAction);
			}, null, delegate
			{
				_selectedOnAccessDetectedAction = OnAccessDetectedActions.First((VirusActionSelectionItem p) => p.Value == oldAction);
			}, GetText.L._i("Failed to update detected action", (Func<LArgsInfo>)null), delegate(SuccessValidationResult v)
			{
				v.Success = success;
			}, InvalidateOnAccessDetectedActionProperties);
		}

		/// <summary>
		/// Same rollback pattern, restoring the previous interval on failure.
		/// </summary>
		private void UpdateDefinitionInterval(DefinitionUpdateInterval newInterval, DefinitionUpdateInterval oldInterval)
		{
			bool success = false;
			UpdateAvProperty(delegate(IAntivirusService av)
			{
				success = av.Wrapper().SetDefinitionUpdateInterval(newInterval);
			}, null, delegate
			{
				_selectedDefinitionUpdateInterval = DefinitionUpdateIntervals.First((DefinitionIntervalSelectionItem i) => i.Selection == oldInterval);
			}, GetText.L._i("Failed to update virus definition interval", (Func<LArgsInfo>)null), delegate(SuccessValidationResult v)
			{
				v.Success = success;
			}, InvalidateDefinitionUpdateIntervalProperties);
		}

		/// <summary>
		/// Shared IPC write helper. It runs updateAction, asks successValidator whether it worked,
		/// and shows errorMessage on failure. It then runs exactly one of successAction or
		/// failedAction, followed by callback.
		/// </summary>
		private void UpdateAvProperty(Action<IAntivirusService> updateAction, Action successAction, Action failedAction, ITranslatable errorMessage, Action<SuccessValidationResult> successValidator, Action callback = null)
		{
			try
			{
				IpcClients.Invoke(updateAction, delegate(IAsyncResult ar)
				{
					SuccessValidationResult successValidationResult = new SuccessValidationResult();
					try
					{
						// Rethrows errors from the IPC call before the validator runs, so a failed
						// call never reaches the validator.
						AsyncHelper.EndExecute(ar);
						// Without a validator, a call that completes without throwing counts as
						// success.
						if (successValidator == null)
						{
							successValidationResult.Success = true;
						}
						else
						{
							successValidator(successValidationResult);
						}
						if (!successValidationResult.Success)
						{
							// A rejected write becomes an exception, so it shares the catch path
							// that logs and shows the error.
							throw new Exception(errorMessage.Translation);
						}
					}
					catch (Exception ex)
					{
						Log.Exception(LogCat, ex, "");
						// The exception text is appended under errorMessage only if the result
						// already reports success when the throw happens; a validator rejection
						// shows errorMessage alone.
						ITranslatable text = (successValidationResult.Success ? string.Format("{0}{1}{2}", errorMessage.Translation, Environment.NewLine, ex.Message).WrapAsTranslatable() : errorMessage);
						SettingsViewModel.Instance.ShowError(text);
					}
					finally
					{
						// Runs in the finally block, so rollback or the success action happens
						// after any error display. The callback always runs last.
						if (successValidationResult.Success)
						{
							successAction?.Invoke();
						}
						else
						{
							failedAction?.Invoke();
						}
						callback?.Invoke();
					}
				});
			}
			catch (Exception ex)
			{
				Log.Exception(LogCat, ex, "");
				// Builds a format string from the English text plus newline and exception text,
				// rather than using the prepared translation.
				ITranslatable text = GetText.L._i(errorMessage.English + "{0}Error:{1}{2}", () => GetText.L.args(Environment.NewLine, ex.Message));
				SettingsViewModel.Instance.ShowError(text);
				failedAction?.Invoke();
				callback?.Invoke();
			}
		}

		private void OnRealtimeEnabledAtStartup()
		{
			OnPropertyChanged("RealtimeEnabledAtStartup");
		}

		/// <summary>
		/// ShowCustomExtensionBox depends on the selection, so both names are raised together.
		/// </summary>
		private void InvalidateOnAccessFileExtensionProperties()
		{
			OnPropertyChanged(new string[]
			{
				"SelectedOnAccessFileExtensions",
				"ShowCustomExtensionBox"
			});
		}

		private void InvalidateDefinitionUpdateIntervalProperties()
		{
			OnPropertyChanged("SelectedDefintionUpdateInterval");
		}

		private void InvalidateOnAccessDetectedActionProperties()
		{
			OnPropertyChanged("SelectedOnAccessDetectedAction");
		}

		/// <summary>
		/// Bound to the add-file command; anything other than a non-empty string is ignored.
		/// </summary>
		private void AddExcludedOnAccessFile(object param = null)
		{
			if (param is string path && !string.IsNullOrEmpty(path))
			{
				AddExclusion(path, PathSelectorMode.Files);
			}
		}

		private void AddExcludedOnAccessFolder(object param = null)
		{
			if (param is string path && !string.IsNullOrEmpty(path))
			{
				AddExclusion(path, PathSelectorMode.Folders);
			}
		}

		private void AddExcludedOnAccessProcess(object param = null)
		{
			if (param is string path && !string.IsNullOrEmpty(path))
			{
				AddExclusion(path, PathSelectorMode.ExecutableFiles);
			}
		}

		/// <summary>
		/// Sends one path to the matching service exclusion method. Only Files, Folders and
		/// ExecutableFiles are handled; any other mode sends nothing.
		/// </summary>
		private void AddExclusion(string path, PathSelectorMode addType)
		{
			try
			{
				bool success = true;
				IpcClients.Invoke(delegate(IAntivirusService av)
				{
					success = false;
					switch (addType)
					{
					case PathSelectorMode.Files:
						success = av.Wrapper().AddFilesOnAccessExclusions(path);
						break;
					case PathSelectorMode.Folders:
						success = av.Wrapper().AddFoldersOnAccessExclusions(path);
						break;
					case PathSelectorMode.ExecutableFiles:
						success = av.Wrapper().AddProcessesOnAccessExclusions(path);
						break;
					}
				}, delegate(IAsyncResult ar)
				{
					try
					{
						IpcClients.EndInvoke(ar);
					}
					catch (Exception ex)
					{
						Log.Exception(LogCat, ex, "");
						ShowAddExclusionError(ex);
					}
				});
			}
			catch (Exception ex)
			{
				Log.Exception(LogCat, ex, "");
				ShowAddExclusionError(ex);
			}
			// Picks the message for the exclusion kind. For a mode outside the three handled ones,
			// text stays null.
			void ShowAddExclusionError(Exception ex)
			{
				ITranslatable text = null;
				switch (addType)
				{
				case PathSelectorMode.Files:
					text = GetText.L._i("{0}Failed to add files to the real-time protection exclude list:{1}{2}", () => GetText.L.args(Environment.NewLine, ex.Message));
					break;
				case PathSelectorMode.Folders:
					text = GetText.L._i("{0}Failed to add folders to the real-time protection exclude list:{1}{2}", () => GetText.L.args(Environment.NewLine, ex.Message));
					break;
				case PathSelectorMode.ExecutableFiles:
					text = GetText.L._i("{0}Failed to add processes to the real-time protection exclude list:{1}{2}", () => GetText.L.args(Environment.NewLine, ex.Message));
					break;
				}
				SettingsViewModel.Instance.ShowError(text);
			}
		}

		/// <summary>
		/// Bound to the delete-file command; non-string or empty parameters are ignored.
		/// </summary>
		private void DeleteExcludedOnAccessFile(object param = null)
		{
			if (param is string path && !string.IsNullOrEmpty(path))
			{
				RemoveExclusion(path, PathSelectorMode.Files);
			}
		}

		private void DeleteExcludedOnAccessFolder(object param = null)
		{
			if (param is string path && !string.IsNullOrEmpty(path))
			{
				RemoveExclusion(path, PathSelectorMode.Folders);
			}
		}

		private void DeleteExcludedOnAccessProcess(object param = null)
		{
			if (param is string path && !string.IsNullOrEmpty(path))
			{
				RemoveExclusion(path, PathSelectorMode.ExecutableFiles);
			}
		}

		/// <summary>
		/// Processes use their own removal call. Every other mode goes to path removal, whose flag
		/// is true only for Files, so Folders passes false.
		/// </summary>
		private void RemoveExclusion(string path, PathSelectorMode removeType)
		{
			try
			{
				IpcClients.Invoke(delegate(IAntivirusService av)
				{
					if (removeType == PathSelectorMode.ExecutableFiles)
					{
						av.Wrapper().RemoveProcessOnAccessExclusions(path);
					}
					else
					{
						av.Wrapper().RemovePathOnAccessExclusions(path, removeType == PathSelectorMode.Files);
					}
				}, delegate(IAsyncResult ar)
				{
					try
					{
						IpcClients.EndInvoke(ar);
					}
					catch (Exception ex)
					{
						Log.Exception(LogCat, ex, "");
						ShowRemoveExclusionError(ex);
					}
				});
			}
			catch (Exception ex)
			{
				Log.Exception(LogCat, ex, "");
				ShowRemoveExclusionError(ex);
			}
			void ShowRemoveExclusionError(Exception ex)
			{
				ITranslatable text = null;
				switch (removeType)
				{
				case PathSelectorMode.Files:
					text = GetText.L._i("{0}Failed to remove files from the real-time protection exclude list:{1}{2}", () => GetText.L.args(Environment.NewLine, ex.Message));
					break;
				case PathSelectorMode.Folders:
					text = GetText.L._i("{0}Failed to remove folders from the real-time protection exclude list:{1}{2}", () => GetText.L.args(Environment.NewLine, ex.Message));
					break;
				case PathSelectorMode.ExecutableFiles:
					text = GetText.L._i("{0}Failed to remove processes from the real-time protection exclude list:{1}{2}", () => GetText.L.args(Environment.NewLine, ex.Message));
					break;
				}
				SettingsViewModel.Instance.ShowError(text);
			}
		}

		/// <summary>
		/// Gate for the path selector: the failover folder can change only when the admin check
		/// passes.
		/// </summary>
		private bool AllowQuaratineFailoverFolderChange()
		{
			return UserEnvironment.PerformAdminCheck();
		}

		/// <summary>
		/// Ignores a null or empty path; reverting goes through RevertQuarantineFailoverFolder
		/// instead.
		/// </summary>
		private void SelectQuarantineFailoverFolder(object parameter = null)
		{
			if (parameter is string path && !string.IsNullOrEmpty(path))
			{
				UpdateQuarantineFailoverFolder(path);
			}
		}

		/// <summary>
		/// Shows the default location at once, then asks the service to clear the custom one. If
		/// that fails, the stored info redraws the previous custom path.
		/// </summary>
		private void RevertQuarantineFailoverFolder(object parameter = null)
		{
			UpdateRestoreFailoverLocationGui(_quarantineRestoreInfo, forceDefaultValue: true);
			UpdateQuarantineFailoverFolder(null);
		}

		/// <summary>
		/// A null or empty directory means "use the default". HasCustomQuarantineFailoverFolder is
		/// set before the service answers and is corrected by the failure path.
		/// </summary>
		private void UpdateQuarantineFailoverFolder(string newDirectory)
		{
			HasCustomQuarantineFailoverFolder = !string.IsNullOrEmpty(newDirectory);
			bool success = false;
			UpdateAvProperty(delegate(IAntivirusService av)
			{
				success = av.Wrapper().SetQuarantineFailoverLocation(newDirectory);
			}, delegate
			{
				// The new location is remembered only after the service accepts it, so a failed
				// change keeps the old one for redrawing.
				_quarantineRestoreInfo.UserSpecifiedRestoreLocation = newDirectory;
				try
				{
					// Checks the drive type of the path's root; for example, a folder on a drive
					// whose root is a removable volume triggers the warning. Errors from invalid
					// paths are only logged.
					if (!string.IsNullOrEmpty(newDirectory) && new DriveInfo(new DirectoryInfo(newDirectory).Root.FullName).DriveType == DriveType.Removable)
					{
						ShowRemovableDriveWarning();
					}
				}
				catch (Exception ex)
				{
					Log.Exception(LogCat, ex, "");
				}
			}, delegate
			{
				// Redraws from the stored info, which still holds the previous location because
				// the success action did not run.
				UpdateRestoreFailoverLocationGui(_quarantineRestoreInfo);
			}, string.IsNullOrEmpty(newDirectory) ? GetText.L._i("Failed to revert quarantine restore failover folder.", (Func<LArgsInfo>)null) : GetText.L._i("Failed to update quarantine restore failover folder to: {0}", () => GetText.L.args(newDirectory)), delegate(SuccessValidationResult v)
			{
				v.Success = success;
			});
		}

		/// <summary>
		/// The default location is always built from the field's folder name, not the parameter's,
		/// joined to the user's desktop path. With display name N this gives the desktop folder
		/// plus "N File Quarantine Failover".
		/// </summary>
		private void UpdateRestoreFailoverLocationGui(QuarantineRestoreInfo quarantineRestoreInfo, bool forceDefaultValue = false)
		{
			try
			{
				// A null user location, or a forced default, selects the desktop folder; an empty
				// string is still treated as a custom path here.
				bool isUsingDefaultLocation = forceDefaultValue || quarantineRestoreInfo.UserSpecifiedRestoreLocation == null;
				string restoreLocation = (isUsingDefaultLocation ? Path.Combine(UserEnvironment.UserDesktopPath, _quarantineRestoreInfo.DefaultDesktopDirectoryName) : quarantineRestoreInfo.UserSpecifiedRestoreLocation);
				// The bound properties change on the UI dispatcher, since callers may be on an IPC
				// completion thread.
				SafeInvoker.SafeInvoke(Application.Current.Dispatcher, delegate
				{
					HasCustomQuarantineFailoverFolder = !isUsingDefaultLocation;
					QuarantineFallbackFolders = new ObservableCollection<string> { restoreLocation };
				});
			}
			catch (Exception ex)
			{
				Log.Exception(LogCat, ex, "Error updating quarantine restore failover directory GUI.");
			}
		}

		/// <summary>
		/// Shows an error lightbox warning about a removable drive; it does not undo the change
		/// already accepted by the service.
		/// </summary>
		public void ShowRemovableDriveWarning()
		{
			ITranslatable message = GetText.L._i("Selecting a removable drive as your new restoration location is not recommended as it may cause userstate compatibility problems, issues after restoring the automatic restoration location, and during restoration if the drive is removed.\n\nIt is recommended to select a different drive or just leave it as the default location (Desktop\\{0} File Quarantine Failover).", () => GetText.L.args(Loadable<Config>.Instance.BrandDisplayName));
			MainWindowViewModel.Instance.ShowErrorLightbox(message);
		}

		/// <summary>
		/// Raised only after the service accepts a change that is also written to local settings,
		/// so handlers can persist it.
		/// </summary>
		protected virtual void OnSaveState()
		{
			this.SaveState?.Invoke(this, EventArgs.Empty);
		}
	}
}
