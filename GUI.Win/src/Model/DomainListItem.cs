using Utilzr.WPF;

namespace GUI.Win.Model
{
    /// <summary>
    /// A site on the web shield's whitelist in the settings' list: its domain, whether it is newly typed in and not yet
    /// kept by the service, and whether a call about it is under way.
    /// </summary>
    public class DomainListItem : ParentViewModel
    {
        private string _domain;
        private bool _isNew;
        private bool _isBusy;

        public DomainListItem(string domain, bool isNew, bool isBusy)
        {
            _domain = domain;
            _isNew = isNew;
            _isBusy = isBusy;
        }

        public string Domain
        {
            get => _domain;
            set
            {
                if (_domain == value) return;
                _domain = value;
                OnPropertyChanged(nameof(Domain));
            }
        }

        public bool IsNew
        {
            get => _isNew;
            set
            {
                if (_isNew == value) return;
                _isNew = value;
                OnPropertyChanged(nameof(IsNew));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
    }
}
