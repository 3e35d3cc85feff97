/*
 * Subclass of the startup manager view model that adds no members and has only an empty
 * parameterless constructor.
 */
using GetText;
using GUI.Win.Model;
using GUI.Win.Util;
using Newtonsoft.Json;
using Utilzr.WPF;

namespace GUI.Win.ViewModel
{
    public class DesignTimeStartupManagerViewModel : StartupManagerViewModel
    {
        public DesignTimeStartupManagerViewModel() { }
    }
}
