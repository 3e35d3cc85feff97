using System.ComponentModel;
using GetText;
using Utilizr.VPN;

namespace GUI.Win.Model
{
    /// <summary>
    /// A kill switch mode with the name shown for it in a selector.
    /// </summary>
    public class KillswitchModeWrapper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public KillswitchMode Value { get; }

        public ITranslatable DisplayName => Value == KillswitchMode.OnConnect ? L._i("On when the VPN connects") : L._i("Manual");

        public KillswitchModeWrapper(KillswitchMode value)
        {
            Value = value;
        }

        public void InvalidateLocale()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayName)));
        }
    }
}
