/*
 * Holds a vault timeout in milliseconds for a bound list. It exposes the value both raw and as a
 * duration string. Change notifications for both are raised whenever the value changes or the
 * locale is switched.
 */
using System.ComponentModel;
using Utilizr.Extensions;

namespace GUI.Win.Model
{
    public class PasswordVaultTimeoutItem: INotifyPropertyChanged
    {
        private long _vaultTimeout;

        /// <inheritdoc/>
        public event PropertyChangedEventHandler? PropertyChanged;

        public long VaultTimeout
        {
            get => _vaultTimeout;
            set
            {
                if(_vaultTimeout == value) return;
                _vaultTimeout = value;
                // VaultTimeoutText is computed from VaultTimeout, so it is notified alongside it.
                // The early return above keeps an assignment of the same value silent.
                OnPropertyChanged(nameof(VaultTimeout), nameof(VaultTimeoutText));
            }
        }

        public string VaultTimeoutText => VaultTimeout.ToDurationFromMilliseconds(maxUnit: MaxDurationUnit.Hours);
        
        public PasswordVaultTimeoutItem(long timeout)
        {
            VaultTimeout = timeout;
        }

        /// <summary>
        /// Re-raises only the text, so bindings reformat the unchanged number in the current
        /// language.
        /// </summary>
        public void LocaleChanged()
        {
            OnPropertyChanged(nameof(VaultTimeoutText));
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
