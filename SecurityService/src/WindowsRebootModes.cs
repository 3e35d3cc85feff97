/*
 * Wraps the kernel32 OOBE functions and a few registry checks to decide whether Windows setup has
 * finished. IsOOBEComplete combines the OS answer with a flag saved in AntivirusConfig, so a
 * stored true always wins. IsWindowsInAuditMode reads the setup ImageState value and a cloud tier
 * value, and the saved flag overrides both. WaitOOBEComplete blocks until setup completes: it
 * registers a native callback that sets an event, waits on that event, saves the flag once, then
 * unregisters.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Engine.Win;
using JalleLix;
using Microsoft.Win32;
using Utilizr.Logging;
using Utilizr.Windows;
using Utilizr.Extensions;
using Utilizr;
using Utilizr.Info;
using Utilizr.Conversion;

namespace SecurityService
{
    public static class WindowsRebootModes
    {
        /// <summary>
        /// This signature matches the native completion callback, which takes one context pointer.
        /// </summary>
        public delegate void CallBack(IntPtr CallbackContext);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OOBEComplete(ref bool bComplete);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool RegisterWaitUntilOOBECompleted(IntPtr cb, IntPtr context, ref IntPtr waithandle);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool UnregisterWaitUntilOOBECompleted(IntPtr waithandle);

        private static ManualResetEvent _oobeCompleteEvent;
        /// <summary>
        /// IntPtr.Zero means no wait is currently registered.
        /// </summary>
        private static IntPtr _oobeWaithandle = IntPtr.Zero;
        /// <summary>
        /// The delegate is held in a static field so it is not garbage collected while native code
        /// still holds its function pointer.
        /// </summary>
        private static CallBack _oobeCallback;


        public static bool IsOOBEComplete()
        {
            bool oobeComplete = false;
            // The call's return value is ignored. If the call fails, oobeComplete stays false and
            // only the config flag decides.
            OOBEComplete(ref oobeComplete);
            Log.Info(GlobalIdentifiers.Hardening.WINHELP_LOG_CAT, $"OOBE Complete: {oobeComplete} {AntivirusConfig.Instance.OOBEComplete}");
            return AntivirusConfig.Instance.OOBEComplete || oobeComplete;
        }
        
        public static bool IsWindowsInAuditMode()
        {
            var inAuditMode = false;
            RegistryKey key = null;
            if (Platform.Is64BitOS)
            {
                // On 64-bit systems, the key is opened first with the second argument false. If
                // that yields null, or on 32-bit systems, the call below retries with true.
                key = RegistryHelper.GetKeyFromPath(GlobalIdentifiers.Hardening.SETUP_STATE_REGISTRY_PATH, false, nameof(Platform.Is64BitOS));
            }

            key ??= RegistryHelper.GetKeyFromPath(GlobalIdentifiers.Hardening.SETUP_STATE_REGISTRY_PATH, true, nameof(Platform.Is64BitOS));
            Log.Info(GlobalIdentifiers.Hardening.WINHELP_LOG_CAT, $"OOBE reg {key} {string.Join(", ", key?.GetValueNames() ?? new string[0])}");

            var data = key?.GetValue("ImageState")?.ToString();
            // Any ImageState value containing "reseal", in any letter case, counts as audit mode.
            // A missing key or value gives false.
            inAuditMode = data?.Contains("RESEAL", StringComparison.OrdinalIgnoreCase) ?? false;

            if (!inAuditMode)
            {
                var cloudTierKey = RegistryHelper.GetKeyFromPath(GlobalIdentifiers.DalrotiaRegistration.CLOUD_TIER_KEY_PATH, nameof(Platform.Is64BitOS), false);
                // A value not stored as an int yields null and does not count. A tier of 2 means
                // audit mode, while 0 or null does not.
                var cloudTierVal = cloudTierKey?.GetValue(GlobalIdentifiers.Actions.KEY) as int?;
                Log.Info(GlobalIdentifiers.Hardening.WINHELP_LOG_CAT, $"OOBE cloud tier {cloudTierVal}");
                inAuditMode = cloudTierVal.HasValue && cloudTierVal > 0;
                cloudTierKey?.Dispose();
            }

            Log.Info(GlobalIdentifiers.Hardening.WINHELP_LOG_CAT, $"OOBE Complete: {inAuditMode} {data}");
            key?.Dispose();

            // Some times the image state gets tagged as audit mode even if we know it is complete, we always wait for OOBE if we set this 
            if (AntivirusConfig.Instance.OOBEComplete)
            {
                inAuditMode = false;
                Log.Info("ANTIVIRUS_OOBE_COMPLETE_OVERRIDE", "Overriding OOBE completed to uninstall successfully");
            }

            return inAuditMode;
        }

        public static void WaitOOBEComplete()
        {
            // The fast path returns without registering anything when setup is already known to be
            // done.
            if (IsOOBEComplete()) return;
            // A wait is registered only when none is held. After a successful unregister, the
            // handle returns to zero, so a later call registers again.
            if (_oobeWaithandle == IntPtr.Zero)
            {
                _oobeCompleteEvent = new ManualResetEvent(false);
                _oobeCallback = new CallBack(context => _oobeCompleteEvent.Set());
                if (!RegisterWaitUntilOOBECompleted(
                    Marshal.GetFunctionPointerForDelegate(_oobeCallback),
                    IntPtr.Zero, ref _oobeWaithandle))
                {
                    // The handle is cleared before throwing so the next call retries registration;
                    // the error code comes from SetLastError.
                    _oobeWaithandle = IntPtr.Zero;
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }

            Log.Info("Waiting for OEM Complete");

            // The log entry depends on the wait result, but the flag below is saved either way.
            if (_oobeCompleteEvent.SafeWaitOne())
            {
                Log.Info("OOBE Complete");
            }

            // Only mark as complete once so we don't save the config every time
            if (!AntivirusConfig.Instance.OOBEComplete)
            {
                AntivirusConfig.Instance.OOBEComplete = true;
                AntivirusConfig.Instance.Save(nameof(WaitOOBEComplete));
            }

            try
            {
                // Failure to unregister is thrown and then caught below, so it is only logged and
                // never reaches the caller.
                if (!UnregisterWaitUntilOOBECompleted(_oobeWaithandle))
                {
                    _oobeWaithandle = IntPtr.Zero;
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                _oobeWaithandle = IntPtr.Zero;
            }
            catch (Exception e)
            {
                Log.Exception(GlobalIdentifiers.Hardening.WINHELP_LOG_CAT, e);
            }
        }
    }
}
