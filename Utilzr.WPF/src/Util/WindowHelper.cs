using System.Linq;
using System.Windows;

namespace Utilzr.WPF.Util
{
    public static class WindowHelper
    {
        /// <summary>
        /// Whether one of the application's windows is the active (foreground) window.
        /// </summary>
        public static bool ApplicationIsActive()
        {
            return Application.Current?.Windows.OfType<Window>().Any(w => w.IsActive) == true;
        }
    }
}
