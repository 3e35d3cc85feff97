/*
 * Shows a confirmation lightbox and deletes one password entry. Delete sets IsDeleting under a
 * lock, then invalidates auto-lock and deletes the entry on a background thread. The completion
 * callback returns to the UI dispatcher to remove the item from the list and close the lightbox,
 * or to log and show the error, and always clears IsDeleting. The text properties are
 * expression-bodied, so each read builds a fresh translatable and InitText only has to re-raise
 * their names.
 */
using System;
using System.Windows.Input;
using GetText;
using Utilzr.WPF;
using GUI.Win.View.PasswordManager.LightboxContent;
using Utilizr.Async;
using PWM;
using Utilizr.Logging;
using System.Windows;
using GUI.Win.Model;
using Utilizr;

namespace GUI.Win.ViewModel
{
    public class PasswordVaultDeleteViewModel : Utilzr.WPF.ParentViewModel, ILightBoxHeaderViewModel, ILightBoxFooterViewModel
    {
        #region Fields and events
        bool _isDeleting;
        #endregion

        #region Properties
        public PasswordVaultViewModel PasswordVaultVm { get; }
        public PasswordListItem PasswordListItem { get; }
        public ITranslatable LightBoxHeaderText => L._i("Delete Password");
        public ITranslatable LightBoxSubheaderText => L._i("Are you sure you want to delete this password?");
        public ITranslatable LightBoxButtonText => L._i("Delete Password");
        public ITranslatable LightBoxSecondaryButtonText => L._i("Cancel");
        public bool LightBoxButtonsEnabled => !IsDeleting;
        public bool ShowLightBoxSecondaryButton => true;
        public bool IsDestructiveLightBoxButton => true;
        public bool IsNestedLightBox => false;
        public bool PreventFavicon { get; }
        public ICommand LightBoxButtonCommand { get; }
        public ICommand LightBoxSecondaryButtonCommand { get; }
        /// <summary>
        /// Setting this also notifies LightBoxButtonsEnabled, which disables both buttons while a
        /// delete is running.
        /// </summary>
        public bool IsDeleting
        {
            get => _isDeleting;
            set
            {
                if (_isDeleting == value)
                    return;

                _isDeleting = value;
                OnPropertyChanged(nameof(LightBoxButtonsEnabled));
                OnPropertyChanged(nameof(IsDeleting));
            }
        }
        #endregion

        #region Constructors
        public PasswordVaultDeleteViewModel(PasswordVaultViewModel vm, PasswordListItem pwdItem, bool preventFavicon)
        {
            PasswordVaultVm = vm;
            PasswordListItem = pwdItem;
            PreventFavicon = preventFavicon;
            
            LightBoxButtonCommand = new RelayCommand(Delete);
            LightBoxSecondaryButtonCommand = new RelayCommand(PasswordVaultVm.CloseCurrentLightBox);

            L.LocaleChanged += (s, e) => InitText();
        }
        #endregion

        #region Methods
        void InitText()
        {
            OnPropertyChanged(nameof(LightBoxHeaderText),
                                nameof(LightBoxSubheaderText),
                                nameof(LightBoxButtonText),
                                nameof(LightBoxSecondaryButtonText));
        }

        void Delete(object paramter = null)
        {
            try
            {
                // Check and set happen under the same lock, so a repeated click during a running
                // delete returns without queuing a second one.
                lock (this)
                {
                    if (IsDeleting)
                        return;

                    IsDeleting = true;
                }

                AsyncHelper.BeginExecute(
                    new Utilizr.Async.Action(() =>
                    {
                        PasswordManager.PwdAutoLock.InvalidateAutoLock();
                        PasswordListItem.PwdEntry.Delete();
                    }),
                    (ar) =>
                    {
                        try
                        {
                            AsyncHelper.EndExecute(ar);
                            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
                            {
                                // The list item is removed only after the stored entry has been
                                // deleted, so a failed delete leaves the entry visible.
                                PasswordVaultVm.ListVm.RemoveEntry(PasswordListItem);
                                PasswordVaultVm.CloseCurrentLightBox();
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
                            // Clears the guard on both paths so the buttons come back after an
                            // error.
                            lock (this)
                                IsDeleting = false;
                        }
                    },
                    enhanceStackTrace: true);
            }
            catch (Exception ex)
            {
                // Handles failures while starting the background call, when the callback will not
                // run; the flag is reset here for that reason.
                Log.Exception(LogCat, ex);

                ShowError(ex);
                lock (this)
                    IsDeleting = false;
            }
        }

        private void ShowError(Exception ex)
        {
            // The newline fills {0} twice, leaving a blank line before the exception message.
            ITranslatable error = L._i("There was a problem deleting this password:{0}{0}{1}", () => L.args(Environment.NewLine, ex.Message));
            PasswordVaultVm.ShowError(error);
        }
        #endregion
    }
}
