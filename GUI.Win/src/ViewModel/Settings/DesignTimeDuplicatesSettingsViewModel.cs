/*
 * Design-time subclass of the duplicates settings view model that only calls the base constructor
 * and adds no behaviour.
 */
using GetText;
using GUI.Win.Model;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Threading;
using Utilizr.Util;

namespace GUI.Win.ViewModel.Settings
{
    public class DesignTimeDuplicatesSettingsViewModel : DuplicatesSettingsViewModel
    {
        public DesignTimeDuplicatesSettingsViewModel() : base() { }
    }
}
