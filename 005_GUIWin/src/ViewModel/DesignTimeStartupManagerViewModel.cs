using GetText;
using GUI.Win.Model;
using GUI.Win.Util;
using GUI.Win.ViewModel.Controls;
using Newtonsoft.Json;
using Utilizr.WPF;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Parameterless subclass used as a design-time data context for the startup manager view.
    /// </summary>
    public class DesignTimeStartupManagerViewModel : StartupManagerViewModel
    {
        public DesignTimeStartupManagerViewModel() { }
    }
}
