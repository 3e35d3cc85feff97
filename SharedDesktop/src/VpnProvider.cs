/*
 * Scan scheduling and OpenVPN protocol enumerations, with GUI aliases sharing the base values.
 */
using Utilizr.Logging;
using Utilizr.VPN;

namespace SharedDesktop
{
    public enum ScheduledScanInterval
    {
        Monthly = 0,
        BiWeekly = 1,
        Weekly = 2,
        /// <summary>
        /// Values are explicit and not in frequency order: Never is 3 and Daily is 4, so stored
        /// numbers map by value.
        /// </summary>
        Daily = 4,
        Never = 3
    }

    public enum ScheduledScanType
    {
        Quick,
        Full,
        Smart,
        // The names the GUI uses.
        QuickScan = Quick,
        FullScan = Full,
        SmartScan = Smart
    }

    public enum OpenVpnProtocol
    {
        UDP,
        TCP,
        // The names the GUI uses.
        Udp = UDP,
        Tcp = TCP,
    }
}
