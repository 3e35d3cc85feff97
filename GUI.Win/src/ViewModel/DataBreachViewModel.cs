using System;
using System.Windows.Input;
using static Engine.Win.SSApp;
using GetText;
using CyleRia;
using CyleRia.User;
using SharedDesktop.UI;
using SharedDesktop.Website;
using Utilizr.Conversion;
using Utilzr.WPF;
using Utilzr.WPF.Util;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// The data breach page: whether an email address was in a known data breach, checked on the brand's website
    /// (signed in), where the results are shown.
    /// </summary>
    public class DataBreachViewModel : ParentViewModel, INavigationProvider
    {
        private static DataBreachViewModel _instance;
        public static DataBreachViewModel Instance => _instance ?? (_instance = new DataBreachViewModel());

        private string _email;

        public NavigationItemViewModel NavItemVm { get; }

        public ITranslatable Title { get; } = L._i("Data Breach Check");
        public ITranslatable Message { get; } = L._i("Find out whether your email address was in a known data breach, and what was exposed with it.");
        public ITranslatable CheckText { get; } = L._i("Check now");

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public ICommand CheckCommand { get; }

        protected DataBreachViewModel()
        {
            NavItemVm = new NavigationItemViewModel("DataBreach", L._i("Data Breach Check"), L._i("Check whether your email address was in a data breach"),
                NavCategory.Security, true, "data-breach");
            NavItemVm.View = new LazyUI(() => new View.DataBreach { DataContext = this });
            NavItemVm.PreNavItemShown = () =>
            {
                // Filled in only while the box is empty, so an address the user typed is kept; an
                // auto signup address is never offered.
                if (string.IsNullOrEmpty(Email) && Details.Instance.HasValidEmail && !Details.Instance.IsAutoSignupEmailAddress)
                    Email = Details.Instance.EmailAddress;
            };
            CheckCommand = new RelayCommand(o => Check());
            // The texts are fixed objects, so their bindings are told to read them again in the
            // new language.
            L.LocaleChanged += (s, e) => OnPropertyChanged(nameof(Title), nameof(Message), nameof(CheckText));
        }

        /// <summary>
        /// Opens the results for the address on the website; an anonymous account's check is told apart.
        /// </summary>
        public void Check()
        {
            // A blank or whitespace address opens nothing and leaves the last-done time as it was.
            if (string.IsNullOrWhiteSpace(Email))
                return;
            var origin = Details.Instance.IsAutoSignupEmailAddress ? SS_URL_ORIGIN.WIN_GUIV2_DATA_BREACH_ANONYMOUS_ACCOUNT : SS_URL_ORIGIN.WIN_GUIV2_DATA_BREACH_CHECK;
            AppState.WebsiteLinks.LoginToWebsiteAsync(SS_URL.DATA_BREACH_RESULTS, origin, SS_URL_ACTION.NONE, "email=" + Uri.EscapeDataString(Email.Trim()));
            // The sign-in is not awaited, so the check counts as done once it is asked for.
            UIState.Instance.DataBreachLastDoneUtc = DateTime.UtcNow.ToUnixTimestamp();
            UIState.SaveInstanceAsync();
        }
    }
}
