/*
 * Runs the native messaging host. At startup it sets up logging and crash reporting, wires a
 * message processor whose replies are written to the port, and exits with code 2 for an
 * unauthenticated caller. A background loop then reads each message from the port and hands it to
 * the processor, while the startup thread blocks on _workDone. End of input, a lost service
 * connection, a write failure or a processor fatal error each call AllowExit. AllowExit sets
 * _disconnected and releases the wait, and the process then exits with code 0.
 */
using System;
using System.Threading;
using Utilizr;
using Utilizr.Info;
using Utilizr.Logging;
using PasswordExtension.Win.Ipc;
using Branding.Desktop;
using PasswordExtension.Native;
using Utilizr.Async;

namespace PasswordExtension.Win
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private readonly string _logCat = "nm-main";

        private Port _port;

        /// <summary>
        /// Signalled by AllowExit; the startup thread waits on it for the whole life of the host.
        /// </summary>
        private ManualResetEvent _workDone;
        /// <summary>
        /// Checked by the read loop before each read; once true, the loop ends after the current
        /// message.
        /// </summary>
        private bool _disconnected = false;

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);

            AppInfo.DirectoryRoot = AppInfoRoot.AppDataLocal;
            AppInfo.AppName = Loadable<Config>.Instance.BrandName;
            Log.BasicConfigure(System.IO.Path.Combine(AppInfo.LogDirectory, "nmh.log"));

            AppDomain.CurrentDomain.UnhandledException += (s, args) =>
            {
                CrashHandler.HandleCrash(s, args);
            };

            this._workDone = new ManualResetEvent(false);

            PwdExtServiceCallbacks.Instance.Disconnected += delegate (object s, EventArgs args)
            {
                // A disconnect while PwdExtClient is probing or relaunching the service must not
                // end the host, so it is ignored; only a disconnect outside those windows ends it.
                if (PwdExtClient.IsAttemptingToConnect)
                    return;
                
                Log.Info(this._logCat, "Lost connection with app service");
                this.AllowExit();
            };

            WinMessageProcessor messageProcessor = new WinMessageProcessor((string msg) =>
            {
                try
                {
                    // _port is null until it is created further down, so replies produced before
                    // then are dropped by the ?. rather than throwing.
                    this._port?.Write(msg);
                }
                catch (Exception ex)
                {
                    Log.Exception(this._logCat, ex, "");
                    this.AllowExit();
                }
            });
            // Also fires when the service cannot be started, because the processor forwards
            // PwdExtClient.FailedToStart here.
            messageProcessor.FatalError += (object s, ExceptionEventArgs args) =>
            {
                if (args.Exception != null)
                    Log.Exception(this._logCat, args.Exception, "");
                else
                    Log.Error(this._logCat, "Native message processor has FatalError");

                this.AllowExit();
            };
            
            messageProcessor.Register(PwdExtServiceCallbacks.Instance);
            
            // Runs before the port is opened, so no message is ever read for an unauthenticated
            // caller.
            if (!messageProcessor.IsAuthenticatedCaller())
            {
                Log.Info("UNAUTHORIZED CALLER!");
                Environment.Exit((int)ExitCode.AuthFailure);
            }
            
            Log.Info(this._logCat, "Started with args: " + string.Join(" ", e.Args));

            try
            {
                this._port = new Port();

                AsyncHelper.BeginExecute(delegate
                {
                    while (!this._disconnected)
                    {
                        string processingMsg = null;

                        try
                        {
                            string message = this._port.Read();
                            // The callback records the type as soon as it is known, so the catch
                            // below can name the message that failed.
                            messageProcessor.ReadJson(message, (msgType, browser, tabID) =>
                            {
                                processingMsg = msgType;
                                Log.Info(this._logCat, $"Processing message of type '{msgType}', for browser '{browser}', tabID = {tabID}");
                            });
                            GC.Collect();
                        }
                        catch (EndOfInputStreamException ex)
                        {
                            /* extension disconnected */
                            Log.Info(this._logCat, "Entered end of input stream");
                            // The loop stops at its next check of _disconnected.
                            this.AllowExit();
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged and the loop moves on to the next
                            // message, so one bad message does not end the host.
                            Log.Exception(this._logCat, ex, "Exception while processing message: {0}", processingMsg ?? "NO MESSAGE");
                        }
                    }
                }, ar =>
                {
                    try
                    {
                        // Rethrows anything that escaped the loop, and such a failure ends the
                        // host.
                        AsyncHelper.EndExecute(ar);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(this._logCat, ex, "");
                        this.AllowExit();
                    }
                }, false);

                // Blocks the startup thread until AllowExit; execution then falls through to exit
                // with code 0.
                this._workDone.WaitOne();
            }
            catch (Exception ex)
            {
                Log.Exception(this._logCat, ex, "");
                Environment.Exit((int)ExitCode.Generic);
            }

            Environment.Exit((int)ExitCode.Ok);
        }

        /// <summary>
        /// Calling it again has no further effect, since the flag stays true and the event stays
        /// set.
        /// </summary>
        private void AllowExit()
        {
            this._disconnected = true;
            this._workDone.Set();
        }

        /// <summary>
        /// Each value becomes the process exit code passed to Environment.Exit.
        /// </summary>
        private enum ExitCode
        {
            Ok = 0,
            Generic = 1,
            AuthFailure = 2
        }
    }
}
