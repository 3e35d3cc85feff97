using aga;
using JalleLix;
using Branding.Desktop;
using GetText;
using GUI.Win.Notifications.Args;
using GUI.Win.Util;
using GUI.Win.ViewModel;
using GUI.Win.ViewModel.Settings;
using GUI.Win.ViewModel.SmartScan;
using SharedDesktop.Notifications.EventArgs;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.Api.Requests;
using CyleRia.User;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Utilizr;
using Utilizr.Async;
using Utilizr.Logging;
using Utilizr.Util;
using Utilzr.WPF;

namespace GUI.Win.Notifications.Tray
{
	public class FirstThreat : UserControl, INotification, INotifyPropertyChanged, IComponentConnector
	{
		private readonly FirstThreatNotificationEventArgs _args;

		internal StackPanel LayoutRoot;

		private bool _contentLoaded;

		public event EventHandler CloseNotification;

		public event PropertyChangedEventHandler PropertyChanged;

		public event EventHandler Actioned;

		public SharedDesktop.Notifications.EventArgs.AbstractToastNotificationEventArgs Args => _args;

		public ICommand ButtonCommand
		{
			get;
		}

		public ICommand CloseCommand
		{
			get;
		}

		public string Icon
		{
			get
			{
				if (_args.Category == ScanItemCategory.Phishing)
				{
					return ati.xX();
				}
				return ati.xx();
			}
		}

		public ITranslatable HeaderText
		{
			get
			{
				if (_args.Category == ScanItemCategory.Symlink)
				{
					return L._i(ati.LE(), null);
				}
				if (_args.Category == ScanItemCategory.Pua)
				{
					return L._i(ati.xY(), null);
				}
				return L._i(ati.xy(), null);
			}
		}

		public string SubheaderText
		{
			get
			{
				if (_args.Category == ScanItemCategory.Phishing)
				{
					return L._(ati.xZ(), Loadable<Config>.Instance.BrandDisplayName);
				}
				if (_args.Category == ScanItemCategory.Pua)
				{
					string arg = ati.cM();
					return L._(ati.Ya(), arg, Loadable<Config>.Instance.BrandDisplayName, string.Format(ati.xz(), L._(ati.YA())), ati.cN(), ati.cO());
				}
				return L._(ati.YB(), Loadable<Config>.Instance.BrandDisplayName);
			}
		}

		public string FileText
		{
			get
			{
				string format = ati.Yb();
				if (_args.Category == ScanItemCategory.Phishing)
				{
					return string.Format(format, _args.ThreatType, L._(ati.YC()));
				}
				string fileName = Path.GetFileName(_args.FilePath)?.Replace(ati.Yc(), ati.i())?.Replace(ati.YD(), ati.i());
				string threatType = _args.ThreatType?.Replace(ati.Yc(), ati.i())?.Replace(ati.YD(), ati.i());
				return string.Format(format, fileName, threatType);
			}
		}

		public ITranslatable BannerText
		{
			get
			{
				double discount = Loadable<Account>.Instance.DiscountPercentage / 100.0;
				if (discount > 0.0 && discount < 1.0)
				{
					return L._i(ati.YE(), () => L.args(discount, Loadable<Config>.Instance.BrandDisplayName));
				}
				return L._i(ati.Yd(), () => L.args(Loadable<Config>.Instance.BrandDisplayName));
			}
		}

		public string FilePath => _args.FilePath;

		public ITranslatable ButtonText
		{
			get;
		} = L._i(ati.eJ());

		public FirstThreat(FirstThreatNotificationEventArgs args)
		{
			InitializeComponent();
			_args = args;
			LayoutRoot.DataContext = this;
			CloseCommand = new RelayCommand(Close);
			ButtonCommand = new RelayCommand(Resolve);
			L.LocaleChanged += delegate
			{
				InitText();
			};
			SmartScanViewModel.ScanStateChanged += SmartScanViewModel_ScanStateChanged;
		}

		private void InitText()
		{
			OnPropertyChanged(ati.eb(), ati.mQ(), ati.aD(), ati.FG(), ati.Ye());
		}

		private void Close(object parameter = null)
		{
			OnCloseNotification();
		}

		private void Resolve(object parameter = null)
		{
			Engine.Win.SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.account_signin_index, SS_URL_ORIGIN.FIRST_THREAT_NOTIFICATION, SS_URL_ACTION.DEFAULT);
			OnCloseNotification();
			OnActioned();
		}

		private void SmartScanViewModel_ScanStateChanged(object sender, EventArgs e)
		{
			if (SmartScanViewModel.Instance.HasScanned)
			{
				OnCloseNotification();
				SmartScanViewModel.ScanStateChanged -= SmartScanViewModel_ScanStateChanged;
			}
		}

		protected virtual void OnCloseNotification()
		{
			this.CloseNotification?.Invoke(this, new EventArgs());
		}

		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (string propertyName in propertyNames)
			{
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected virtual void OnActioned()
		{
			this.Actioned?.Invoke(this, EventArgs.Empty);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(ati.YF(), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
                LayoutRoot = (StackPanel)target;
            }
			else
			{
				_contentLoaded = true;
			}
		}
	}
	public class FreeEditionTrialOffer : UserControl, INotifyPropertyChanged, INotification, IComponentConnector
	{
		private enum Mode
		{
			Invite,
			Upgrading,
			Success,
			Failure
		}

		private Mode _guiMode;

		private double _estimatedProgress;

		private readonly ProgressEstimator _estimator;

		private SharedDesktop.Notifications.EventArgs.AbstractToastNotificationEventArgs _args;

		internal Grid LayoutRoot;

		private bool _contentLoaded;

		public event EventHandler CloseNotification;

		public event EventHandler Actioned;

		public SharedDesktop.Notifications.EventArgs.AbstractToastNotificationEventArgs Args => _args;

		public event PropertyChangedEventHandler PropertyChanged;

		private Mode GuiMode
		{
			get
			{
				return _guiMode;
			}
			set
			{
				if (_guiMode != value)
				{
					_guiMode = value;
					this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.Rs()));
					this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.Rt()));
					this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.RT()));
					this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.RS()));
					this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.aT()));
					this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.x()));
					this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.aD()));
				}
			}
		}

		public double EstimatedProgress
		{
			get
			{
				return _estimatedProgress;
			}
			set
			{
				if (_estimatedProgress != value)
				{
					_estimatedProgress = value;
					this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.RJ()));
				}
			}
		}

		public bool ShowInvite => GuiMode == Mode.Invite;

		public bool ShowUpgrading => GuiMode == Mode.Upgrading;

		public bool ShowSuccess => GuiMode == Mode.Success;

		public bool ShowFailure => GuiMode == Mode.Failure;

		public int TrialLength => Loadable<Account>.Instance.EvaluationLength;

		public ITranslatable Title
		{
			get
			{
				if (ShowUpgrading)
				{
					return L._i(ati.Yf());
				}
				if (ShowSuccess)
				{
					return L._i(ati.YG());
				}
				if (ShowFailure)
				{
					return L._i(ati.Yg());
				}
				return L._ip(ati.YH(), ati.Yh(), () => TrialLength, () => L.args(Environment.NewLine, TrialLength));
			}
		}

		public ITranslatable Message
		{
			get
			{
				if (ShowUpgrading)
				{
					return L._ip(ati.YI(), ati.YI(), () => TrialLength, () => L.args(TrialLength, Loadable<Config>.Instance.BrandDisplayName));
				}
				if (ShowSuccess)
				{
					return L._ip(ati.Yi(), ati.YJ(), () => TrialLength, () => L.args(TrialLength));
				}
				if (ShowFailure)
				{
					return L._i(ati.Yj());
				}
				return L._ip(ati.YK(), ati.YK(), () => TrialLength, () => L.args(TrialLength));
			}
		}

		public ITranslatable ButtonText
		{
			get
			{
				if (ShowUpgrading)
				{
					return L._i(ati.Yk());
				}
				if (ShowSuccess || ShowFailure)
				{
					return L._i(ati.Nr());
				}
				return L._i(ati.YL());
			}
		}

		public ICommand CloseCommand
		{
			get;
		}

		public ITranslatable DeclineButtonText
		{
			get;
		} = L._i(ati.jq());

		public FreeEditionTrialOffer(EvalutationUpgradeOfferEventArgs args)
		{
			InitializeComponent();
			_args = args;
			LayoutRoot.DataContext = this;
			CloseCommand = new RelayCommand(OnCloseNotification);
			_estimator = new ProgressEstimator(new ProgressEstimatorSegment(10000L));
			_estimator.PercentChanged += delegate
			{
				EstimatedProgress = _estimator.Percent;
			};
			Engine.Win.SSApp.AppState.AccountTypeChanged += AppState_AccountTypeChanged;
			if (args.AutoUpgrade)
			{
				base.Loaded += delegate
				{
					ButtonClicked(this, EventArgs.Empty);
				};
			}
			L.LocaleChanged += delegate
			{
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.aT()));
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.x()));
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.aD()));
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ati.FH()));
			};
		}

		private void AppState_AccountTypeChanged(object sender, EventArgs e)
		{
			if (ShowInvite && !Loadable<Account>.Instance.IsFreeScanTrial)
			{
				OnCloseNotification();
			}
		}

		private void ButtonClicked(object sender, EventArgs e)
		{
			if (GuiMode == Mode.Success || GuiMode == Mode.Failure)
			{
				OnCloseNotification();
				OnActioned();
				return;
			}
			try
			{
				GuiMode = Mode.Upgrading;
				EstimatedProgress = 0.0;
				_estimator.Start();
				AsyncHelper.BeginExecute(DoUpgrade, delegate (IAsyncResult ar)
				{
					try
					{
						AsyncHelper.EndExecute(ar);
					}
					catch (Exception ex)
					{
						Log.Exception(ex, ati.i());
						GuiMode = Mode.Failure;
						_estimator.Finished(success: true);
					}
				}, true, null);
			}
			catch (Exception ex)
			{
				GuiMode = Mode.Failure;
				_estimator.Finished(success: true);
				Log.Exception(ex, ati.i());
			}
			OnActioned();
		}

		private void DoUpgrade()
		{
			GuiMode = (Engine.Win.SSApp.AppState.APIClient.ExecuteRequest(new SendUserTrialRequest()).Result.result ? Mode.Success : Mode.Failure);
			_estimator.Finished(success: true);
		}

		protected virtual void OnCloseNotification(object paramter = null)
		{
			this.CloseNotification?.Invoke(this, EventArgs.Empty);
			Engine.Win.SSApp.AppState.AccountTypeChanged -= AppState_AccountTypeChanged;
		}

		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (string propertyName in propertyNames)
			{
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected virtual void OnActioned()
		{
			this.Actioned?.Invoke(this, EventArgs.Empty);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(ati.Yl(), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
                LayoutRoot = (Grid)target;
                break;
			case 2:
				((AppButton)target).ButtonClicked += ButtonClicked;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
	public class RemovableDriveConnected : UserControl, INotification, INotifyPropertyChanged, IComponentConnector
	{
		private readonly RemovableDriveConnectedNotificationEventArgs _args;

		internal StackPanel LayoutRoot;

		private bool _contentLoaded;

		public event EventHandler CloseNotification;

		public event PropertyChangedEventHandler PropertyChanged;

		public event EventHandler Actioned;

		public SharedDesktop.Notifications.EventArgs.AbstractToastNotificationEventArgs Args => _args;

		public ITranslatable ScanNoThanks => L._i(ati.nD());

		public ITranslatable ScanStartScan => L._i(ati.YM());

		public string Icon => ati.xx();

		public ITranslatable HeaderText => L._i(ati.Ym());

		public ITranslatable SubheaderText => L._i(ati.YN(), () => L.args(Loadable<Config>.Instance.BrandDisplayName));

		public string RemovableDriveText => _args.DriveModel + ati.d() + _args.DrivePath;

		public ICommand ButtonCommand
		{
			get;
		}

		public ICommand CloseCommand
		{
			get;
		}

		public ICommand ScanStartScanCommand
		{
			get;
		}

		public ICommand NotificationsCommand
		{
			get;
		}

		public ITranslatable NotificationsButtonText
		{
			get;
		} = L._i(ati.Yn());

		public RemovableDriveConnected(RemovableDriveConnectedNotificationEventArgs args)
		{
			InitializeComponent();
			_args = args;
			LayoutRoot.DataContext = this;
			CloseCommand = new RelayCommand(Close);
			ScanStartScanCommand = new RelayCommand(Start);
			NotificationsCommand = new RelayCommand(OpenNotifications);
			L.LocaleChanged += delegate
			{
				InitText();
			};
		}

		private void InitText()
		{
			OnPropertyChanged(ati.eb(), ati.mQ(), ati.YO(), ati.Yo(), ati.YP());
		}

		private void Close(object parameter = null)
		{
			OnCloseNotification();
		}

		private void Start(object parameter = null)
		{
			if (!string.IsNullOrWhiteSpace(_args.DrivePath))
			{
				string root = Path.GetPathRoot(_args.DrivePath);
				MalwareScanViewModel.Instance.StartCustomScanWithPreferences(new List<string>
				{
					root
				});
			}
			Close();
			this.Actioned?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnCloseNotification()
		{
			this.CloseNotification?.Invoke(this, new EventArgs());
		}

		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (string propertyName in propertyNames)
			{
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void OpenNotifications(object parameter = null)
		{
			MainWindowViewModel.Instance.ShowSettingsPage(NotificationSettingsViewModel.Instance);
			try
			{
				Mutexes.ShowApp.Set();
			}
			catch (Exception)
			{
            }
			Close();
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(ati.Yp(), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
                LayoutRoot = (StackPanel)target;
            }
			else
			{
				_contentLoaded = true;
			}
		}
	}
	public class SafeFile : UserControl, INotification, IComponentConnector
	{
		private readonly SafeFileScannedNotificationViewModel _vm;

		internal StackPanel LayoutRoot;

		private bool _contentLoaded;

		public event EventHandler CloseNotification;

		public event EventHandler Actioned;

		public SharedDesktop.Notifications.EventArgs.AbstractToastNotificationEventArgs Args => _vm;

		public SafeFile(SafeFileScannedNotificationViewModel vm)
		{
			InitializeComponent();
			LayoutRoot.DataContext = (_vm = vm);
			_vm.CloseCommand = new RelayCommand(delegate
			{
				this.CloseNotification?.Invoke(this, EventArgs.Empty);
			});
		}

		protected virtual void OnActioned()
		{
			this.Actioned?.Invoke(this, EventArgs.Empty);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(ati.YQ(), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[GeneratedCode("PresentationBuildTasks", "4.8.1.0")]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
                LayoutRoot = (StackPanel)target;
            }
			else
			{
				_contentLoaded = true;
			}
		}
	}
}
