using GUI.Win.Util;

namespace GUI.Win
{
    /// <summary>
    /// The GUI's entry point until its App (App.xaml, from which WPF makes the entry point) comes with the views; it
    /// goes then. It takes up the command line as the program starts: the modes that end the process (the admin check,
    /// the uninstall and repair workers, Security Center's renewal), the hand-off to a copy already running, and the
    /// clean-up after an update. There is no window to show yet, so it ends there.
    /// </summary>
    internal static class Program
    {
        [System.STAThread]
        private static void Main()
        {
            Switches.CheckForAdmin();
            Switches.CheckForUninstallWorker();
            Switches.Instance.CheckRepairBrokenUpdate();
            Switches.CheckForWSCRenewal();
            Switches.Instance.CheckForRunningApp();
            Switches.Instance.CheckDeletePostUpdateFiles();
        }
    }
}
