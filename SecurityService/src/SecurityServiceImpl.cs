/*
 * Runs as a helper process bound to one parent process, whose ID comes from ServiceSwitches. It
 * exits unless that parent is running and its executable's certificate thumbprint matches a
 * resource value. It then starts the in-process IPC servers, launches background work for
 * antivirus, web shield, Windows Security Center state and invalidation requests, and sets
 * ServiceImplRunning. It asks the parent to launch the app and blocks on _waitOnParent until a
 * watcher thread sees the parent exit. Finally it reads and clears the pending-restart flag and
 * shuts everything down through StopEverything, which the ChildExit callback and startup failures
 * also use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Branding.Desktop;
using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.Applications;
using Engine.Win.ipc.ProtectedProcess;
using Engine.Win.ipc.SSApp;
using Engine.Win.ipc.StartupPrograms;
using Engine.Win.ipc.UrlBlock;
using Engine.Win.ipc.VPN;
using JunkShredder = Engine.Win.ipc.JunkShredder;
using static Engine.Win.SSApp;
using Engine.Win.UrlBlock;
using Localization;
using Microsoft.Win32;
using SharedDesktop;
using SharedDesktop.UI;
using CyleRia;
using CyleRia.Api;
using CyleRia.User;
using Utilizr;
using Utilizr.Async;
using Utilizr.Extensions;
using Utilizr.IPC;
using Utilizr.Logging;
using Utilizr.Windows;
using JalleLix;
using Utilizr.VPN;

namespace SecurityService
{
	public class SecurityServiceImpl
	{
		/// <summary>
		/// Starts unsignalled. Only the parent-exit watcher sets it, and RunService blocks on it
		/// before shutting down.
		/// </summary>
		private static readonly ManualResetEvent _waitOnParent = new ManualResetEvent(false);

		private const string LOG_CAT = "run-service";

		/// <summary>
		/// Kept so the unhandled-exception handler can attach the command line to its crash report.
		/// </summary>
		private static string _cachedArgs;

		/// <summary>
		/// Does everything on the calling thread up to the final wait, so it returns only after the
		/// parent exits and shutdown has run. Failed parent checks and IPC startup failures end the
		/// process through Environment.Exit instead of returning.
		/// </summary>
		public static void RunService(string[] args)
		{
			// A null args array becomes an empty string, which the crash handler reports as "<no
			// args>".
			_cachedArgs = string.Join(" ", args ?? new string[]{});

			// Registered before any other work so that failures during startup still reach the
			// crash report and flush the log.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

			AppCenterHelper.Initialise();

			var protectedProcID = ServiceSwitches.Instance.RunServiceParentID;
			Process protectedProc = null;

			try
			{
				// Process.GetProcessById throws ArgumentException when no process has that ID, so
				// a parent that has already gone ends this process with exit code 0.
				protectedProc = Process.GetProcessById(protectedProcID);
			}
			catch (ArgumentException ex)
			{
                Log.Exception(LOG_CAT, ex, "");
				Environment.Exit(0);
			}

			if (protectedProc == null)
			{
				Log.Info(LOG_CAT, "");
				Environment.Exit(0);
			}

			// then check the digital certificate of the file in the hopes of finding a match
			var path = Processes.GetProcessFilename(protectedProc);
            string thumbprint;
			// The thumbprint comes back through the out parameter and is compared with a fixed
			// resource string; any other value, including none, exits with code 0.
			CertificateHelper.GetDigitalCertificate(path, out thumbprint);
			if (thumbprint != StringResources.Text139())
			{
				Log.Info(LOG_CAT, "We don't own this process with filepath:" + path);
				Environment.Exit(0);
			}


			// Runs on a background thread so the main thread can keep initialising. If the wait
			// for the parent fails, the exception is rethrown and _waitOnParent is never set by
			// this path.
			AsyncHelper.BeginExecute(() =>
			{
				try
				{
					Processes.WaitForExit(protectedProc);
				}
				catch (Exception ex)
				{
					Log.Exception(LOG_CAT, ex);
					// if we don't manage to get the handle then we'll throw.
					throw;
				}

				Log.Info(LOG_CAT, "Protected process exited");
				_waitOnParent.Set();
			});

			// The parent reports that the child has exited, so this process stops its services and
			// exits at once rather than waiting on _waitOnParent.
			ProtectedProcessServiceCallbacks.Instance.ChildExit += (s, e) =>
			{
				Log.Info(LOG_CAT, "Service wrote that the child has exited, attempting to exit so ServiceMutex can be reclaimed");
				StopEverything();
				Environment.Exit(0);
			};

			// Answers the parent's query by asking the antivirus service directly; any failure is
			// logged and reported as disabled (false).
			ProtectedProcessServiceCallbacks.Instance.RequestRealtimeEnabledStatus += () =>
			{
				try
				{
					Log.Info(LOG_CAT, "Received request for realtime enabled from Parent");
					var enabled = SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().IsRealtimeEnabled();
                    Log.Info(LOG_CAT, $"Realtime Enabled? {enabled}");
					return enabled;
				}
				catch (Exception ex)
				{
					Log.Exception(LOG_CAT, ex);
					return false;
				}

			};

			SecurityService.ValidateElam();

			AppState.SetLanguage();

			// Any exception from these StartServer calls that is not handled below stops whatever
			// did start and exits with code -1.
			try
			{
				SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.StartServer(StringResources.Text142());
				SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StartServer(StringResources.Text143());
				SingletonServiceHelper<ApplicationsService, IApplicationsService, IApplicationsServiceCallbacks>.StartServer(StringResources.Text144());
				SingletonServiceHelper<JunkShredder.JunkShredderService, JunkShredder.IJunkShredderService, JunkShredder.IJunkShredderServiceCallbacks>.StartServer(StringResources.Text145());
				SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StartServer(StringResources.Text146());
				SingletonServiceHelper<VpnService, IVpnService, IVpnServiceCallbacks>.StartServer(StringResources.Text147());

				// On a fresh start, as opposed to a self-restart, VPN connections are dropped once
				// the VPN server is up.
				if (!ServiceSwitches.Instance.Restarted)
				{
					// Make sure we don't turn back on after an update
					SingletonServiceHelper<VpnService, IVpnService, IVpnServiceCallbacks>.Instance.Wrapper().DisconnectActiveConnectionsVPN();
				}

				try
				{
					// A TargetInvocationException here is logged and startup continues without
					// ending the process. Only a wrapped DllNotFoundException whose message
					// mentions web-monkey triggers a repair update check, and only if the last
					// repair update is at least 24 hours old.
					SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.StartServer(StringResources.Text148());
				}
				catch (TargetInvocationException ex)
				{
					Log.Exception(ex);
					var dllNotFound = ex.InnerException as DllNotFoundException;
					if (dllNotFound != null)
					{
						Log.Exception(dllNotFound, "Unhandled exception from SSA.Service");
						// try to fix it from here	

						if (dllNotFound.Message.ToLowerInvariant().Contains("web-monkey"))
						{
							// do an update!
							if (Loadable<Updates>.Instance.LastRepairUpdateAtLeast24HoursOld)
							{
								SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.Instance.Wrapper().CheckForUpdates(StringResources.Text151(), false, true);
							}
							else
							{
								Log.Info("Update is still pending from latest repair update");
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Unhandled Exception starting IPC pipes");

				StopEverything();
				Environment.Exit(-1);
			}

			// SDK initialisation runs only when all four checks hold: logged in, SDK installed,
			// device licensed or in evaluation, and no driver upgrade required.
			if (Loadable<ApiCredentials>.Instance.IsLoggedIn && DalrotiaSDK.IsSDKInstalled && Loadable<Account>.Instance.DeviceIsLicencedOrEvaluationActive && !DriverInstaller.RequiresDriverUpgrade())
			{
				Log.Info(LOG_CAT, "Initializing the Antivirus SDK");
				AsyncHelper.BeginExecute(() =>
				{
					try
					{
						// Only run if logged into an account with 'premium' and has selected realtime protection
						var enableRealtime = Loadable<Account>.Instance.IsActivePaidOrTrial &&
						                     Loadable<Account>.Instance.DeviceIsLicenced &&
						                     Loadable<AntivirusConfig>.Instance.OnAccessAutostart &&
						                     Loadable<DriverState>.Instance.OnAccessDriverInstalled;

						Log.Info(LOG_CAT, $"Calling AntivirusService.InitializeAntivirusSDK(enableRealtime: {enableRealtime})");

						var initInfo = new InitAvSdkInfo
						{
							EnableRealtime = enableRealtime,
							HideRealtimeTrayNotification = ServiceSwitches.Instance.Restarted// if we have restarted ourselves then swallow the tray notification
						};

						SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().InitializeAntivirusSDK(initInfo);
					}
					catch (Exception ex)
					{
						Log.Exception("Error encounted in dalrotia thread", ex);
					}
				});
			}

			if (Loadable<ApiCredentials>.Instance.IsLoggedIn && DalrotiaSDK.IsSDKInstalled && Loadable<Account>.Instance.PlanCode.IsNotNullOrEmpty() && WebshieldSettingHelper.EnableWebshield)
			{
				AsyncHelper.BeginExecute(() =>
				{
					try
					{
						// Enable reports failure by returning an exception object rather than
						// throwing; it is rethrown as IPCException only so the catch below logs
						// it.
						var webshieldServiceExeption = SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.Instance.Wrapper().Enable();
						if (webshieldServiceExeption != null)
							throw new IPCException(webshieldServiceExeption.Message);
					}
					catch (Exception ex)
					{
						Log.Exception(LOG_CAT, ex);
					}
				});
			}

			try
			{
				Log.Info("Service is finished, setting ServiceMutex");
				// Signalled after the IPC servers have started. The background tasks above may
				// still be running.
				ServiceMutex.ServiceImplRunning.Set();
				Log.Info("Service mutex set");
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}

			AsyncHelper.BeginExecute(() =>
			{
				// Skipped only for free-scan trial accounts that have no previous scan results;
				// everyone else gets the licence file update and Security Center registration.
				if (!Loadable<Account>.Instance.IsFreeScanTrial || Loadable<UIState>.Instance.HasPreviousScanResults)
				{
					if (DalrotiaSDK.IsSDKInstalled && Loadable<ApiCredentials>.Instance.IsLoggedIn)
					{
                        DalrotiaSDK.UpdateDalrotiaLicenceFile(true, false);

                        IpcClients.Invoke<IProtectedProcessService>(pp =>
                        {
                            try
                            {
                                pp.Wrapper().RegisterWsc();
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(LOG_CAT, ex);
                            }
                        });
					}
				}
			});

			AsyncHelper.BeginExecute(() =>
			{
				// Never ends. The first report is sent one hour after startup and then once an
				// hour; a failed round is logged and the loop continues.
				while (true)
				{
					Sleeper.Sleep((int)TimeSpan.FromHours(1).TotalMilliseconds);
					try
					{
						var realtimeEnabled = SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().IsRealtimeEnabled();
						var itemsFound = SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().OnDemandItemsFound();

						IpcClients.Invoke<IProtectedProcessService>(pp =>
						{
							pp.Wrapper().UpdateWscState(realtimeEnabled, itemsFound);
						});
					}
					catch (Exception ex)
					{
						Log.Exception(ex);
					}
				}
			});
			AsyncHelper.BeginExecute(() =>
			{
				while (true)
				{
					try
					{
						// Blocks with no timeout until the tester event is signalled, then
						// refreshes the update timer and URL blocker logging before waiting again.
						ServiceMutex.TesterInvalidateService.SafeWaitOne(-1, false);
						SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.Instance.InvalidateUpdateTimerInterval();
						SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.Instance.Wrapper().VerboseLogging();
					}
					catch (Exception ex)
					{
						Log.Exception("trying to invalidate", ex);
					}
				}
			});

			Log.Info(LOG_CAT, "Done init, running..");
			var sw = ServiceSwitches.Instance;
			var isPostUpdate = sw.PostUpdate;
			// The app is hidden for paid users only when neither OpenAppInForeground nor
			// PostUpdateUserInitiated is set.
			var hideForPaid = !sw.OpenAppInForeground && !sw.PostUpdateUserInitiated;
			const int delay = 10 * 1000;
			// For example, after an update the parent launches the app immediately; otherwise it
			// waits 10 * 1000 = 10000 ms.
			var delayTime = isPostUpdate ? 0 : delay;
			IpcClients.Invoke<IProtectedProcessService>(pp =>
			{
				pp.Wrapper().LaunchAppDelayed(true, delayTime, hideForPaid, isPostUpdate);
				pp.Wrapper().RefreshWscStateWhenLoaded(false);
			});
			try
			{
				// The main thread parks here until the watcher thread sees the parent exit.
				_waitOnParent.SafeWaitOne();
			}
			catch (Exception ex)
			{
				Log.Exception(LOG_CAT, ex);
			}

			var restartPending = false;
			
			try
			{
				// Reloaded rather than read from the cached instance, so a flag saved while the
				// service was running is seen.
				Loadable<Updates>.ReloadInstance();
				restartPending = Loadable<Updates>.Instance.RestartPending;
				if (restartPending)
				{
					// Cleared and saved before stopping so the next start does not treat the
					// restart as still pending.
					Loadable<Updates>.Instance.RestartPending = false;
					Loadable<Updates>.Instance.Save(StringResources.Text11());
				}
			}
			catch (Exception ex)
			{
                Log.Exception(LOG_CAT, ex);
			}

			try
			{
				StopEverything(restartPending);
			}
			catch(Exception ex)
			{
				Log.Exception(LOG_CAT, ex);
			}
		}

		/// <summary>
		/// Gathers extra crash data, sends the report, flushes the log and exits with code 0. The
		/// version lookups go through the antivirus IPC wrapper, and any failure there is ignored
		/// so that the report is still sent with whatever was collected.
		/// </summary>
		private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Log.Exception("CurrentDomainOnUnhandledException", e.ExceptionObject as Exception);
			
			var customData = new Dictionary<string, object>();
			try
			{
				customData["Command Line"] = String.IsNullOrEmpty(_cachedArgs) ? "<no args>" : _cachedArgs;
				customData["DefinitionVersion"] =  SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().GetApiVersion();
				customData["VdfVersion"] =  SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().GetDefinitionVersion()?.VdfVersion?.ToString() ?? "<null>";
			}
			catch (Exception)
			{
			}

			
			RaygunHelper.SendRaygunError(e.ExceptionObject as Exception, StringResources.Text31(), customData);

			LogC.Flush();

			Environment.Exit(0);
		}

		/// <summary>
		/// Each of the three stages has its own try block, so a failure pausing the scanner does
		/// not skip disabling the URL blocker or stopping the servers. Within the last stage, an
		/// exception skips the remaining StopServer calls and the log flush.
		/// </summary>
		private static void StopEverything(bool forUpdate = false)
		{
			Log.Info(LOG_CAT, "stopping antivirus, forUpdate = " + forUpdate);

			// Times only the realtime scanner pause, which is logged after it returns.
			var sw = new Stopwatch();
			sw.Start();
			try
			{
				var showMaliciousDriverError = true;

				// forUpdate is passed through from the pending-restart flag, so the scanner can
				// tell a pause for an update from a normal stop.
				SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.Instance.Wrapper().PauseRealtimeScanner(true, forUpdate, showMaliciousDriverError);

				Log.Info(LOG_CAT, $"Pausing/Stopping took {sw.Elapsed}");
			}
			catch (Exception) { }
			try
			{
				SingletonServiceHelper<UrlBlockerService, IUrlBlockerService, IUrlBlockerServiceCallbacks>.Instance.Wrapper().Disable();
			}
			catch (Exception ex)
			{
				Log.Exception("Unhandled exception when trying to stop url blocker", ex);
			}

			try
			{
				SingletonServiceHelper<SSAppService, ISSAppService, ISSAppServiceCallbacks>.StopServer();
				SingletonServiceHelper<AntivirusService, IAntivirusService, IAntivirusServiceCallbacks>.StopServer();
				SingletonServiceHelper<ApplicationsService, IApplicationsService, IApplicationsServiceCallbacks>.StopServer();
				SingletonServiceHelper<JunkShredder.JunkShredderService, JunkShredder.IJunkShredderService, JunkShredder.IJunkShredderServiceCallbacks>.StopServer();
				SingletonServiceHelper<StartupProgramsService, IStartupProgramService, IStartupProgramServiceCallbacks>.StopServer();
				SingletonServiceHelper<VpnService, IVpnService, IVpnServiceCallbacks>.StopServer();
				LogC.Flush();
			}
			catch (Exception) { }
		}
	}
}
