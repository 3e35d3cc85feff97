using Engine.Win.DuplicateFinders;
using GetText;
using GUI.Win.Converters;
using GUI.Win.Model;
using GUI.Win.Util.Settings;
using GUI.Win.WPFNativeHelpers;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Settings.Serializer;
using Utilizr.Settings.SharedSettings;
using Utilizr.Threading;
using Utilizr.Util;
using Utilizr.WPF.Converters;

namespace GUI.Win.ViewModel.Settings
{
    /// <summary>
    /// Adds no members. It only chains to the parameterless base constructor, so it builds exactly
    /// like DuplicatesSettingsViewModel.
    /// </summary>
    public class DesignTimeDuplicatesSettingsViewModel : DuplicatesSettingsViewModel
    {
        public DesignTimeDuplicatesSettingsViewModel() : base() { }
    }
}
