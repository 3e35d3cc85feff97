/*
 * Drives a three-step lightbox wizard for first-time password vault setup: choose a master
 * password, optionally import Chrome passwords, then show a completion page. The lightbox's main
 * button acts according to State. Setting the master password and importing both run through
 * AsyncHelper.BeginExecute, and their completion callbacks move State forward through
 * GoToNextLightBoxPage, which skips the import page when no Chrome key or passwords were found.
 * IsSettingMasterPassword and IsImportingFromChrome are busy flags, checked and set under
 * lock(this), and they disable the lightbox buttons while set. The view supplies the password text
 * through PwdDelegate and PwdConfirmDelegate, which are called without null checks.
 */
using System;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Branding.Desktop;
using PWM;
using GUI.Win.View.PasswordManager.LightboxContent;
using GUI.Win.Util;
using GetText;
using Utilizr.Async;
using Utilzr.WPF;
using Utilzr.WPF.Model;
using Utilzr.WPF.Util;
using SharedDesktop.Website;
using CyleRia;
using CyleRia.User;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Validation;
using Utilzr;
using Utilzr.WPF;
using System.Security;
using System.Windows.Threading;
using Engine.Win;

namespace GUI.Win.ViewModel
{
	public class PasswordVaultSetupViewModel : ParentViewModel, ILightBoxHeaderViewModel, ILightBoxFooterViewModel
	{
		#region Inner Types

		/// <summary>
		/// Declaration order is the wizard order: GoToNextLightBoxPage moves forward by adding one
		/// to the integer value, so reordering members changes the flow.
		/// </summary>
		public enum SetupState
		{
			SetMasterPassword,
			ImportPasswords,
			Complete
		}

		#endregion

		#region Fields

		private bool isSettingMasterPassword;
		private bool hasChromeEncKey;
		private int chromePasswordCount;
		private int chromePasswordImportedCount;
		private bool isImportingFromChrome;
		private SetupState state;
		private bool hasTotalPassword;

		/// <summary>
		/// Called each time the password text is needed, so the text is read from the view on
		/// demand rather than copied into a field here.
		/// </summary>
		private Func<string> pwdDelegate;
		private Func<string> pwdConfirmDelegate;

		/// <summary>
		/// Creates the SetupView bound to this instance only when first needed; GetStarted passes
		/// it to the lightbox.
		/// </summary>
		private readonly LazyUI _guiSetup;

		#endregion

		/// <summary>
		/// Raised on the dispatcher once the master password has been set and the wizard has moved
		/// past the password step.
		/// </summary>
		public event EventHandler MasterPwdConfigured;

		#region Members

		public PasswordVaultViewModel PasswordVaultVm { get; }

		/// <summary>
		/// Also notifies LightBoxButtonsEnabled, because that property is computed from this flag.
		/// </summary>
		public bool IsSettingMasterPassword
		{
			get { return isSettingMasterPassword; }

			set
			{
				if (isSettingMasterPassword == value)
				{
					return;
				}

				isSettingMasterPassword = value;
				OnPropertyChanged(nameof(IsSettingMasterPassword));
				OnPropertyChanged(nameof(LightBoxButtonsEnabled));
			}
		}

		/// <summary>
		/// Is there a Chrome encryption key on the system?
		/// </summary>
		public bool HasChromeEncKey
		{
			get { return hasChromeEncKey; }

			private set
			{
				if (hasChromeEncKey == value)
				{
					return;
				}

				hasChromeEncKey = value;
				OnPropertyChanged(nameof(HasChromeEncKey));
			}
		}

		/// <summary>
		/// Has no notification of its own; the ChromePasswordCount setter raises it.
		/// </summary>
		public bool HasChromePasswords => ChromePasswordCount > 0;

		/// <summary>
		/// Assigned inside the background work started by SetMasterPassword. Its setter refreshes
		/// the progress, status and subheader texts that depend on it.
		/// </summary>
		public int ChromePasswordCount
		{
			get { return chromePasswordCount; }

			set
			{
				if (chromePasswordCount == value)
				{
					return;
				}

				chromePasswordCount = value;
				OnPropertyChanged(nameof(ChromePasswordCount));
				OnPropertyChanged(nameof(ChromePasswordImportPercent));
				OnPropertyChanged(nameof(ImportStatusText));
				OnPropertyChanged(nameof(LightBoxSubheaderText));
				OnPropertyChanged(nameof(HasChromePasswords));
			}
		}

		public int ChromePasswordImportedCount
		{
			get { return chromePasswordImportedCount; }

			set
			{
				if (chromePasswordImportedCount == value)
				{
					return;
				}

				chromePasswordImportedCount = value;
				OnPropertyChanged(nameof(ChromePasswordImportPercent));
				OnPropertyChanged(nameof(ImportStatusText));
				OnPropertyChanged(nameof(ChromePasswordImportedCount));
			}
		}

		/// <summary>
		/// A fraction, not a percentage: 15 imported out of 60 gives 0.25. A zero count returns 0
		/// instead of dividing by zero, which in double arithmetic would give NaN.
		/// </summary>
		public double ChromePasswordImportPercent =>
			ChromePasswordCount > 0 ? (double)ChromePasswordImportedCount / ChromePasswordCount : 0;

		public bool IsImportingFromChrome
		{
			get { return isImportingFromChrome; }

			set
			{
				if (isImportingFromChrome == value)
				{
					return;
				}

				isImportingFromChrome = value;
				OnPropertyChanged(nameof(IsImportingFromChrome));
				OnPropertyChanged(nameof(LightBoxButtonsEnabled));
			}
		}

		/// <summary>
		/// Every property computed from State is notified here so the visible page, the header
		/// texts and the Skip button switch together.
		/// </summary>
		public SetupState State
		{
			get { return state; }

			set
			{
				if (state == value)
				{
					return;
				}

				state = value;
				OnPropertyChanged(nameof(State));
				OnPropertyChanged(nameof(LightBoxHeaderText));
				OnPropertyChanged(nameof(LightBoxSubheaderText));
				OnPropertyChanged(nameof(ShowLightBoxSecondaryButton));
				OnPropertyChanged(nameof(ShowingMasterPasswordSetup));
				OnPropertyChanged(nameof(ShowingChromeImport));
				OnPropertyChanged(nameof(ShowingSetupComplete));
				OnPropertyChanged(nameof(OfferUserTOTPA));
			}
		}

		/// <summary>
		/// The addon lookup uses ?., so a missing addon yields null, and null == false is false.
		/// The offer therefore needs a found addon the user lacks, no configured master password,
		/// and config support for the password extension.
		/// </summary>
		public bool OfferUserTOTPA => 
			Utilizr.Loadable<SharedDesktop.AddonStatus>.Instance.GetAddon(PlanCodes.PwdVault)?.UserHasAddon == false && 
			!PwdManager.IsMasterPasswordConfigured &&
			Utilizr.Loadable<Config>.Instance.SupportsPasswordExtension;

		#endregion

		#region Display Text
		public ITranslatable LightBoxHeaderText
		{
			get
			{
				if (State == SetupState.Complete)
					return L._i("Done!");

				if (State == SetupState.ImportPasswords)
					return L._i("Import");

				return L._i("Setup");
			}
		}

		public ITranslatable LightBoxSubheaderText
		{
			get
			{
				if (State == SetupState.Complete)
					return L._i("Your passwords are now safely encrypted with your master password");

				// The plural form is picked from ChromePasswordCount; the lambdas read the count
				// when the text is rendered, so it follows later changes.
				if (State == SetupState.ImportPasswords)
					return L._ip("You currently have 1 Chrome password available to import", "You currently have {0} Chrome passwords available to import",
						() => ChromePasswordCount, () => L.args(ChromePasswordCount));

				return L._i("You'll use both when you sign in to access your passwords");
			}
		}

		public ITranslatable LightBoxButtonText
		{
			get
			{
				return State == SetupState.Complete ? L._i("Close") : L._i("Next");
			}
		}

		/// <summary>
		/// Three values are passed but the format uses only the first two, so 15 of 60 shows as
		/// "15/60".
		/// </summary>
		public ITranslatable ImportStatusText => L._i("{0}/{1}", () => L.args(ChromePasswordImportedCount, ChromePasswordCount, ChromePasswordImportPercent));

		public ITranslatable IntroHeaderTop { get; } = L._i("To get started, nose around the");
        public ITranslatable IntroMessageTop { get; } = L._i("Every browser has a Password Vault, Google Chrome included.");
        public ITranslatable IntroHeaderBottom { get; } = L._i("Your Secure Lane Password Vault");
        public ITranslatable IntroMessageBottom { get; } = L._i("We secure your digital and online life with our VPN, antivirus and password manager. Every website you visit should be equipped with a Password Vault, especially Google Chrome.", () => L.args(Utilizr.Loadable<Config>.Instance.BrandDisplayName));
		public ITranslatable IntroStartButton { get; } = L._i("Let's do this!");

		public ITranslatable LightBoxSecondaryButtonText { get; } = L._i("Skip");

        public ITranslatable MasterPasswordWatermarkText { get; } = L._i("Master password");

        public ITranslatable ConfirmMasterPasswordWatermarkText { get; } = L._i("Confirm master password");

        public ITranslatable SetupCompleteTextImportant { get; } = L._i("Congratulations!");

        public ITranslatable SetupCompleteText { get; } = L._i("You now have a secure Password Vault - automatically saving your new and updated passwords for you. Enjoy!");
		#endregion

		#region Total PWD

		public ITranslatable TotalPasswordHeader { get; } = L._i("TotalPassword activation");

		public ITranslatable TotalPasswordText { get; } = L._i("TotalPassword is deactivated. This may impact switching PCs, but is fully functional.");

		public ICommand TotalPasswordCommand { get; }

		public ITranslatable TotalPasswordCompatibleText { get; } = L._i("Go to your Account Area to get more information, or to upgrade your Password Vault for better sync compatibility.");

		/// <summary>
		/// The two labels match the two branches of TotalPassword: "Manage" starts the login
		/// redirect, "Go to Account" opens the account page.
		/// </summary>
		public ITranslatable TotalPasswordButtonText
		{
			get
			{
				if (!HasTotalPassword)
				{
					return L._i("Manage");
				}
				return L._i("Go to Account");
			}
		}

		public bool HasTotalPassword
		{
			get { return hasTotalPassword; }

			set
			{
				if (hasTotalPassword == value)
				{
					return;
				}

				hasTotalPassword = value;
				OnPropertyChanged(nameof(HasTotalPassword));
				OnPropertyChanged(nameof(TotalPasswordButtonText));
			}
		}
		#endregion
		#region Commands

		public ICommand GetStartedCommand { get; }

		public ICommand LightBoxButtonCommand { get; }

		public ICommand LightBoxSecondaryButtonCommand { get; }

		public ICommand SetMasterPasswordCommand { get; }

		#endregion

		#region Validation

		public Validater PasswordValidater { get; }

		public Validater ConfirmPasswordValidater { get; }

		#endregion

		public bool ShowingMasterPasswordSetup => State == SetupState.SetMasterPassword;

		public bool ShowingChromeImport => State == SetupState.ImportPasswords;

		public bool ShowingSetupComplete => State == SetupState.Complete;

		#region ILightBoxContent

		/// <summary>
		/// Both buttons stay disabled while either background operation runs, so neither step can
		/// be started twice from the UI.
		/// </summary>
		public bool LightBoxButtonsEnabled => !IsSettingMasterPassword && !IsImportingFromChrome;

		public bool IsDestructiveLightBoxButton => false;

		public bool IsNestedLightBox => false;

		/// <summary>
		/// Skip appears only on the import page; on other pages GoToNextLightBoxPage would either
		/// go to the password page's successor without setting a password or do nothing.
		/// </summary>
		public bool ShowLightBoxSecondaryButton => State == SetupState.ImportPasswords;

		#endregion

		/// <summary>
		/// Starts true, is set false when GetStarted opens the wizard, and becomes true again when
		/// the user closes from the Complete page.
		/// </summary>
		private bool _setupComplete = true;
		public bool SetupComplete
		{
			get { return _setupComplete; }
			private set
			{
				if (_setupComplete == value)
				{
					return;
				}

				_setupComplete = value;
				OnPropertyChanged(nameof(SetupComplete));
			}
		}

		public Func<string> PwdDelegate
		{
			get { return pwdDelegate; }

			set
			{
				// Delegate equality compares target and method, so assigning an equivalent
				// delegate raises no notification.
				if (Equals(PwdDelegate, value))
				{
					return;
				}
				
				pwdDelegate = value;
				OnPropertyChanged(nameof(PwdDelegate));
			}
		}

		public Func<string> PwdConfirmDelegate
		{
			get { return pwdConfirmDelegate; }

			set
			{
				if (Equals(PwdConfirmDelegate, value))
				{
					return;
				}
				
				pwdConfirmDelegate = value;
				OnPropertyChanged(nameof(PwdConfirmDelegate));
			}
		}

		/// <summary>
		/// PasswordVaultVm stays null with this constructor.
		/// </summary>
		[Obsolete("Use constructor with parameter. This is only here for WPF designer support")]
		public PasswordVaultSetupViewModel() : this(null)
		{
		}

		public PasswordVaultSetupViewModel(PasswordVaultViewModel vm)
		{
			_guiSetup = new LazyUI(() => new SetupView(this));
			PasswordVaultVm = vm;
			GetStartedCommand = new RelayCommand(GetStarted);
			LightBoxButtonCommand = new RelayCommand(DoLightBoxButtonAction);
			LightBoxSecondaryButtonCommand = new RelayCommand(SkipLightBoxStep);
			SetMasterPasswordCommand = new RelayCommand(SetMasterPassword);
			TotalPasswordCommand = new RelayCommand(TotalPassword);

			PasswordValidater = Validater.CreatePasswordValidater();
			
			// An empty confirmation fails with one message. A mismatch is checked only when both
			// fields are non-empty: "abc" against "abd" fails, but an empty main password is left
			// for PasswordValidater to report.
			ConfirmPasswordValidater = new Validater((input) =>
			{
				var result = new ValidationResult();
				result.IsValid = true;

				if (StringEx.IsNullOrEmpty(input))
				{
					result.IsValid = false;
					result.Messages.Add(L._("You must confirm your password."));
				}

				if (!StringEx.IsNullOrEmpty(input) && !StringEx.IsNullOrEmpty(PwdDelegate()) && input != PwdDelegate())
				{
					result.IsValid = false;
					result.Messages.Add(L._("Your password and confirmation did not match."));
				}

				return result;
			});

			
			// Both subscriptions re-read TotalPassword state whenever addons or the account's
			// TotalPassword setting change.
			Loadable<SharedDesktop.AddonStatus>.Instance.AddonsChanged += (s, e) =>
			{
				RefreshTotalPasswordState();
			};

			SSApp.AppState.TotalPasswordConfigureChanged += (s, e) =>
			{
				RefreshTotalPasswordState();
			};

			// Initial read, so HasTotalPassword reflects the account as soon as the view model
			// exists.
			RefreshTotalPasswordState();

			// Translated texts are fetched by the bindings, so a locale change only needs fresh
			// change notifications.
			L.LocaleChanged += (s, e) =>
			{
				InitText();
			};
		}

		private void RefreshTotalPasswordState()
		{
			// Posted to the application dispatcher without waiting, so HasTotalPassword updates
			// after this call returns.
			SafeInvoker.SafeBeginInvoke(Application.Current.Dispatcher, () =>
			{
				OnPropertyChanged(nameof(TotalPasswordCompatibleText));

				// HasValue counts any stored value as configured, including false; only null means
				// not configured.
				HasTotalPassword = Loadable<Account>.Instance.TotalPasswordConfigured.HasValue;
			});
		}

		private void InitText()
		{
			// Lists every translated text property so the bindings re-read each one in the new
			// locale.
			OnPropertyChanged(nameof(TotalPasswordHeader), nameof(TotalPasswordText), nameof(IntroHeaderTop), nameof(IntroMessageTop),
				nameof(IntroHeaderBottom), nameof(LightBoxHeaderText), nameof(LightBoxSubheaderText), nameof(ShowLightBoxSecondaryButton),
				nameof(LightBoxButtonText),
				nameof(IntroMessageBottom), nameof(IntroStartButton), nameof(ImportStatusText), nameof(LightBoxSecondaryButtonText), nameof(MasterPasswordWatermarkText),
				nameof(ConfirmMasterPasswordWatermarkText), nameof(SetupCompleteTextImportant), nameof(TotalPasswordButtonText), nameof(SetupCompleteText));
		}

		private void GetStarted(object parameter = null)
		{
			// If the restriction check fails, the wizard is not opened and SetupComplete keeps its
			// value.
			if (!UserEnvironment.CanPreformRestrictionCheck(PasswordVaultVm))
			{
				return;
			}

			SetupComplete = false;
			PasswordVaultVm.CurrentLightBox = new LightBoxInfo(_guiSetup, true, true);
		}

		/// <summary>
		/// The login redirect is started without awaiting its task, so its errors are not observed
		/// here.
		/// </summary>
		private void TotalPassword(object parameter = null)
		{
			if (HasTotalPassword)
			{
				SSApp.AppState.WebsiteLinks.GoToWebsite(SS_URL.AccountPage, SS_URL_ORIGIN.PasswordVault);
			}
			else
			{
				SSApp.AppState.WebsiteLinks.LoginToWebsiteAsync(SS_URL.RedirectToTotalPassword, SS_URL_ORIGIN.PasswordVault);
			}
		}

		/// <summary>
		/// On the Complete page, the vault views are refreshed before the lightbox closes so they
		/// show the new state.
		/// </summary>
		private void DoLightBoxButtonAction(object parameter = null)
		{
			//we're doing something different depending on what state we're in a step
			if (State == SetupState.SetMasterPassword)
			{
				SetMasterPassword();
			}
			else if (State == SetupState.ImportPasswords)
			{
				ImportPasswords();
			}
			else
			{
				SetupComplete = true;
				PasswordVaultVm.UpdateViews();
				PasswordVaultVm.CloseCurrentLightBox();
			}
		}

		private void SkipLightBoxStep(object parameter = null)
		{
			GoToNextLightBoxPage(State);
		}

		/// <summary>
		/// Trace: from SetMasterPassword (0), the next value is ImportPasswords (1). With no key or
		/// a zero count, it recurses from 1 to Complete (2). From Complete, 3 is undefined, so
		/// State is left unchanged.
		/// </summary>
		private void GoToNextLightBoxPage(SetupState currentState)
		{
			var newStateInt = (int)currentState + 1;
			if (!Enum.IsDefined(typeof(SetupState), newStateInt))
			{
				return;
			}

			var newState = (SetupState)newStateInt;
			if (newState == SetupState.ImportPasswords)
			{
				//no key or no passwords? skip this step
				if (!HasChromePasswords || !HasChromeEncKey)
				{
					GoToNextLightBoxPage(newState);
					return;
				}
			}

			State = newState;	
		}

		/// <summary>
		/// Both validators always run and their results are merged, so the user sees the messages
		/// from both fields at once.
		/// </summary>
		private Utilizr.Validation.ValidationResult Validate()
		{
			var validationResult = PasswordValidater.Validate(PwdDelegate());
			var confirmValidationResult = ConfirmPasswordValidater.Validate(PwdConfirmDelegate());
			var result = validationResult.MergeResult(confirmValidationResult);
			return result;
		}

		private void SetMasterPassword(object parameter = null)
		{
			if (!Validate().IsValid)
			{
				return;
			}

			// Check and set happen under one lock, so a second click that arrives during the work
			// returns here instead of starting a second set.
			lock (this)
			{
				if (IsSettingMasterPassword)
				{
					return;
				}

				IsSettingMasterPassword = true;
			}

            try
            {
                // The text is turned into a SecureString before the background work and disposed
                // in the callback's finally.
                SecureString ssPwd = PwdDelegate().ToSecureString();
                AsyncHelper.BeginExecute(() =>
				{
					// If probing Chrome throws, the count keeps its earlier value, 0 on a first
					// run, so HasChromePasswords is false and the import page is skipped.
					PwdManager.SetMasterPassword(ssPwd);
					
					//set init state
					try
					{
						HasChromeEncKey = ChromeImporter.HasEncyptionKeyOnDisk();
						ChromePasswordCount = ChromeImporter.GetChromePasswordCount();
					}
					catch(Exception ex)
					{
						Log.Exception(LogCat, ex, "Error retrieving chrome counts");
					}
				}
				, (ar) =>
				{
                    try
                    {
						// Anything EndExecute throws goes to the catch below, which shows an error
						// and does not move the wizard forward.
						AsyncHelper.EndExecute(ar);
						SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                        {
                            // After advancing, the lightbox's close button is removed so it cannot
                            // be dismissed during the Chrome step.
                            GoToNextLightBoxPage(State);

                            //prevent meddling during chrome step
                            PasswordVaultVm.CurrentLightBox.HasClose = false;
                            OnMasterPwdConfigured();
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(LogCat, ex, "Error occurred setting master password");
						SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                        {
							ShowSetMasterPwdError(ex);
                        });
                    }
                    finally
                    {
						// Runs on success or failure, so the SecureString is always released and
						// the busy flag always cleared once the callback runs.
						ssPwd.Dispose();
                        lock (this)
                        {
                            IsSettingMasterPassword = false;
                        }
                    }
				});
            }
            catch (Exception ex)
            {
                // Handles failures raised before or while starting the background work. Here the
                // callback's finally is not reached, so the busy flag is cleared in this block.
                Log.Exception(LogCat, ex, "Error occurred setting master password");
				ShowSetMasterPwdError(ex);
			lock (this)
			{
                IsSettingMasterPassword = false;
			}
            }
		}

		/// <summary>
		/// The imported count is reset inside the lock before the flag is set, so the progress
		/// starts from 0 for this run.
		/// </summary>
		private void ImportPasswords()
		{
			lock (this)
			{
				if (IsImportingFromChrome)
				{
					return;
				}

				ChromePasswordImportedCount = 0;
				IsImportingFromChrome = true;
			}

			// After the import, a further two-second pause keeps the final progress visible before
			// the page changes.
			AsyncHelper.BeginExecute(() =>
			{
				// Each progress report updates the count and waits 20 ms, so 60 passwords take at
				// least about 1.2 seconds to import.
				PwdManager.ImportFromChrome((complete, total) =>
				{
					ChromePasswordImportedCount = complete;
					Sleeper.Sleep(20);
				});

				//otherwise let the screen 'breath'
				Sleeper.Sleep(2000);
			}
			, (ar) =>
			{
                try
                {
					AsyncHelper.EndExecute(ar);
					// The password list is reloaded only after a successful import.
					PasswordVaultVm.ListVm.ReloadAll();
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "Exception importing passwords");
					SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                    {
						var message = L._i("There was an error while importing your passwords.{0}{1}", () => L.args(Environment.NewLine, ex.Message));
						PasswordVaultVm.ShowError(message);
					});
                }
                finally
                {
					// The wizard moves from the import page to Complete even after an error, and
					// only then is the busy flag cleared.
					GoToNextLightBoxPage(State);
                    IsImportingFromChrome = false;
                }
			});
		}

		/// <summary>
		/// The exception message is placed on a new line after the general text.
		/// </summary>
		private void ShowSetMasterPwdError(Exception ex)
		{
			var message = L._i("There was an error setting your master password.{0}{1}", () => L.args(Environment.NewLine, ex.Message));
			PasswordVaultVm.ShowError(message);
		}

		/// <summary>
		/// Derived classes can override this method to act before or instead of raising the event.
		/// </summary>
		protected virtual void OnMasterPwdConfigured()
		{
			MasterPwdConfigured?.Invoke(this, EventArgs.Empty);
		}
	}
}
