/*
 * Handles an unhandled exception by logging it, sending a crash report with the user's identity
 * and machine and account details, and then ending the process with exit code 0. Each
 * detail-gathering step has its own catch, so a failure there still leaves a report that gets
 * sent.
 */
using Branding.Desktop;
using Engine.Win;
using Mindscape.Raygun4Net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Utilizr;
using Utilizr.Hardware;
using Utilizr.Info;
using Utilizr.Logging;
using CyleRia.User;
using JalleLix;
using System.Windows.Media;
using Utilzr.WPF.Util;

namespace PasswordExtension.Win
{
    public static class CrashHandler
    {
        public static void HandleCrash(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            // A thrown object that is not an Exception is ignored here and no report is sent.
            if (ex == null)
            { return; }

            try
            {
                // Wrapped so that a failure while logging still lets the report go out.
                Log.Exception("crash", ex, "");
            }
            catch (Exception)
            {
            }

            var client = new RaygunClient("YOUR_RAYGUN_API_KEY");
            // Appending .nmh to the shared version string tags the report as coming from this
            // host.
            client.ApplicationVersion = Engine.Win.SSApp.VERSION_STRING + ".nmh";
            var customData = new Dictionary<string, object>();

            try
            {
                // The report is marked anonymous when no email address is stored; if any of these
                // reads throws, UserInfo is left unset.
                client.UserInfo = new RaygunIdentifierMessage(Loadable<Details>.Instance.EmailAddress)
                {
                    IsAnonymous = StringEx.IsNullOrEmpty(Loadable<Details>.Instance.EmailAddress),
                    FullName = Loadable<Details>.Instance.Name,
                    UUID = UniqueID.GenerateUniqueHardwareID()
                };
            }
            catch (Exception)
            {
            } /* If something happens with the UUID generation code on a customers machine, swallow the exception and still send the crash report without a UUID*/

            // One try covers all entries, so the first one that throws leaves the rest unfilled,
            // while the entries added before it are still sent.
            try
            {
                customData["Plan"] = Loadable<Account>.Instance.PlanName;
                customData["Expiration"] = Loadable<Account>.Instance.PlanExpires;
                customData["OSVersion"] = Environment.OSVersion.ToString();
                customData["OSVersionHuman"] = Platform.OSVersionHuman;
                customData["Architecture"] = (Platform.Is64BitOS ? "64-bit" : "32-bit");
                customData["Language"] = Thread.CurrentThread.CurrentCulture.IetfLanguageTag;
                customData["BrandName"] = Loadable<Config>.Instance.BrandName;
                customData["DotNetInstalled"] = string.Join(";", Platform.DotNetFrameworksInstalled);
                customData["CLRVersion"] = Environment.Version.ToString();
                customData["CLREnvironment"] = RuntimeInformation.FrameworkDescription;
                customData["Args"] = string.Join(Environment.NewLine, Environment.GetCommandLineArgs() ?? new string[] { });
                customData["Command"] = "nmh";
                customData["WpfRendering"] = string.Format("WpfSpec.IsHardwareRendering({0}),WpfSpec.IsFullHardwareRendering({1}),RenderCapability.Tier({2})", WpfSpec.IsHardwareRendering.ToString(), WpfSpec.IsFullHardwareRendering.ToString(), RenderCapability.Tier);
                customData["ConflictingAntiviruses"] = ConflictingAntivirusCheck.GetInstalledKnownAVs();

                try
                {
                    // "hh" is only the hours component, so days are dropped: a process up 1 day, 2
                    // hours, 5 minutes and 9 seconds reports "02:05:09".
                    customData["ProcDuration"] = (DateTime.Now - Process.GetCurrentProcess().StartTime).ToString(@"hh\:mm\:ss");
                }
                catch
                { }

            }
            catch (Exception)
            {
            }

            client.Send(ex, null, customData);

            // Ends the process right after the report, with code 0.
            Environment.Exit(0);
        }
    }
}
