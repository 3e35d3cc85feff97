/*
 * Creates the machine-wide named mutex and events that let separate launches of the program
 * coordinate, and starts listener threads that react when an event is signalled. Each name is
 * rebuilt on every read from the Global scope, the brand name and a fixed suffix, so builds with
 * different brand names get separate objects. The static constructor opens them all on first use
 * of any member, so Config.Instance must already be usable by then. A later launch signals an
 * event with Set and exits, while the process that holds AppRunning waits on it through Listen.
 */
using System;
using Branding.Desktop;
using System.Threading;
using Utilizr.Threading;

namespace GUI.Win.Util
{
    // Wondering what the '$APP/$APP' is all about? Well, apparently Windows requires the format "Global<SEPARATOR><NAME>", eg. "GlobalMyMutex", where <SEPARATOR> is any ASCII character EXCLUDING 92; '\'.
    // The docs say load of bullshit. The only thing that worked was the separator being '$' (36).
    public static class Mutexes
    {
        /// <summary>
        /// Puts the names in the machine-wide namespace rather than the current session's, so
        /// launches from different Windows sessions still reach the same objects.
        /// </summary>
        private const string MUTEX_SCOPE = "Global";

        /// <summary>
        /// Example: with a brand name of X this getter yields Global$X$app.running. The names below
        /// differ only in suffix, and two handles built from one name would open the same object,
        /// so suffixes must stay unique.
        /// </summary>
        private static string APP_RUNNING
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "app.running"; }
        }

        private static string APP_SHOW_EVENT
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "app.show"; }
        }

        private static string WSC_UPDATE_EVENT
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "wsc.install"; }
        }

        private static string WSC_ENABLE_EVENT
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "wsc.enable"; }
        }

        private static string WSC_DISABLE_EVENT
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "wsc.disable"; }
        }

        private static string WSC_RENEW_EVENT
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "wsc.renew"; }
        }

        private static string PWD_VAULT
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "pwd.vault"; }
        }

        private static string PWD_VAULT_SERVER
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "pwd.vault.server"; }
        }

        private static string CUSTOM_SCAN
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "custom.scan"; }
        }

        private static string START_TRIAL
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "start.trial"; }
        }

        private static string WEBSHIELD_WHITELIST
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "webshield.whitelist"; }
        }

        private static string TESTER_INVALIDATE_CLIENT
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "invalidate.client"; }
        }

        private static string GENERATE_TROUBLESHOOTING_DATA
        {
            get { return MUTEX_SCOPE + '$' + Config.Instance.BrandName + '$' + "troubleshooting.data"; }
        }

        #region Synchronizing mutex
        /// <summary>
        /// Held by the launch acting as the running app; Switches tests it with SafeWaitOne(0) to
        /// learn whether another launch already holds it.
        /// </summary>
        public static GlobalMutex AppRunning;
        #endregion

        #region Events
        /// <summary>
        /// Each event is a request with no payload, so any data it needs travels separately, as
        /// Switches does by saving stored switches before calling Set.
        /// </summary>
        public static GlobalEventWaitHandle ShowApp;
        public static GlobalEventWaitHandle WSCUpdate;
        public static GlobalEventWaitHandle WSCEnable;
        public static GlobalEventWaitHandle WSCDisable;
        public static GlobalEventWaitHandle WSCRenew;
        public static GlobalEventWaitHandle PwdVaultView;
        public static GlobalEventWaitHandle PwdVaultServer;
        public static GlobalEventWaitHandle CustomScan;
        public static GlobalEventWaitHandle StartTrial;
        public static GlobalEventWaitHandle WebShieldWhitelist;
        public static GlobalEventWaitHandle TesterInvalidateClient;
        public static GlobalEventWaitHandle GenerateTroubleshootingData;
        #endregion

        static Mutexes()
        {
            AppRunning = GlobalMutex.New(true, APP_RUNNING);
            // AutoReset means each Set releases a single waiter and then resets, and a Set made
            // while nobody waits stays pending for the next wait, so a request sent before Listen
            // starts is not lost.
            ShowApp = GlobalEventWaitHandle.New(false, APP_SHOW_EVENT, EventResetMode.AutoReset);
            WSCUpdate = GlobalEventWaitHandle.New(false, WSC_UPDATE_EVENT, EventResetMode.AutoReset);
            WSCEnable = GlobalEventWaitHandle.New(false, WSC_ENABLE_EVENT, EventResetMode.AutoReset);
            WSCDisable = GlobalEventWaitHandle.New(false, WSC_DISABLE_EVENT, EventResetMode.AutoReset);
            WSCRenew = GlobalEventWaitHandle.New(false, WSC_RENEW_EVENT, EventResetMode.AutoReset);
            PwdVaultView = GlobalEventWaitHandle.New(false, PWD_VAULT, EventResetMode.AutoReset);
            PwdVaultServer = GlobalEventWaitHandle.New(false, PWD_VAULT_SERVER, EventResetMode.AutoReset);
            CustomScan = GlobalEventWaitHandle.New(false, CUSTOM_SCAN, EventResetMode.AutoReset);
            StartTrial = GlobalEventWaitHandle.New(false, START_TRIAL, EventResetMode.AutoReset);
            WebShieldWhitelist = GlobalEventWaitHandle.New(false, WEBSHIELD_WHITELIST, EventResetMode.AutoReset);
            TesterInvalidateClient = GlobalEventWaitHandle.New(false, TESTER_INVALIDATE_CLIENT, EventResetMode.AutoReset);
            GenerateTroubleshootingData = GlobalEventWaitHandle.New(false, GENERATE_TROUBLESHOOTING_DATA, EventResetMode.AutoReset);
        }

        /// <summary>
        /// Runs action on a thread of its own each time another copy of the program sets the event (see Switches).
        /// </summary>
        public static void Listen(GlobalEventWaitHandle handle, Action action)
        {
            // Each call starts a new endless background thread, which does not keep the process
            // alive at exit, and action runs on that thread rather than the caller's. Two Listen
            // calls on one handle give two waiters, and each Set wakes only one of them.
            new Thread(() =>
            {
                while (true)
                {
                    // A false result just loops back into another wait. Exceptions thrown by
                    // action are not caught here.
                    if (handle.SafeWaitOne())
                        action();
                }
            }) { IsBackground = true, Name = "hand-off" }.Start();
        }

    }
}
