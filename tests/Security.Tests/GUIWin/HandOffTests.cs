using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using GUI.Win.Notifications.Args;
using GUI.Win.Util;
using Ionic.Zip;
using SharedDesktop.Notifications.EventArgs;
using Utilizr.Info;
using Xunit;
using static Engine.Win.SSApp;

namespace Security.Tests.GUIWin
{
    /// <summary>
    /// A start's hand-off to the copy already running (Switches.CheckForRunningApp sets the event, then ends its process),
    /// taken by the running copy's listener.
    /// </summary>
    public class HandOffTests
    {
        [Fact]
        public void ATestLogStart_HasTheRunningCopyZipItsLogsIntoTheDocumentsFolder_AndTellTheUser()
        {
            // The log folder may not exist yet in a fresh environment.
            Directory.CreateDirectory(AppInfo.LogDirectory);
            File.WriteAllText(Path.Combine(AppInfo.LogDirectory, "hand-off.log"), "a line to find in the troubleshooting file");
            var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var told = new BlockingCollection<AbstractToastNotificationEventArgs>();
            EventHandler<AbstractToastNotificationEventArgs> tray = (s, e) => told.Add(e);
            AppState.NotificationManager.ShowTrayNotification += tray;
            try
            {
                // Listen first. The set below is what a second start does before it ends.
                Mutexes.Listen(Mutexes.GenerateTroubleshootingData, TroubleshootingData.Generate);
                Mutexes.GenerateTroubleshootingData.Set();
                // The notification comes from the listener's thread, so wait up to 20 s for it.
                Assert.True(told.TryTake(out var notification, 20000), "nothing told");
                // Exactly one zip may be in Documents, so a leftover zip from an earlier run fails
                // this.
                var file = Directory.GetFiles(documents, "*.zip").Single();
                // The user is told the zip's file name.
                Assert.Contains(Path.GetFileName(file), ((DefaultNotificationEventArgs)notification).Text.Translation);
                using (var zip = ZipFile.Read(file))
                using (var log = new StreamReader(zip["hand-off.log"].OpenReader()))
                    Assert.Equal("a line to find in the troubleshooting file", log.ReadToEnd());
            }
            finally { AppState.NotificationManager.ShowTrayNotification -= tray; }
        }
    }
}
