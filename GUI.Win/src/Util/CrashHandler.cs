/*
 * Reports an unhandled exception by logging it, sending it to Raygun with user and system details
 * attached, and then ending the process. Each gathering step is wrapped in its own try block, so a
 * failure in one still lets the report go out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Media;
using Mindscape.Raygun4Net;
using Utilizr;
using Utilizr.Hardware;
using Utilizr.Info;
using Utilizr.Logging;
using Engine.Win;
using Utilzr.WPF.Util;
using CyleRia.User;
using JalleLix;
using Branding.Desktop;

namespace GUI.Win.Util
{
    public static class CrashHandler
    {
        public static void HandleCrash(object sender, UnhandledExceptionEventArgs e)
        {
            // If the thrown object is not an Exception, nothing is logged or sent, and the process
            // is not exited here.
            if (!(e.ExceptionObject is Exception exception))
            {
                return;
            }

            // A failure while logging is swallowed so that the crash report is still sent.
            try
            {
                Log.Exception("GUI", exception, AppDomain.CurrentDomain.FriendlyName);
            }
            catch (Exception) { }

            RaygunClient client = new RaygunClient("YOUR_RAYGUN_API_KEY");
            client.ApplicationVersion = SSApp.VERSION_STRING + " (UdpateChannel: " + ")";

            Dictionary<string, object> customData = new Dictionary<string, object>();
            // User info is best effort: if loading the details or the hardware ID throws, the
            // report goes out without user info.
            try
            {
                client.UserInfo = new RaygunIdentifierMessage(Loadable<Details>.Instance.EmailAddress)
                {
                    IsAnonymous = Loadable<Details>.Instance.EmailAddress.IsNullOrEmpty(),
                    FullName = Loadable<Details>.Instance.Name,
                    UUID = UniqueID.GenerateUniqueHardwareID()
                };
            }
            catch (Exception) { }
            // All entries share one try block, so if any lookup throws, the entries added before
            // it are kept and the later ones are missing.
            try
            {
                customData["planName"] = Loadable<Account>.Instance.PlanName;
                customData["planExpires"] = Loadable<Account>.Instance.PlanExpires;
                customData["os"] = Environment.OSVersion.ToString();
                customData["os_human"] = Platform.OSVersionHuman;
                customData["os_bitness"] = Platform.Is64BitOS ? "64" : "32";
                customData["language"] = System.Threading.Thread.CurrentThread.CurrentCulture.IetfLanguageTag;
                customData["branding"] = Loadable<Config>.Instance.BrandName;
                customData["dotnet"] = String.Join(", ", Platform.DotNetFrameworksInstalled);
                customData["clr_version"] = Environment.Version.ToString();
                customData["clr_full"] = RuntimeInformation.FrameworkDescription;
                customData["arguments"] = String.Join(Environment.NewLine, Environment.GetCommandLineArgs() ?? new string[0]);
                customData["registry_privileges"] = "unknown";
                customData["wpf_status"] = $"Software rendering: {WpfSpec.IsHardwareRendering}, full hw rendering: {WpfSpec.IsFullHardwareRendering}, tier: {RenderCapability.Tier}";
                customData["av"] = ConflictingAntivirusCheck.GetInstalledKnownAVs();
                // This inner try means that failing to read the process start time drops only the
                // runtime entry; an uptime of 1h 2m 3.5s gives "01:02:03.500".
                try
                {
                    customData["runtime"] = (DateTime.Now - Process.GetCurrentProcess().StartTime).ToString(@"hh\:mm\:ss\.fff");
                }
                catch { }
            }
            catch (Exception) { }

            client.Send(exception, null, customData);

            // This runs after the send, so the process ends with exit code 0.
            Environment.Exit(0);
        }
    }
}
