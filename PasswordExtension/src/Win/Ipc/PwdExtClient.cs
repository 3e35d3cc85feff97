/*
 * Gives the host a single duplex connection to the app service and can start that service when it
 * is not answering. Invoke runs work on a background thread. Under LOCK it creates the client
 * container once with the shared callback singleton, optionally runs StartService, and then calls
 * the action with the client. StartService returns at once when a process with the brand name runs
 * and answers IsAlive; otherwise it launches the brand executable and polls for about 12 seconds.
 * While it probes or launches, IsAttemptingToConnect is true, which App uses to ignore
 * disconnects. A launch that fails with an exception raises FailedToStart.
 */
using PasswordExtension.IPC;
using System;
using Utilizr;
using System.IO;
using System.Diagnostics;
using Utilizr.Async;
using Utilizr.IPC;
using Utilizr.Logging;
using Utilizr.Info;
using PasswordExtension.Service.IPC;
using Utilizr.Windows;
using Branding.Desktop;

namespace PasswordExtension.Win.Ipc
{
    public static class PwdExtClient
    {
        private const string _logCat = "pwd-ext-ipc";

        /// <summary>
        /// Created by the first Invoke and reused afterwards.
        /// </summary>
        private static ClientContainer<IPwdExtService, IPwdExtServiceCallbacks> _pwdExt;

        private static readonly object START_LOCK = new object();

        /// <summary>
        /// Raised with a null sender, since the class is static.
        /// </summary>
        public static event EventHandler<ExceptionEventArgs> FailedToStart;

        public static bool IsAttemptingToConnect { get; private set; }

        static object LOCK = new object();

        /// <summary>
        /// Container setup is serialized by LOCK, but the action runs outside it, so several
        /// actions may use the client at once; results and exceptions reach the caller through
        /// callback and EndInvoke.
        /// </summary>
        public static IAsyncResult Invoke(Action<IPwdExtService> action, AsyncCallback callback = null, bool startService = true)
        {
            return AsyncHelper.BeginExecute(delegate
            {
                lock (LOCK)
                {
                    if (_pwdExt == null)
                    {
                        _pwdExt = ClientContainer.CreateDuplex<IPwdExtService, IPwdExtServiceCallbacks>(Info.ADDRESS, PwdExtServiceCallbacks.Instance);
                    }
                    if (startService)
                    {
                        StartService(_pwdExt, PwdExtServiceCallbacks.Instance);
                    }
                }
                IPwdExtService service = _pwdExt.Client;
                action(service);
            }, callback, true);
        }
        
        public static void EndInvoke(IAsyncResult result)
        {
            AsyncHelper.EndExecute(result);
        }

        /// <summary>
        /// START_LOCK keeps two callers from launching the service at the same time; a second
        /// caller waits and then repeats the check.
        /// </summary>
        public static void StartService(ClientContainer<IPwdExtService, IPwdExtServiceCallbacks> container, IPwdExtServiceCallbacks callbackInstance)
        {
            lock (START_LOCK)
            {
                // If we can't communicate with service, execute it. If we can communicate, jsut return

                try
                {
                    string brandName = Loadable<Config>.Instance.BrandName;
                    // Falls back to the application folder's name, which then also names the
                    // process looked for and the executable launched.
                    if (string.IsNullOrEmpty(brandName))
                        brandName = Path.GetFileName(AppInfo.AppDirectory);

                    try
                    {
                        IsAttemptingToConnect = true;
                        // Skipping the launch needs both a running process and an answering
                        // service; a running process whose service does not answer leads to
                        // another launch.
                        if (Process.GetProcessesByName(brandName).Length > 0 && container.Client.Wrapper().IsAlive())
                            return;
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(_logCat, ex, "Exception trying to query process and call service.");
                        /* not yet open, continue on */
                    }
                    finally { IsAttemptingToConnect = false; }
                    
                    string exe = Path.Combine(AppInfo.AppDirectory, brandName + ".exe") ?? "";

                    bool alive = false;
                    try
                    {
                        IsAttemptingToConnect = true;

                        // The quotes keep an executable path containing spaces as a single
                        // argument.
                        string launchString = "\"" + exe + "\" " + "/restarted --silent --minimize";

                        // Standard Win32 process creation flags: a new console for the child, a
                        // Unicode environment block, and breaking away from the caller's job
                        // object so the service is not bound to the host's job.
                        const uint CREATE_NEW_CONSOLE = 0x00000010;
                        const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
                        const uint CREATE_BREAKAWAY_FROM_JOB = 0x01000000;

                        Processes.LaunchProcess(launchString, IntPtr.Zero, CREATE_UNICODE_ENVIRONMENT | CREATE_NEW_CONSOLE | CREATE_BREAKAWAY_FROM_JOB, false);

                        // With a 2-second sleep after each failed check, this gives about six
                        // checks, at roughly 0, 2, 4, 6, 8 and 10 seconds.
                        DateTime timeout = DateTime.UtcNow.AddSeconds(12);

                        Exception callException = null;
                        do
                        {
                            try
                            {
                                alive = container.Client.Wrapper().IsAlive();
                            }
                            catch (Exception ex)
                            {
                                callException = ex;
                            }
                            finally
                            {
                                if (!alive)
                                    Sleeper.Sleep(2000);
                            }
                        } while (!alive && DateTime.UtcNow < timeout);

                        // Rethrows only when no check succeeded, using the most recent exception
                        // seen; if every check simply returned false, the method returns without
                        // raising FailedToStart.
                        if (!alive && callException != null)
                            throw callException;
                    }
                    finally { IsAttemptingToConnect = false; }
                }
                catch (Exception ex)
                {
                    Log.Exception(_logCat, ex, "");

                    // WinMessageProcessor turns this into a fatal error, which ends the host.
                    FailedToStart?.Invoke(null, new ExceptionEventArgs(ex));
                }
            }
        }

    }
}
