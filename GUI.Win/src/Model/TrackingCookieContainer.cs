using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GetText;
using JalleLix;
using SystemToolsWindows.WebData.Implementation;

namespace GUI.Win.Model
{
    /// <summary>
    /// The tracking cookies a malware scan found in one browser (all the cookies given are of that browser), as the
    /// smart scan's cookie results list them: a row per browser, selected for removal until the user unticks it.
    /// </summary>
    public class TrackingCookieContainer : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Browser Browser { get; }

        public List<CookieResult> Cookies { get; }

        public bool DeleteAll { get; set; } = true;

        /// <summary>
        /// Opens the list of this browser's cookies; the results panel sets it.
        /// </summary>
        public ICommand ShowAllCommand { get; set; }

        public ITranslatable FriendlyBrowserName => Browser.ToFriendlyName();

        public TrackingCookieContainer(IEnumerable<CookieResult> cookies)
        {
            Cookies = cookies.ToList();
            Browser = Cookies.Select(c => c.Info.Browser).FirstOrDefault();
        }

        public void InvalidateLocale()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FriendlyBrowserName)));
        }
    }
}
