using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Utilizr.Logging;

namespace Engine.Win.WIFIWatcher
{
    /// <summary>
    /// Raises ConnectionDetected when a wireless network connection completes, with whether the network is secured,
    /// as the Windows WLAN service tells them (the Native Wifi API). Under Mono wlanapi.dll is the stand-in in
    /// stubs/native/wlanapi.
    /// </summary>
    public class WifiWatcher : IDisposable
    {
        private const string LogCat = "wifi-watcher";
        /// <summary>
        /// Version 2 is the Native Wifi client version for Windows Vista and later.
        /// </summary>
        private const uint WLAN_CLIENT_VERSION_2 = 2;
        private const uint WLAN_NOTIFICATION_SOURCE_ACM = 0x8;
        private const uint wlan_notification_acm_connection_complete = 10;
        private const int wlan_intf_opcode_current_connection = 7;

        private IntPtr _handle;
        // Kept for as long as the WLAN service may call it.
        private readonly WlanNotificationCallback _callback;

        public WifiWatcher()
        {
            // Any nonzero result is a Win32 error code, turned into a Win32Exception.
            var error = WlanOpenHandle(WLAN_CLIENT_VERSION_2, IntPtr.Zero, out _, out _handle);
            if (error != 0)
                throw new Win32Exception((int)error);
            // Stored in the field before registering, so the delegate the service calls stays
            // reachable for the garbage collector.
            _callback = OnNotification;
            // Only ACM notifications are registered. Passing true makes the service drop repeated
            // notifications.
            error = WlanRegisterNotification(_handle, WLAN_NOTIFICATION_SOURCE_ACM, true, _callback, IntPtr.Zero, IntPtr.Zero, out _);
            if (error != 0)
            {
                // Closes the opened handle before throwing, because the caller never gets an
                // object to dispose.
                Dispose();
                throw new Win32Exception((int)error);
            }
        }

        public event EventHandler<WifiConnectionEventArgs> ConnectionDetected;

        /// <summary>
        /// A second call returns at once. Closing the handle also ends its notification
        /// registration.
        /// </summary>
        public void Dispose()
        {
            if (_handle == IntPtr.Zero)
                return;
            WlanCloseHandle(_handle, IntPtr.Zero);
            _handle = IntPtr.Zero;
        }

        /// <summary>
        /// Runs on a WLAN service thread, so ConnectionDetected handlers run there too, not on a UI
        /// thread.
        /// </summary>
        private void OnNotification(ref WLAN_NOTIFICATION_DATA data, IntPtr context)
        {
            // Only completed connections count; every other ACM notification is ignored.
            if (data.NotificationSource != WLAN_NOTIFICATION_SOURCE_ACM || data.NotificationCode != wlan_notification_acm_connection_complete)
                return;
            // Fails if the connection has already dropped again; that is logged, and no event is
            // raised.
            var error = WlanQueryInterface(_handle, ref data.InterfaceGuid, wlan_intf_opcode_current_connection, IntPtr.Zero, out _, out var attributes, IntPtr.Zero);
            if (error != 0)
            {
                Log.Info(LogCat, $"No current connection on {data.InterfaceGuid}: {new Win32Exception((int)error).Message}");
                return;
            }
            // Copied into managed memory before the native buffer is freed. Swapping these two
            // lines would read freed memory.
            var connection = Marshal.PtrToStructure<WLAN_CONNECTION_ATTRIBUTES>(attributes);
            WlanFreeMemory(attributes);
            var secure = connection.wlanSecurityAttributes.bSecurityEnabled;
            Log.Info(LogCat, $"Wireless connection to {connection.strProfileName}, security {(secure ? "enabled" : "disabled")}");
            // Always true or false here, never null.
            ConnectionDetected?.Invoke(this, new WifiConnectionEventArgs(secure));
        }

        /// <summary>
        /// Winapi matches the convention the service calls back with: stdcall on 32-bit.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate void WlanNotificationCallback(ref WLAN_NOTIFICATION_DATA data, IntPtr context);

        [StructLayout(LayoutKind.Sequential)]
        private struct WLAN_NOTIFICATION_DATA
        {
            public uint NotificationSource;
            public uint NotificationCode;
            public Guid InterfaceGuid;
            public uint dwDataSize;
            public IntPtr pData;
        }

        /// <summary>
        /// The Unicode CharSet makes the profile name an inline WCHAR[256].
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WLAN_CONNECTION_ATTRIBUTES
        {
            public int isState;
            public int wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strProfileName;
            public WLAN_ASSOCIATION_ATTRIBUTES wlanAssociationAttributes;
            public WLAN_SECURITY_ATTRIBUTES wlanSecurityAttributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WLAN_ASSOCIATION_ATTRIBUTES
        {
            /// <summary>
            /// Only the first uSSIDLength of the 32 SSID bytes are meaningful.
            /// </summary>
            public uint uSSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] ucSSID;
            public int dot11BssType;
            /// <summary>
            /// Six bytes: the BSSID as a MAC address.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public int dot11PhyType;
            public uint uDot11PhyIndex;
            public uint wlanSignalQuality;
            public uint ulRxRate;
            public uint ulTxRate;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WLAN_SECURITY_ATTRIBUTES
        {
            /// <summary>
            /// Each bool marshals as a 4-byte Win32 BOOL, matching the native field size.
            /// </summary>
            public bool bSecurityEnabled;
            public bool bOneXEnabled;
            public int dot11AuthAlgorithm;
            public int dot11CipherAlgorithm;
        }

        [DllImport("wlanapi.dll")]
        private static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanRegisterNotification(IntPtr hClientHandle, uint dwNotifSource, bool bIgnoreDuplicate, WlanNotificationCallback funcCallback,
            IntPtr pCallbackContext, IntPtr pReserved, out uint pdwPrevNotifSource);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanQueryInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, int OpCode, IntPtr pReserved, out uint pdwDataSize,
            out IntPtr ppData, IntPtr pWlanOpcodeValueType);

        [DllImport("wlanapi.dll")]
        private static extern void WlanFreeMemory(IntPtr pMemory);

        [DllImport("wlanapi.dll")]
        private static extern uint WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);
    }

    public class WifiConnectionEventArgs : EventArgs
    {
        public WifiConnectionEventArgs(bool? secureConnection)
        {
            SecureConnection = secureConnection;
        }

        /// <summary>
        /// Whether the network is encrypted; null when that can't be told.
        /// </summary>
        public bool? SecureConnection { get; }
    }
}
