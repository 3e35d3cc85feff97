using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using GetText;
using Utilzr.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// A warning the user may ask not to see again: closing it runs close, then tells closed whether they asked.
    /// </summary>
    public partial class WarningOnce : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public WarningOnce(ITranslatable title, ITranslatable message, Action close, Action<bool> closed)
        {
            InitializeComponent();
            Title = title;
            Message = message;
            // close runs before closed. closed gets DoNotShowAgain as it stands when the button is
            // used.
            CloseCommand = new RelayCommand(o =>
            {
                close?.Invoke();
                closed?.Invoke(DoNotShowAgain);
            });
            LayoutRoot.DataContext = this;
            // Re-announces every text after a language change so bindings read them again.
            L.LocaleChanged += (s, e) =>
            {
                foreach (var name in new[] { nameof(Title), nameof(Message), nameof(DoNotShowAgainText), nameof(CloseButtonText) })
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            };
        }

        public ITranslatable Title { get; }
        public ITranslatable Message { get; }
        public ITranslatable DoNotShowAgainText { get; } = L._i("Don't show this again");
        public ITranslatable CloseButtonText { get; } = L._i("OK");
        public bool DoNotShowAgain { get; set; }
        public ICommand CloseCommand { get; }
    }
}
