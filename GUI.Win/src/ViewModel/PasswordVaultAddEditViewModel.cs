/*
 * Drives the add/edit account lightbox of the password vault. It supplies header and footer text,
 * validates the display name, password and confirmation, and saves the entry. Password text is not
 * stored here; it is read through PwdDelegate and PwdConfirmDelegate, which must be assigned
 * before validation, Save or Copy run. Save sets the password on the entry, runs PwdEntry.Save
 * asynchronously, adds new entries to the vault list on the UI dispatcher and closes the lightbox.
 * Cancel in edit mode restores the title, URL and username captured at construction. IsSaving
 * blocks a second save while one is running and disables the footer buttons.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GUI.Win.View.PasswordManager.LightboxContent;
using Newtonsoft.Json;
using PWM;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Validation;
using Utilizr.Async;
using Utilzr.WPF;
using GetText;



namespace GUI.Win.ViewModel
{
    public class PasswordVaultAddEditViewModel : ParentViewModel, ILightBoxHeaderViewModel, ILightBoxFooterViewModel
    {
        /// <summary>
        /// Snapshot taken only in edit mode and used by Cancel to revert. In add mode these fields
        /// stay null.
        /// </summary>
        private readonly string _originalTitle;
        private readonly string _originalUrl;
        private readonly string _originalUsername;

        private bool _isSaving;
        private bool _showPassword;

        /// <summary>
        /// The generator options view is created on first access to Value and reused by every later
        /// generate click, getting a fresh DataContext each time.
        /// </summary>
        private readonly Utilzr.WPF.Util.LazyLoadDispatch<GUI.Win.View.PasswordManager.LightboxContent.GeneratorOptions> _guiPwdGenerator;

        /// <summary>
        /// Supplied from outside to read the password and confirmation inputs. Validation, Save and
        /// Copy call them directly, so they must be set first.
        /// </summary>
        private Func<string> _pwdDelegate;
        private Func<string> _pwdConfirmDelegate;
        private Action<string> _setPwdDelegate;


        // -------- MARK: View Models
        public PasswordVaultViewModel PasswordVaultVm { get; }

        public PwdEntry PwdEntry { get; }

        public ITranslatable DisplayNameWatermarkText => L._i("Display Name");

        public ITranslatable UrlWatermarkText => L._i("URL");

        public ITranslatable UsernameWatermarkText => L._i("Username");

        public ITranslatable PasswordWatermarkText => L._i("Password");

        public ITranslatable ConfirmPasswordWatermarkText => L._i("Confirm Password");

        public ITranslatable ViewToolTip => L._i("View password");

        public ITranslatable CopyToolTip => L._i("Copy password");

        public ITranslatable GenerateToolTip => L._i("Generate Password");


        // --------- From ILightBoxHeaderViewModel
        public ITranslatable LightBoxHeaderText => InEditMode ? L._i("Edit Account") : L._i("New Account");

        public ITranslatable LightBoxSubheaderText => null;

        // --------- From ILightBoxFooterViewModel
        public ITranslatable LightBoxButtonText => L._i("Save");

        public ITranslatable LightBoxSecondaryButtonText => L._i("Cancel");

        public ICommand LightBoxButtonCommand { get; }
        public ICommand LightBoxSecondaryButtonCommand { get; }

        public ICommand ViewCommand { get; }

        public ICommand CopyCommand { get; }

        public ICommand GeneratePasswordCommand { get; }

        public bool IsDestructiveLightBoxButton => false;

        /// <summary>
        /// Computed from IsSaving, which is why the IsSaving setter raises this name as well.
        /// </summary>
        public bool LightBoxButtonsEnabled => !IsSaving;

        public bool ShowLightBoxSecondaryButton => true;

        public bool IsNestedLightBox => false;

        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                if (_isSaving == value) return;
                _isSaving = value;

                OnPropertyChanged(nameof(IsSaving));
                OnPropertyChanged(nameof(LightBoxButtonsEnabled));
            }
        }

        /// <summary>
        /// The private setter leaves ViewCommand, through ViewPassword, as the only way to toggle
        /// it.
        /// </summary>
        public bool ShowPassword
        {            
            get => _showPassword;
            private set
            {
                if (_showPassword == value) return;
                _showPassword = value;
                OnPropertyChanged(nameof(ShowPassword));
            }
        }

        public Validater NameValidater { get; }
        public Validater PasswordValidater { get; }
        public Validater ConfirmPasswordValidater { get; }

        public bool InEditMode { get; }

        public Func<string> PwdDelegate 
        {
            get => _pwdDelegate;
            set 
            {
                if (Equals(PwdDelegate, value)) return;
                _pwdDelegate = value;
                OnPropertyChanged(nameof(PwdDelegate));
            }
        }

        public Func<string> PwdConfirmDelegate 
        {
            get => _pwdConfirmDelegate;
            set 
            {
                if (Equals(PwdConfirmDelegate, value)) return;
                _pwdConfirmDelegate = value;
                OnPropertyChanged(nameof(PwdConfirmDelegate));
            }
        }

        public Action<string> SetPwdDelegate 
        {
            get => _setPwdDelegate;
            set 
            {
                if (Equals(SetPwdDelegate, value)) return;
                _setPwdDelegate = value;
                OnPropertyChanged(nameof(SetPwdDelegate));
            }
        }



        public PasswordVaultAddEditViewModel(PasswordVaultViewModel vm, PwdEntry entry, bool isEditing)
        {
            PasswordVaultVm = vm;
            PwdEntry = entry;
            InEditMode = isEditing;

            _guiPwdGenerator = new Utilzr.WPF.Util.LazyLoadDispatch<GUI.Win.View.PasswordManager.LightboxContent.GeneratorOptions>(() => new GUI.Win.View.PasswordManager.LightboxContent.GeneratorOptions());;

            // Any property change on the entry marks the vault dirty, whatever the source of the
            // change.
            entry.PropertyChanged += (s, e) => vm.DirtyFlag = true;

            if(InEditMode)
            {
                _originalTitle = entry.Title;
                _originalUrl = entry.Url;
                _originalUsername = entry.Username;
            }

            ViewCommand = new RelayCommand(ViewPassword);
            CopyCommand = new RelayCommand(CopyPassword);
            GeneratePasswordCommand = new RelayCommand(GeneratePassword);
            LightBoxButtonCommand = new RelayCommand(Save);
            LightBoxSecondaryButtonCommand = new RelayCommand(Cancel);

            // Valid only for a non-null, non-empty name. For null input, null?.Length > 0
            // evaluates to false, so the lifted comparison reports invalid.
            NameValidater = new Validater((string input) => {
                var result = new ValidationResult { IsValid = input?.Length > 0 };
                if (!result.IsValid) result.Messages.Add(L.@_("Please enter a display name"));
                return result;
            });

            // Runs two checks. An empty confirmation adds "Please confirm your password". A
            // non-empty confirmation that differs from a non-empty password adds the mismatch
            // message; for example, password "abc" with confirmation "abd". An empty password
            // skips the mismatch check and leaves that case to PasswordValidater.
            ConfirmPasswordValidater = new Validater((string input) => {
                var result = new ValidationResult { IsValid = true };

                if (input.IsNullOrEmpty())
                {
                    result.IsValid = false;
                    result.Messages.Add(L.@_("Please confirm your password"));
                }

                if(!input.IsNullOrEmpty() && !PwdDelegate().IsNullOrEmpty() &&input != PwdDelegate())
                {
                    result.IsValid = false;
                    result.Messages.Add(L.@_("Password does not match!"));
                }

                return result;
            });

            PasswordValidater = new Validater((string input) => {
                var result = new ValidationResult { IsValid = input?.Length > 0 };
                if (!result.IsValid) result.Messages.Add(L.@_("Please enter your password"));
                return result;
            });

            // On every locale change, InitText re-raises all translated texts so bindings fetch
            // the new language.
            L.LocaleChanged += (s, e) => InitText();

            
        }


        private void InitText()
        {
            OnPropertyChanged(new[] { nameof(DisplayNameWatermarkText), 
                nameof(UrlWatermarkText), 
                nameof(UsernameWatermarkText), 
                nameof(PasswordWatermarkText),
                nameof(ConfirmPasswordWatermarkText),
                nameof(ViewToolTip),
                nameof(CopyToolTip),
                nameof(GenerateToolTip),
                nameof(LightBoxHeaderText),
                nameof(LightBoxButtonText),
                nameof(LightBoxSecondaryButtonText)
            });
        }


        /// <summary>
        /// Checks validation, claims the saving flag, stores the password on the entry and then
        /// saves asynchronously. When validation fails, it returns without saving or closing.
        /// </summary>
        private void Save(object parameter = null)
        {
            try
            {
                if (Validate().IsValid)
                {
                    // Checking and setting inside the lock lets only one caller start a save. A
                    // repeat click during a save returns here.
                    lock (this)
                    {
                        if (IsSaving) return;
                        IsSaving = true;
                    }
                    
                    // The password goes onto the entry before the background save starts, so
                    // PwdEntry.Save writes it too.
                    PwdManager.SetPasswordForEntry(PwdEntry, PwdDelegate().ToSecureString());

                    // PwdEntry.Save runs through AsyncHelper, and the callback completes the
                    // operation with EndExecute. Any failure raised there is logged and shown on
                    // the dispatcher.
                    AsyncHelper.BeginExecute(() => PwdEntry.Save(),
                        (IAsyncResult ar) =>
                        {
                            try
                            {
                                AsyncHelper.EndExecute(ar);
                                // Only a new entry is added to the list. The add is marshalled to
                                // the UI dispatcher because the callback may run off the UI
                                // thread.
                                if (!InEditMode)
                                {
                                    SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>{
                                        PasswordVaultVm.ListVm.AddEntry(PwdEntry);
                                    });
                                }

                                PasswordVaultVm.CloseCurrentLightBox();
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(LogCat, ex);

                                SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>{
                                    ShowError(ex);
                                });
                            }
                            finally
                            {
                                // Runs after success and after failure alike, so the buttons come
                                // back and the user can retry.
                                lock (this)
                                {
                                    IsSaving = false;
                                }
                            }
                        }
                    );
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex);
                ShowError(ex);

                lock (this)
                {
                    IsSaving = false;
                }
            }
        }

        /// <summary>
        /// The password needs no revert because only Save writes it to the entry.
        /// </summary>
        private void Cancel(object paramter = null)
        {
            if(InEditMode)
            {
                // Revert all changes made
                PwdEntry.Title = _originalTitle;
                PwdEntry.Url = _originalUrl;
                PwdEntry.Username = _originalUsername;
            }


            PasswordVaultVm.CloseCurrentLightBox();
        }

        /// <summary>
        /// All three validators run before merging, so the combined result carries every failing
        /// message, not just the first.
        /// </summary>
        private ValidationResult Validate()
        {
            var nameResult = NameValidater.Validate(PwdEntry.Title);
            var pwdResult = PasswordValidater.Validate(PwdDelegate());
            var pwdConfirmResult = ConfirmPasswordValidater.Validate(PwdConfirmDelegate());

            return nameResult.MergeResult(pwdResult).MergeResult(pwdConfirmResult);
        }

        private void ViewPassword(object paramter = null)
        {
            ShowPassword = !ShowPassword;
        }

        /// <summary>
        /// A null password copies nothing, but an empty string is still placed on the clipboard.
        /// </summary>
        private void CopyPassword(object parameter = null)
        {
            var pwd = PwdDelegate();
            if (pwd == null) return;

            Clipboard.SetDataObject(pwd);
			pwd = null;
        }

        /// <summary>
        /// Each click builds a new generator view model linked to this dialog and opens it as a
        /// nested lightbox that supplies its own buttons.
        /// </summary>
        private void GeneratePassword(object paramter = null)
        {
            _guiPwdGenerator.Value.DataContext = new PasswordVaultGeneratorViewModel(PasswordVaultVm, this);

			PasswordVaultVm.NestedLightBox = new Utilzr.WPF.Model.LightBoxInfo(_guiPwdGenerator.Value, contentHasOwnButtons: true);
        }

		/// <summary>
		/// Picks edit or create wording from InEditMode and passes the text to the vault view
		/// model. Save calls it both from the dispatcher inside the async callback and directly
		/// from its synchronous catch.
		/// </summary>
		void ShowError(Exception ex)
		{ 
			// The first placeholder gets the entry title, and the second the exception message.
			var t = InEditMode ? L._i(@"Cannot save password for {{{0}}}.  Failed with:<LineBreak/>{1}", () => L.args(PwdEntry.Title, ex.Message)) :
				L._i(@"Cannot create password for {{{0}}}.  Failed with:<LineBreak/>{1}", () => L.args(PwdEntry.Title, ex.Message));

			PasswordVaultVm.ShowError(t);
		}
    }
}
