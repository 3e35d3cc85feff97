using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using GetText;

namespace GUI.Win.Notifications.LightBox.App
{
    /// <summary>
    /// Where a quarantined file from a removable drive goes back to: its place on the drive or the failover folder. The
    /// answer can be remembered for the drive for the rest of the restore (ClearRememberedDrives starts each anew).
    /// </summary>
    public partial class RemovableQuarantineRestoreConfirm : UserControl
    {
        private static readonly Dictionary<string, bool> RememberedDrives = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly string _restoreLocation;
        private readonly string _failoverLocation;
        private readonly Action<string> _selected;

        public RemovableQuarantineRestoreConfirm(string restoreLocation, string failoverLocation, Action<string> selected)
        {
            InitializeComponent();
            _restoreLocation = restoreLocation;
            _failoverLocation = failoverLocation;
            _selected = selected;
            Message = L._i("{0} was on a removable drive. Restore it there, or to {1}?", () => L.args(restoreLocation, failoverLocation));
            LayoutRoot.DataContext = this;
        }

        /// <summary>
        /// True: the file's own place; false: the failover folder; null: the user has not said for the path's drive.
        /// </summary>
        public static bool? RememberedDriveOption(string path)
        {
            lock (RememberedDrives)
                return RememberedDrives.TryGetValue(Path.GetPathRoot(path) ?? string.Empty, out var original) ? original : (bool?)null;
        }

        public static void ClearRememberedDrives()
        {
            lock (RememberedDrives)
                RememberedDrives.Clear();
        }

        public ITranslatable Title { get; } = L._i("Restore to the removable drive?");
        public ITranslatable Message { get; }
        public ITranslatable RememberText { get; } = L._i("Do the same for the other files of this drive");
        public ITranslatable OriginalText { get; } = L._i("Restore to the drive");
        public ITranslatable FailoverText { get; } = L._i("Restore to the folder");
        public bool Remember { get; set; }

        private void Original_Click(object sender, RoutedEventArgs e) => Choose(true);

        private void Failover_Click(object sender, RoutedEventArgs e) => Choose(false);

        private void Choose(bool original)
        {
            if (Remember)
            {
                lock (RememberedDrives)
                    RememberedDrives[Path.GetPathRoot(_restoreLocation) ?? string.Empty] = original;
            }
            _selected?.Invoke(original ? _restoreLocation : _failoverLocation);
        }
    }
}
