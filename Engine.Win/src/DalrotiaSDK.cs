using System;
using System.IO;
using Branding.Desktop;
using CyleRia.Api;
using CyleRia.Api.Requests;
using Dalrotia.SavapiNET;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using GetText;
using Utilizr;
using Utilizr.Async;
using Action = System.Action;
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
        /// Readies the SDK for the GUI: it comes with the program, so it is ready when it is in its folder, even with
        /// forceDownload; when it is not, there is nowhere to download it from, and error is given why. progress hears each
        /// stage with reportProgress.
        /// </summary>
        public static IAsyncResult BeginDownloadSDKWithGUIProcess(bool forceDownload, Action<double, SdkStatus> progress, Action<Exception> error, Action complete, bool asyncComplete, bool reportProgress)
        {
            return AsyncHelper.BeginExecute(() =>
            {
                if (reportProgress)
                    progress?.Invoke(0, SdkStatus.Checking);
                if (!IsSDKInstalled)
                {
                    error?.Invoke(new FileNotFoundException($"The antivirus SDK is not in {Savapi.SavapiSdkBinPath}, and there is no download for it"));
                    return;
                }
                if (reportProgress)
                    progress?.Invoke(100, SdkStatus.Installed);
                complete?.Invoke();
            }, null, asyncComplete);
        }

        /// <summary>
        /// Has the antivirus service initialise the SDK, installing the realtime protection's driver first when none is
        /// recorded, and, with enableRealtime, turn realtime protection on; a realtime protection that fails to start
        /// goes to realtimeFailed. Blocks until done; throws what the service threw.
        /// </summary>
        public static void InitialiseSDKWithGUIProcess(Action<double, SdkStatus> progress, bool enableRealtime, bool hideRealtimeTrayNotification, Action<AvOperationResult> realtimeFailed)
        {
            progress?.Invoke(0, SdkStatus.Initialising);
            if (Loadable<DriverState>.Instance.OnAccessDriverInstalled)
                IpcClients.EndInvoke(IpcClients.Invoke<IAntivirusService>(av => av.Wrapper().InitializeAntivirusSDK(new InitAvSdkInfo())));
            else
                IpcClients.EndInvoke(IpcClients.Invoke<IAntivirusService>(av => av.Wrapper().ReloadAntivirusSDKWithDriverInstall()));
            IsInitialised = true;
            if (enableRealtime)
            {
                progress?.Invoke(50, SdkStatus.EnablingRealtime);
                AvOperationResult result = null;
                IpcClients.EndInvoke(IpcClients.Invoke<IAntivirusService>(av => result = av.Wrapper().EnableRealtimeScanner(hideRealtimeTrayNotification, true)));
                if (!result.Successful)
                    realtimeFailed?.Invoke(result);
            }
            progress?.Invoke(100, SdkStatus.Initialised);
        }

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

    /// <summary>
    /// The stages of readying the SDK, as the GUI shows them.
    /// </summary>
    public enum SdkStatus
    {
        Checking,
        Installed,
        Initialising,
        EnablingRealtime,
        Initialised,
    }

    public static class SdkStatusExtensions
    {
        public static ITranslatable ToTranslatable(this SdkStatus status)
        {
            switch (status)
            {
                case SdkStatus.Checking:
                    return L._i("Checking the antivirus engine");
                case SdkStatus.Installed:
                    return L._i("The antivirus engine is ready");
                case SdkStatus.Initialising:
                    return L._i("Starting the antivirus engine");
                case SdkStatus.EnablingRealtime:
                    return L._i("Turning on real-time protection");
                default:
                    return L._i("Protection is ready");
            }
        }
    }
}
