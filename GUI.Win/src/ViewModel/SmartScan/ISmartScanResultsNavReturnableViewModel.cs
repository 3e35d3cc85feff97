/*
 * Contract for a SmartScan results back button: tooltip, command and a settable visibility flag.
 */
using System.Windows.Input;

namespace GUI.Win.ViewModel.SmartScan
{
    public interface ISmartScanResultsNavReturnableViewModel
    {
        GetText.ITranslatable SmartScanResultsNavBackToolTip { get; }
        ICommand SmartScanResultsNavBackCommand { get; }
        bool ShowSmartScanResultsNavButton { get; set; }
    }
}
