using GetText;
using GUI.Win.Util.GameMode;
using GUI.Win.Util.Settings;
using GUI.Win.View.Editions;
using Engine.Win;
using GUI.Win.Converters;
using GUI.Win.Model;
using GUI.Win.WPFNativeHelpers;
using PasswordExtension.Win;
using SharedDesktop.Widgets;
using CyleRia;
using GUI.Win.Commands;
using GUI.Win.Util.VPN;
using Utilizr.Settings.SharedSettings;
using System.Windows.Interop;
using GUI.Win.Authentication;
using GUI.Win.ViewModel.Toolbox;
using Utilzr.WPF.Converters;
using VpnFiltering.Wrappers;
using Branding;
using GUI.Win.Util;
using static GUI.Win.Model.CategoriesWithSubItems;
using Dalrotia.OE.VpnFiltering;
using ServiceReferenceWrappers;
using Utilizr;
using Microsoft.Win32;

namespace GUI.Win.ViewModel.Settings
{
    /// <summary>
    /// Adds no members or behaviour of its own. Constructing it runs the parameterless
    /// GameModeSettingsViewModel constructor unchanged, so any setup or side effects there apply
    /// here too.
    /// </summary>
    public class DesignTimeGameModeSettingsViewModel : GameModeSettingsViewModel
    {
        public DesignTimeGameModeSettingsViewModel() : base()
        {
        }
    }
}
