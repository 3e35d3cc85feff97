/*
 * Defines expander text colours and SmartScan result banner kinds.
 */
namespace GUI.Win.ViewModel.SmartScan
{
    public enum ExpanderTextForeground
    {
        White,
        Red,
        Orange,
        Yellow,
        /// <summary>
        /// Normal aliases White and Warning aliases Orange.
        /// </summary>
        Normal = White,
        Warning = Orange
    }

    public enum SmartScanResultsBanner
    {
        Upgrade,
        TotalAdblockInstall
    }
}
