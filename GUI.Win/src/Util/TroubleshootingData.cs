using System;
using System.IO;
using Branding.Desktop;
using GUI.Win.Notifications;
using Ionic.Zip;
using Utilizr.Info;
using Utilizr.Logging;

namespace GUI.Win.Util
{
    /// <summary>
    /// The troubleshooting file that a start with Config.ArgTestLog asks the running copy for (see Switches): the
    /// program's logs zipped into the Documents folder.
    /// </summary>
    public static class TroubleshootingData
    {
        /// <summary>
        /// Makes the file and tells the user its name, or that it failed.
        /// </summary>
        public static void Generate()
        {
            try
            {
                var fileName = Config.Instance.BrandName + "_TroubleshootingData.zip";
                LogC.Flush();
                using (var zip = new ZipFile())
                {
                    zip.AddDirectory(AppInfo.LogDirectory);
                    zip.Save(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName));
                }
                NotificationHelper.Instance.ShowGeneratedTroubleshootingData(fileName);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, Log.Wrap());
                NotificationHelper.Instance.FailedToGenerateTroubleshootingData();
            }
        }
    }
}
