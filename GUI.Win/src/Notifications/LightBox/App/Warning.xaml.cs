using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using GetText;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// A message with one button (its text and command), e.g. an error in a lightbox.
    /// </summary>
    public partial class Warning : UserControl, INotifyPropertyChanged
    {
        private ITranslatable _message;
        private ITranslatable _buttonMessage;
        private ICommand _buttonCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        public Warning()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            // Re-announces both texts after a language change so bindings read them again.
            L.LocaleChanged += (s, e) => OnPropertyChanged(nameof(Message), nameof(ButtonMessage));
        }

        public ITranslatable Message
        {
            get => _message;
            set { _message = value; OnPropertyChanged(nameof(Message)); }
        }

        public ITranslatable ButtonMessage
        {
            get => _buttonMessage;
            set { _buttonMessage = value; OnPropertyChanged(nameof(ButtonMessage)); }
        }

        public ICommand ButtonCommand
        {
            get => _buttonCommand;
            set { _buttonCommand = value; OnPropertyChanged(nameof(ButtonCommand)); }
        }

        /// <summary>
        /// Raises one change per name, so one call can refresh several bindings.
        /// </summary>
        private void OnPropertyChanged(params string[] names)
        {
            foreach (var name in names)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
