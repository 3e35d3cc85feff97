using GetText;

namespace SharedDesktop.SoftwareUpdate
{
    /// <summary>
    /// What an update's progress says to the user.
    /// </summary>
    public static class UpdateMangerEx
    {
        public static ITranslatable ToTranslatable(this UpdateProgressStatus status)
        {
            // Any status not listed, including one added later, reads "The update is installed",
            // so a new status needs its own case here.
            switch (status)
            {
                case UpdateProgressStatus.ConnectingToServer: return L._i("Connecting to the update server...");
                case UpdateProgressStatus.DownloadUpdatePackage: return L._i("Downloading the update...");
                case UpdateProgressStatus.ExtractingUpdatePackage: return L._i("Extracting the update...");
                case UpdateProgressStatus.DownloadSDKPackage: return L._i("Downloading the antivirus engine...");
                case UpdateProgressStatus.ExtractingSDKPackage: return L._i("Extracting the antivirus engine...");
                case UpdateProgressStatus.ReplacingAppFiles: return L._i("Installing the update...");
                case UpdateProgressStatus.ReplacingSdkFiles: return L._i("Installing the antivirus engine...");
                case UpdateProgressStatus.RollingBack: return L._i("The update failed, restoring the previous version...");
                case UpdateProgressStatus.UpdatingRegistry: return L._i("Registering the update...");
                case UpdateProgressStatus.CleaningUp: return L._i("Cleaning up...");
                case UpdateProgressStatus.Restarting: return L._i("Restarting...");
                default: return L._i("The update is installed.");
            }
        }
    }
}
