/*
 * Runs as a Windows service that watches another service, named by GlobalIdentifiers.SERVICE_NAME,
 * from a background loop that never exits. OnStart sets _wscHelper and _brand before the loop
 * starts, and the loop uses both. When the watched service goes from running to stopped, the loop
 * looks in Security Center for a provider whose name equals the brand and whose state is on. If it
 * finds one on RS5 or later, it updates the licence file and turns the product off in Security
 * Center. Between checks, the loop blocks for up to five minutes, either on the service starting
 * or on a sibling process exiting. Unhandled exceptions are logged with environment details and
 * sent to Raygun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Branding.Desktop;
using Engine.Win;
using Mindscape.Raygun4Net;
using SCAPISharp;
using Utilizr.Async;
using Utilizr.Logging;
using Utilizr.Windows;
using Engine.Win.wsc;
using Utilizr.Info;

namespace SecurityService
{
    internal class SecurityServiceMonitor : ServiceBase
    {
        // Fields
        private System.ComponentModel.IContainer components;
        Scapi _scapi;
        RaygunClient _raygunClient;
        private const string LOG_CAT = "monitor_service";
        private RS5PlusWSCHelper _wscHelper;

        private string _brand;

        // Methods
        public SecurityServiceMonitor()
        {
            this.InitializeComponent();
            this.ServiceName = "SecurityService";
            _scapi = new Scapi();
            LogC.FileName = LOG_CAT;
            Log.Info(LOG_CAT, "Starting up");
            // The Raygun client is used only by the unhandled-exception handler, and its version
            // tag ends in "-mon".
            _raygunClient = new RaygunClient(Settings.RAYGUN_API_KEY);
            _raygunClient.ApplicationVersion = SSApp.VERSION_STRING + "-mon";
        }

        protected override void OnStart(string[] args)
        {
            // args can be null here, so an empty array is used instead to keep string.Join from
            // failing.
            Log.Info(LOG_CAT, "OnStart", string.Join(" ", args ?? new string[] { }));
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            _wscHelper = new RS5PlusWSCHelper(true);
            _brand = Branding.Desktop.Config.Instance.BrandDisplayName;
            // Monitor loops forever, so it runs asynchronously and OnStart returns at once.
            AsyncHelper.BeginExecute(Monitor);
        }

        void Monitor()
        {
            Log.Info(LOG_CAT, "Monitoring started");
            // This first reading is the baseline for the first transition check. A service that is
            // already stopped at startup is therefore never seen as a running-to-stopped change.
            bool serviceIsRunning = ServiceUtil.IsRunning(GlobalIdentifiers.SERVICE_NAME);

            Log.Info(LOG_CAT, $"SERVICE_RUNNING {serviceIsRunning}");

            var serviceController = new ServiceController(GlobalIdentifiers.SERVICE_NAME);
            while (true)
            {
                bool lastServiceIsRunning = serviceIsRunning;
                serviceIsRunning = ServiceUtil.IsRunning(GlobalIdentifiers.SERVICE_NAME);

                try
                {
                    // Only a running-to-stopped change gets past this check. For example,
                    // last=true and now=false enters the block, while last=false and now=false
                    // skips it.
                    if ((serviceIsRunning != lastServiceIsRunning) && !serviceIsRunning)
                    {
                        // A count above zero means at least one provider matches both the brand
                        // name and the ON state.
                        bool securityCenterRegistered = _scapi.GetSecurityProviders().Count(i => i.Name == _brand && i.State == SCAPI_PRODUCT_STATE.SCAPI_PRODUCT_STATE_ON) > 0;
                        Log.Info(LOG_CAT, $"SC_REG {securityCenterRegistered}");

                        if (securityCenterRegistered && Platform.IsRS5OrHigher)
                        {
                            Log.Info(LOG_CAT, "Turning off security center post-uninstall.");

                            // The licence file is updated before the Security Center state is set
                            // to off.
                            DalrotiaSDK.UpdateDalrotiaLicenceFile(true, true);
                            _wscHelper.SetProductState(WscHelperState.Off, true);

                            Log.Info("STOOD DOWN IN SEC CNTR");
                        }
                    }

                    if (!serviceIsRunning)
                    {
                        try
                        {
                            Log.Info(LOG_CAT, "Waiting for start request");
                            // WaitForStatus throws TimeoutException after five minutes. That
                            // exception is caught below, and the loop then reads the status again.
                            serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(5));
                            // Marking the service as running makes the next pass compare against
                            // "running", so a stop right after the start still counts as a
                            // transition.
                            serviceIsRunning = true;
                        }
                        catch (System.ServiceProcess.TimeoutException ex)
                        {
                            Log.Exception(LOG_CAT, ex);
                        }
                    }
                    else
                    {
                        Log.Info(LOG_CAT, "Service is already running...waiting for service to exit");
                        var currentProc = System.Diagnostics.Process.GetCurrentProcess();
                        // This looks for another process with the service process name whose
                        // executable path equals this process's path. It excludes this process and
                        // any entry with a null path.
                        var proc = ProcessHelper.GetRunningProcesses(ProcessHelper.SERVICE_PROCESS_NAME).FirstOrDefault(i => (i.Process.Id != currentProc.Id) && (i.ExecutablePath != null) && (i.ExecutablePath == currentProc.MainModule?.FileName));
                        // This waits at most 300000 ms (five minutes). If no matching process is
                        // found, nothing waits and the loop goes straight to the next check.
                        proc?.Process?.WaitForExit(300000);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(LOG_CAT, ex);
                    // Any other failure pauses the loop for 30 seconds before the next pass, and
                    // the loop keeps running.
                    Sleeper.Sleep(30 * 1000);
                }
            }
        }

        void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Each detail is added inside the try, so a failure stops adding details but does not
            // stop the Raygun send below.
            var reportData = new Dictionary<string, object>();

            try
            {
                reportData[GlobalIdentifiers.ErrorLogReport.OS_VERSION] = Environment.OSVersion.ToString();
                reportData[GlobalIdentifiers.ErrorLogReport.FRIENDLY_OS_VERSION] = Platform.OSVersionHuman;
                reportData[GlobalIdentifiers.ErrorLogReport.IS_64_BIT_OS] = Platform.Is64BitOS ? GlobalIdentifiers.ErrorLogReport.IS_64_BIT_OS__YES : GlobalIdentifiers.ErrorLogReport.IS_64_BIT_OS__NO;
                reportData[GlobalIdentifiers.ErrorLogReport.CULTURE] = System.Threading.Thread.CurrentThread.CurrentCulture.IetfLanguageTag;
                reportData[GlobalIdentifiers.ErrorLogReport.FRAMEWORKS_INSTALLED] = string.Join(", ", Platform.DotNetFrameworksInstalled);
                reportData[GlobalIdentifiers.ErrorLogReport.ENVIRONMENT_VERSION] = Environment.Version.ToString();
                reportData[GlobalIdentifiers.ErrorLogReport.RUNTIME_INFO] = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;
                reportData[GlobalIdentifiers.ErrorLogReport.ARGUMENTS] = string.Join(Environment.NewLine, Environment.GetCommandLineArgs() ?? new string[] { });
                reportData[GlobalIdentifiers.ErrorLogReport.IS_SERVICE] = GlobalIdentifiers.ErrorLogReport.IS_SERVICE__LIVE;
                reportData[GlobalIdentifiers.ErrorLogReport.CONFLICTING_AVS] = JalleLix.ConflictingAntivirusCheck.GetInstalledKnownAVs();

                try
                {
                    // The TimeSpan "hh" format gives only the hours part within a day. For
                    // example, 1h 2m 3s prints "01:02:03", and 25h 0m 0s prints "01:00:00".
                    reportData[GlobalIdentifiers.ErrorLogReport.RUNTIME] = (DateTime.Now - System.Diagnostics.Process.GetCurrentProcess().StartTime).ToString(@"hh\:mm\:ss");
                }
                catch { }

                // ExceptionObject is cast with "as", so anything that is not an Exception arrives
                // as null.
                Log.Exception(SecurityService.LOG_CAT, e.ExceptionObject as Exception);
            }
            catch (Exception) { }

            // The send sits outside the try, so it runs even if collecting the details threw.
            _raygunClient.Send(e.ExceptionObject as Exception);
        }

        protected override void OnStop()
        { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This sets the same ServiceName as the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "SecurityService";
        }
    }
}
