using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using GetText;
using SystemToolsWindows.WebData.Implementation;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// The tracking cookies found in one browser, listed by host, name and path, with a button that closes the list.
    /// </summary>
    public partial class CookieViewer : UserControl
    {
        public CookieViewer(Browser browser, List<CookieInfo> cookies, ICommand closeCommand, ITranslatable title)
        {
            InitializeComponent();
            Cookies = cookies;
            CloseCommand = closeCommand;
            Title = title;
            LayoutRoot.DataContext = this;
        }

        public List<CookieInfo> Cookies { get; }
        public ICommand CloseCommand { get; }
        public ITranslatable Title { get; }
        public ITranslatable CloseButtonText { get; } = L._i("Close");
    }
}
