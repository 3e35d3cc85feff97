using System;
using System.IO;
using Branding.Desktop;
using CyleRia.Api;
using CyleRia.Api.Requests;
using Dalrotia.SavapiNET;
using Utilizr;
using Utilizr.Logging;

namespace Engine.Win
{
    /// <summary>
    /// The scan engine's SDK folder (Savapi.SavapiSdkBinPath) and its licence keys.
    /// </summary>
    public static class DalrotiaSDK
    {
        private const string LogCat = "dalrotia-sdk";

        /// <summary>
        /// The program type the engine is started for.
        /// </summary>
        public const uint PRODUCT_ID = 1;

        public static bool IsSDKInstalled => File.Exists(Path.Combine(Savapi.SavapiSdkBinPath, "libsavapi.dll"));

        /// <summary>
        /// Whether this process has initialised the SDK (the antivirus service does).
        /// </summary>
        public static bool IsInitialised { get; internal set; }

        /// <summary>
        /// The remediation SDK's licence key, beside the engine.
        /// </summary>
        public static string RemediationKeyPath => Path.Combine(Savapi.SavapiSdkBinPath, "remediation.key");

        /// <summary>
        /// Fetches the account's antivirus licence and writes the keys asked for into the SDK folder: the engine's and
        /// the cloud checks'. A refusal is logged and writes nothing.
        /// </summary>
        public static void UpdateDalrotiaLicenceFile(bool engineKey, bool apcKey)
        {
            try
            {
                var client = new APIClient(Loadable<Config>.Instance.ApiServiceUrl, new Version(SSApp.VERSION_STRING));
                var keys = client.ExecuteRequest(new GetAvLicenseRequest()).Result.Desererialise();
                if (engineKey)
                    File.WriteAllBytes(new SavapiGlobalInitProperties().KeyFileName, keys[KeyType.Windows].Key);
                if (apcKey)
                    File.WriteAllBytes(Path.Combine(Savapi.SavapiSdkBinPath, "apc.key"), keys[KeyType.WindowsApc].Key);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "The antivirus licence was not updated");
            }
        }
    }
}
