using System.IO;
using Engine.Win.ipc;
using Engine.Win.ipc.SSApp;
using Utilizr.Logging;

namespace Engine.Win.Update
{
    /// <summary>
    /// The GUI's side of the program's own updates: a broken update is repaired by the service, which fetches the
    /// version on offer again; what an update leaves in its working folder is removed after it.
    /// </summary>
    public static class WinUpdateHandler
    {
        private const string LogCat = "update";

        public static void RemoveUpdateFiles(string directory)
        {
            if (!Directory.Exists(directory))
                return;
            Log.Info(LogCat, "Removing the update files in " + directory);
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Asks the service to install the version on offer again, and waits for its answer.
        /// </summary>
        public static void Repair()
        {
            Log.Info(LogCat, "Repairing the update");
            IpcClients.EndInvoke(IpcClients.Invoke<ISSAppService>(app => app.Wrapper().CheckForUpdates("repair", false, true)));
        }
    }
}
