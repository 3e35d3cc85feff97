using Branding.Desktop;
using SharedDesktop;
using Utilzr;
using Utilzr.WPF;
using GetText;
using GUI.Win.View.Settings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
#if TRINETCORE
#endif

namespace GUI.Win.ViewModel.Settings
{
    public class DesignTimeProtectionSettingsViewModel : ProtectionSettingsViewModel
    {        
        public DesignTimeProtectionSettingsViewModel()
        {
            
        }
    }
}
