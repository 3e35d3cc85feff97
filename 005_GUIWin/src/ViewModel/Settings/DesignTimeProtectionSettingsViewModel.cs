using Branding.Desktop;
using SharedDesktop;
using SharedDesktop.Response;
using SharedDesktop.Util;
using Utilzr;
using Utilzr.WPF;
using GetText;
using GUI.Win.Controller;
using GUI.Win.View.Settings;
using GUI.Win.ViewModel.Settings.Base;
using GUI.Model.Common.Helpers;
using SharedDesktop.Util.Extensions;
using SharedXPlat.Response.Antivirus;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using SharedDesktop.Suites;
using SharedXPlat.Dialogs;
#if TRINETCORE
using Trinet.Core.IO.Ntfs;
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
