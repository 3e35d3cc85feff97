using GetText;
using PWM;
using Utilizr;
using Utilzr.WPF;
using Texts = GUI.Win.Strings.ViewModels.PasswordVaultListViewModel;

namespace GUI.Win.Model
{
    /// <summary>
    /// One row of the vault's list: the entry, and whether its password is shown. The password is read from the vault
    /// only while it is shown, so the vault must be unlocked then.
    /// </summary>
    public class PasswordListItem : ParentViewModel
    {
        private const string Mask = "••••••••";
        private bool _isPasswordShown;

        public PwdEntry PwdEntry { get; }

        /// <summary>
        /// The list sorts by this.
        /// </summary>
        public string Title => PwdEntry.Title;

        public bool IsPasswordShown
        {
            get => _isPasswordShown;
            set
            {
                if (_isPasswordShown == value) return;
                _isPasswordShown = value;
                OnPropertyChanged(nameof(IsPasswordShown), nameof(Password), nameof(ViewToolTip));
            }
        }

        public string Password => IsPasswordShown ? PwdManager.GetPasswordForEntry(PwdEntry).ToUnsecureString() : Mask;

        public ITranslatable ViewToolTip => IsPasswordShown ? Texts.HidePasswordButtonToolTip : Texts.ShowPasswordButtonToolTip;

        public PasswordListItem(PwdEntry entry)
        {
            PwdEntry = entry;
            entry.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(PwdEntry.Title))
                    OnPropertyChanged(nameof(Title));
            };
        }

        public void InvalidateLocale()
        {
            OnPropertyChanged(nameof(ViewToolTip));
        }
    }
}
