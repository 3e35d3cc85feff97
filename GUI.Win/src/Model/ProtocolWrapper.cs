using System.ComponentModel;
using GetText;
using SharedDesktop;
using Utilizr.VPN;

namespace GUI.Win.Model
{
    /// <summary>
    /// A VPN connection kind or an OpenVPN transport with the name shown for it in a selector.
    /// </summary>
    public class ProtocolWrapper<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public T Value { get; }

        public ITranslatable DisplayName
        {
            get
            {
                // T may be either enum, so one switch covers the cases of both.
                switch (Value)
                {
                    // Text is looked up on each get, so the name follows the current locale.
                    case ConnectionType.IKEv2:
                        return L._i("IKEv2");
                    case ConnectionType.OpenVPN:
                        return L._i("OpenVPN");
                    case OpenVpnProtocol.Udp:
                        return L._i("UDP");
                    case OpenVpnProtocol.Tcp:
                        return L._i("TCP");
                    default:
                        // Any other value, or another T, shows its ToString text.
                        return Value.ToString().WrapAsTranslatable();
                }
            }
        }

        public ProtocolWrapper(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Call after the locale changes so bindings read DisplayName again in the new language.
        /// </summary>
        public void InvalidateLocale()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayName)));
        }
    }
}
