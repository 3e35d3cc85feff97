/*
 * Backs the realtime "file blocked" popup with a collection of blocked files that can grow, and
 * derives its title, subtitle and body text from how many files there are and from the first one.
 * The constructor adds the first detection, re-raises the text properties whenever the collection
 * changes, wires the four commands and subscribes to account-type, logout and locale events.
 * ShowWindow opens a window bound to this instance, but only when the antivirus-messages setting
 * is on. Every close path goes through CloseWindow, which drops the window and reports the threats
 * as dismissed to the protection status view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Branding.Desktop;
using Engine.Win;
using GetText;
using GUI.Win.Model;
using GUI.Win.Util;
using GUI.Win.View;
using SharedDesktop;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.User;
using Utilizr;
using Utilizr.Logging;
using Utilzr.WPF;

namespace GUI.Win.ViewModel
{
	public class RealtimeBlockedViewModel : ParentViewModel
	{
		public ITranslatable Title => L._ip("Aura prevented the execution of this file:", "Aura prevented the execution of these files:", () => ThreatsBlocked.Count);

		public ITranslatable Subtitle => !MultipleThreats ? L._i("Aura {0} security based on Dalrotia technology has blocked the following potentially suspicious object or application:", () => L.args(Config.Instance.BrandDisplayName)) : L._i("Aura {0} security based on Dalrotia technology blocked the following potentially suspicious objects or applications:", () => L.args(Config.Instance.BrandDisplayName));

		public string MainText
		{
			get
			{
				// With several files the text is the count, a newline and a plural sentence; for 3
				// files this is "3", a newline, two line breaks, then "The detections include
				// <Bold>3</Bold> threats.". With one file it shows the file name, then "Detection
				// type:" followed by the first file's threat name.
				if (MultipleThreats)
				{
					string countDetection = string.Format("{0}", ThreatsBlocked.Count);
					string threatsTranslatable = L._p("The detections include <Bold>{0}</Bold> threat.", "The detections include <Bold>{0}</Bold> threats.", ThreatsBlocked.Count);
					string threatsMessage = $"<LineBreak /><LineBreak /> {threatsTranslatable}";
					return $"{countDetection}{Environment.NewLine}{threatsMessage}";
				}
				else
				{
					string line1 = $"<LineBreak /><LineBreak /> {ThreatName}";
					string line2 = $"Detection type: {ThreatType}";
					return $"{line1}{Environment.NewLine}{line2}";
				}
			}
		}

		public string Footer => $"{Text.SafeBrandedEvaulationTrialMessage.Translation}{Environment.NewLine}{L._i("Activation is required for real-life protection.").Translation}";

		public ITranslatable ButtonText
		{
			get
			{
				// The detailed view always shows "Register Product"; otherwise the label depends
				// on whether the account is an evaluation trial.
				if (ShowingDetailedView) return L._i("Register Product");

				return Account.Instance.IsEvaluationTrial ? L._i("Activate") : L._i("OK");
			}
		}

		public ICommand ButtonCommand { get; }

		public ICommand ShowDetailedViewCommand { get; }

		public ICommand CloseWindowCommand { get; }

		public ICommand TrayHeaderMouseLeftDownCommand { get; }

        //Using ObservableCollection is essential. If we add items to it, the UI needs to be updated
		public ObservableCollection<IBlockedFile> ThreatsBlocked { get; }

		/// <summary>
		/// One file, or an empty collection, counts as a single threat.
		/// </summary>
		public bool MultipleThreats => ThreatsBlocked.Count > 1;

        /// <summary>
        /// These read the first entry only, and return null when the collection is empty.
        /// </summary>
        public string ThreatName => ThreatsBlocked?.FirstOrDefault()?.FileName;

        public string ThreatPath => ThreatsBlocked?.FirstOrDefault()?.FilePath;

        public string ThreatType => ThreatsBlocked?.FirstOrDefault()?.ThreatName;

		public ITranslatable ThreatNameHeader { get; } = L._i("File/Program");

		public ITranslatable ThreatTypeHeader { get; } = L._i("Detection type");

		public bool ShowFooter => Account.Instance.IsEvaluationTrial;

        private bool _showingDetailedView;
		public bool ShowingDetailedView
		{
			get => _showingDetailedView;
			set
			{
				if (_showingDetailedView == value)
				{
					return;
				}

				_showingDetailedView = value;
				OnPropertyChanged(nameof(ShowingDetailedView));
				// ButtonText depends on this flag, so it is re-raised alongside it.
				OnPropertyChanged(nameof(ButtonText));
			}
		}

		private RealtimeCallbackWindow _window;

		public RealtimeCallbackWindow Window
		{
			get => _window;
			private set
			{
				if (Equals(_window, value))
				{
					return;
				}
				_window = value;
				OnPropertyChanged(nameof(Window));
			}
		}

		/// <summary>
		/// Passing null leaves ThreatsBlocked empty, which the null-tolerant Threat* properties
		/// allow.
		/// </summary>
		[Obsolete("Use constructor with parameter. This is only here for WPF designer support")]
		public RealtimeBlockedViewModel() : this(null)
		{
		}

		//Constructor requires a file, to prevent Window from being created with no files.
		//One or more files is required to ever call the window constructor and thus the view model.
		public RealtimeBlockedViewModel(IBlockedFile initialDetection)
		{
			ThreatsBlocked = new ObservableCollection<IBlockedFile>();

			if(initialDetection != null) ThreatsBlocked.Add(initialDetection);
			// The handler is attached after the initial add, so only later adds and removes raise
			// these notifications.
			ThreatsBlocked.CollectionChanged += (s, e) =>
			{
				OnPropertyChanged(nameof(Title), nameof(Subtitle), nameof(MainText), nameof(ThreatName), nameof(ThreatType), nameof(MultipleThreats), nameof(ThreatPath));
			};

			ShowDetailedViewCommand = new RelayCommand(ShowDetailedView);
			ButtonCommand = new RelayCommand(NotificationButton);
			CloseWindowCommand = new RelayCommand(CloseWindow);
			TrayHeaderMouseLeftDownCommand = new RelayCommand(DragWindow);

			// ButtonText and Footer depend on the trial state, so a change of account type
			// refreshes all text as well as the footer visibility.
			SSApp.AppState.AccountTypeChanged += (s, e) =>
			{
				InitText();
				OnPropertyChanged(nameof(ShowFooter));
			};

			// Logging out closes the popup through the same path as the buttons, so the dismissal
			// is reported too.
			SSApp.AppState.LoggedOut += (s, e) =>
			{
				CloseWindow();
			};

			L.LocaleChanged += (s, e) =>
			{
				InitText();
			};
		}

		private void InitText()
		{
			OnPropertyChanged(nameof(MainText), nameof(Subtitle), nameof(Title), nameof(Footer), nameof(ButtonText), nameof(ThreatNameHeader), nameof(ThreatTypeHeader));
		}

		public bool ShowWindow(string appCenterTrackingType)
		{
			// Returns false without creating a window, so the caller can tell whether the popup
			// was actually shown.
			if (!SharedDesktop.Settings.Instance.ShowAntivirusMessages)
			{
				return false;
			}

			// Each call builds a new window, binds it to this view model and replaces the stored
			// reference.
			Window = new RealtimeCallbackWindow
			{
				DataContext = this
			};

			Window.Show();

			//Track how many times we see this
			Engine.Win.AppCenterHelper.TrackEvent($"Realtime {appCenterTrackingType} Popup Shown");

			return true;
		}

		private void NotificationButton(object parameter = null)
		{
			// The activation link is opened and the event tracked only in the compact view during
			// a trial; every press then closes the window.
			if (!ShowingDetailedView && Account.Instance.IsEvaluationTrial)
			{
				SSApp.AppState.WebsiteLinks.LoginToWebsite(SS_URL.Activate, SS_URL_ORIGIN.threatDetection);

				Engine.Win.AppCenterHelper.TrackEvent("threatDetection popup: register button");
			}

			CloseWindow();
		}

		private void ShowDetailedView(object parameter = null)
		{
			ShowingDetailedView = true;
		}

		private void CloseWindow(object parameter = null)
		{
            // Clearing the reference makes later closes and drags do nothing, but the dismissal is
            // still reported on every call.
            Window?.Close();
            Window = null;

            ProtectionStatusViewModel.Instance.RealtimeThreatsDismissed();
        }

		private void DragWindow(object parameter = null)
		{
			// DragMove is reached from the tray header mouse-down command, since it needs the left
			// button held.
			Window?.DragMove();
		}
	}
}
