/*
 * Adds only a public parameterless constructor to WebShieldSettingsViewModel, with no extra state
 * or behaviour, so an instance can be created directly with new.
 */
using GetText;
using SharedDesktop;
using System.Windows;
using Utilizr;
using Utilzr.WPF;
using Utilizr.Extensions;
using Utilzr.WPF.Util;
using static GUI.Win.ViewModel.Settings.SettingsViewModel;
using GUI.Win.View.Settings;
using CyleRia;
using CyleRia.User;
using GUI.Win.Model;
using Branding.Desktop;

namespace GUI.Win.ViewModel.Settings
{
    public class DesignTimeWebShieldSettingsViewModel : WebShieldSettingsViewModel
    {
        public DesignTimeWebShieldSettingsViewModel()
        {
        }
    }
}
