/*
 * Runs the lightbox that changes the vault's master password. The view supplies three delegates
 * that return the current text of the old, new and confirm boxes, and the validators call them
 * directly instead of using their input argument, so all three delegates must be assigned before
 * any validation or command runs. Update validates all three fields, sets IsUpdating as a re-entry
 * guard, then verifies the old password and applies the change on a background thread. The
 * completion callback returns to the UI dispatcher to reload the list, raise Updated and close the
 * lightbox, or to show an error, and always clears IsUpdating and disposes the secure copies.
 */
using Utilzr.WPF;
using System;
using GUI.Win.View.PasswordManager.LightboxContent;
using GetText;
using System.Windows.Input;
using PWM;
using Utilizr.Logging;
using Utilizr.Async;
using System.Security.Authentication;
using System.Windows;
using Utilizr.Validation;
using System.Security;
using Utilizr;
using Utilzr.WPF;

namespace GUI.Win.ViewModel
{
    public class PasswordVaultChangeMasterPassword : Utilzr.WPF.ParentViewModel, ILightBoxHeaderViewModel, ILightBoxFooterViewModel
    {
        #region Fields and events
        /// <summary>
        /// Backing flag for the in-flight guard; read and written under lock(this) in Update and
        /// its completion callback.
        /// </summary>
        bool _isUpdating;
        Validater _oldValidater;
        Func<string> _pwdOldDelegate;
        Func<string> _pwdNewDelegate;
        Func<string> _pwdConfirmDelegate;

        public event EventHandler Updated;
        #endregion
        #region Properties
        public PasswordVaultViewModel PasswordVaultVm { get; }
        public ICommand LightBoxButtonCommand { get; }
        public ICommand LightBoxSecondaryButtonCommand { get; }
        /// <summary>
        /// LightBoxButtonsEnabled is derived from this flag, so both notifications are raised to
        /// disable the buttons while a change is running.
        /// </summary>
        public bool IsUpdating
        {
            get => _isUpdating;
            set
            {
                if (_isUpdating == value)
                    return;

                _isUpdating = value;
                OnPropertyChanged(nameof(LightBoxButtonsEnabled));
                OnPropertyChanged(nameof(IsUpdating));
            }
        }
        /// <summary>
        /// The instance is replaced on each Update and after an incorrect-password result, so the
        /// setter raises a change for the view to rebind to the new validator.
        /// </summary>
        public Validater OldValidater
        {
            get => _oldValidater;
            private set
            {
                if (object.Equals(_oldValidater, value))
                    return;

                _oldValidater = value;
                OnPropertyChanged(nameof(OldValidater));
            }
        }
        public Validater NewValidater { get; }
        public Validater ConfirmValidater { get; }
        public bool LightBoxButtonsEnabled => !IsUpdating;
        public bool ShowLightBoxSecondaryButton => true;
        public bool IsDestructiveLightBoxButton => false;
        public bool IsNestedLightBox => false;
        /// <summary>
        /// Delegate equality compares target and method, so assigning the same method on the same
        /// object again raises no notification.
        /// </summary>
        public Func<string> PwdOldDelegate
        {
            get => _pwdOldDelegate;
            set
            {
                if (object.Equals(PwdOldDelegate, value))
                    return;

                _pwdOldDelegate = value;
                OnPropertyChanged(nameof(PwdOldDelegate));
            }
        }
        public Func<string> PwdNewDelegate
        {
            get => _pwdNewDelegate;
            set
            {
                if (object.Equals(PwdNewDelegate, value))
                    return;

                _pwdNewDelegate = value;
                OnPropertyChanged(nameof(PwdNewDelegate));
            }
        }
        public Func<string> PwdConfirmDelegate
        {
            get => _pwdConfirmDelegate;
            set
            {
                if (object.Equals(PwdConfirmDelegate, value))
                    return;

                _pwdConfirmDelegate = value;
                OnPropertyChanged(nameof(PwdConfirmDelegate));
            }
        }
        public ITranslatable OldWatermarkText { get; } = L._i("Old Master Password");
        public ITranslatable NewWatermarkText { get; } = L._i("New Master Password");
        public ITranslatable ConfirmWatermarkText { get; } = L._i("Confirm");
        public ITranslatable LightBoxHeaderText { get; } = L._i("Change Password");
        public ITranslatable LightBoxSubheaderText { get; } = L._i("Change your Master Password");
        public ITranslatable LightBoxButtonText { get; } = L._i("Change");
        public ITranslatable LightBoxSecondaryButtonText { get; } = L._i("Cancel");
        #endregion

        #region Constructors
        public PasswordVaultChangeMasterPassword(PasswordVaultViewModel vm)
        {
            PasswordVaultVm = vm;

            LightBoxSecondaryButtonCommand = new RelayCommand(PasswordVaultVm.CloseCurrentLightBox);
            LightBoxButtonCommand = new RelayCommand(Update);
            // Ignores the validator input and reads the delegates. For example, with old "abc" and
            // new "abc" the result is invalid with the "different password" message; an empty new
            // password returns early, so only one message is added.
            NewValidater = new Validater(input =>
            {
                var result = new ValidationResult() { IsValid = true };

                var newPwd = PwdNewDelegate();
                if (StringEx.IsNullOrEmpty(newPwd))
                {
                    result.IsValid = false;
                    result.Messages.Add(L._("Please type a new password"));
                    return result;
                }

                if (PwdOldDelegate() == newPwd)
                {
                    result.IsValid = false;
                    result.Messages.Add(L._("Please type a different password"));
                }

                return result;
            });
            // An empty new password also fails here, so with a blank new box both the new and
            // confirm fields show errors at once.
            ConfirmValidater = new Validater(input =>
            {
                var result = new ValidationResult() { IsValid = true };
                var newPwd = PwdNewDelegate();
                if (StringEx.IsNullOrEmpty(newPwd) || newPwd != PwdConfirmDelegate())
                {
                    result.IsValid = false;
                    result.Messages.Add(L._("Confirm password does not match"));
                }

                return result;
            });


            // Re-raises the text properties on a locale change so bound labels read the translated
            // strings again.
            L.LocaleChanged += (s, e) => InitText();
        }
        #endregion

        #region Methods
        void InitText()
        {
            OnPropertyChanged(nameof(OldWatermarkText),
                                nameof(NewWatermarkText),
                                nameof(ConfirmWatermarkText),
                                nameof(LightBoxHeaderText),
                                nameof(LightBoxSubheaderText),
                                nameof(LightBoxButtonText),
                                nameof(LightBoxSecondaryButtonText));
        }

        void Update(object commandParameter = null)
        {
            // Rebuilt on every attempt so that a validator left in place by an earlier
            // incorrect-password result, which always fails, stops blocking the next try.
            OldValidater = new Validater(input =>
            {
                var result = new ValidationResult();

                result.IsValid = !string.IsNullOrEmpty(input);
                if (!result.IsValid)
                    result.Messages.Add("You must enter an old password");

                return result;
            });

            // All three results are computed before checking any, so every field shows its own
            // message in one pass instead of stopping at the first failure.
            var oldPwdResult = OldValidater.Validate(PwdOldDelegate());
            var newPwdResult = NewValidater.Validate(PwdNewDelegate());
            var confirmPwdResult = ConfirmValidater.Validate(PwdConfirmDelegate());

            if ( !oldPwdResult.IsValid || !newPwdResult.IsValid || !confirmPwdResult.IsValid)
                return;

            // The check and set under the lock ensure that a second click while a change is in
            // flight returns without starting another.
            lock (this)
            {
                if (IsUpdating)
                    return;

                IsUpdating = true;
            }

            try
            {
                // Secure copies are taken on the calling thread and captured by the background
                // action; the callback's finally disposes them whatever the outcome.
                var old = PwdOldDelegate()?.ToSecureString();
                var @new = PwdNewDelegate()?.ToSecureString();
                var confirm = PwdConfirmDelegate()?.ToSecureString();

                // The background action throws InvalidCredentialException when verification fails,
                // and the callback relies on EndExecute to rethrow that exception so it can be
                // shown against the old-password field.
                AsyncHelper.BeginExecute(
                    new Utilizr.Async.Action(() =>
                    {
                        // Verify the old password is correct before we go ahead and set the new one
                        if (!PwdManager.VerifyMasterPassword(old))
                            throw new InvalidCredentialException(L._("Old password incorrect. Please try again."));

                        PwdManager.ChangePassword(old, @new);
                    }),
                    (ar) =>
                    {
                        try
                        {
                            AsyncHelper.EndExecute(ar);
                            // Success work is marshalled to the dispatcher because it touches
                            // bound list and lightbox state.
                            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                            {
                                PasswordVaultVm.ListVm.ReloadAll();
                                OnUpdated();
                                PasswordVaultVm.CloseCurrentLightBox(null);
                            });
                        }
                        catch (InvalidCredentialException icEx)
                        {
                            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                            {
                                // Installs a validator that always fails with the exception's
                                // message and validates it at once, so the error appears under the
                                // old-password box.
                                OldValidater = new Validater(input =>
                                {
                                    return new ValidationResult() { IsValid = false, Messages = { icEx.Message } };
                                });
                                OldValidater.Validate();
                            });
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(LogCat, ex);

                            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                            {
                                ShowError(ex);
                            });
                        }
                        finally
                        {
                            // Runs on success and on every failure, so the buttons are re-enabled
                            // and the secure strings released in all cases.
                            lock (this)
                                IsUpdating = false;

                            old?.Dispose();
                            @new?.Dispose();
                            confirm?.Dispose();
                        }
                    },
                    enhanceStackTrace: true);
            }
            catch (Exception ex)
            {
                // Reached when setting up the background call fails; the completion callback then
                // never runs, so the flag is cleared here instead.
                Log.Exception(LogCat, ex);
                ShowError(ex);

                lock (this)
                    IsUpdating = false;
            }
        }

        void ShowError(Exception error)
        {
            // The newline is passed as {0} twice, giving a blank line between the sentence and the
            // exception message.
            PasswordVaultVm.ShowError(L._i("There was a problem changing your password:{0}{0}{1}", () => L.args(Environment.NewLine, error.Message)));
        }

        protected virtual void OnUpdated()
        {
            // Raised on the UI thread after the list reload and before the lightbox closes.
            Updated?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
