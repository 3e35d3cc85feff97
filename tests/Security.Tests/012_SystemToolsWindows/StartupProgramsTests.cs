using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using SystemToolsWindows.Certificate;
using SystemToolsWindows.StartupItems;
using Utilizr.Async;
using Xunit;

namespace Security.Tests.SystemToolsWindows
{
    public class StartupProgramsTests
    {
        private const string Sid = "S-1-5-21-1001";
        private const string Run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        internal const string ShellFolders = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";

        /// <summary>
        /// An unsigned program file: a copy of a built assembly.
        /// </summary>
        internal static string Program(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(typeof(StartupProgramManagement).Assembly.Location, path, true);
            return path;
        }

        /// <summary>
        /// A shell link whose LinkInfo holds the target as its local base path (with an empty path suffix).
        /// </summary>
        private static void Shortcut(string path, string target)
        {
            var text = Encoding.Default.GetBytes(target + "\0\0");
            var link = new byte[0x4C + 0x1C + text.Length];
            link[0] = 0x4C;
            link[0x14] = 0x2;
            Buffer.BlockCopy(new[] { 0x1C + text.Length, 0x1C, 1, 0, 0x1C, 0, 0x1C + text.Length - 1 }, 0, link, 0x4C, 0x1C);
            text.CopyTo(link, 0x4C + 0x1C);
            File.WriteAllBytes(path, link);
        }

        [Fact]
        public void StartScanning_ListsRunValuesAndStartupFiles_ApplyStateChange_DisablesAndEnables_PollReportsSelfAdded()
        {
            TestEnvironment.CleanSlate();
            var root = TestEnvironment.NewFolder("startup");
            var startup = Path.Combine(root, "Startup");
            var common = Directory.CreateDirectory(Path.Combine(root, "Common")).FullName;
            using (var key = Registry.Users.CreateSubKey(Sid + @"\" + ShellFolders))
                key.SetValue("Startup", startup);
            using (var key = Registry.LocalMachine.CreateSubKey(ShellFolders))
                key.SetValue("Common Startup", common);
            var appCommand = "\"" + Program(Path.Combine(root, "app.exe")) + "\" /min";
            using (var key = Registry.Users.CreateSubKey(Sid + @"\" + Run))
                key.SetValue("App", appCommand);
            using (var key = Registry.LocalMachine.CreateSubKey(Run))
                key.SetValue("Tool", Program(Path.Combine(root, "tool.exe")));
            Program(Path.Combine(startup, "helper.exe"));
            var link = Path.Combine(startup, "Link.lnk");
            Shortcut(link, Program(Path.Combine(root, "linked.exe")));
            File.WriteAllText(Path.Combine(startup, "notes.txt"), "");

            var manager = new StartupProgramManagement();
            var found = new Dictionary<string, StartupProgramEventArgs>();
            manager.StartupItemFound += (s, e) => found[e.Name] = e;
            void Scan()
            {
                found.Clear();
                AsyncHelper.EndExecute(manager.StartScanning(Sid));
            }
            void Apply(bool enable, params string[] names)
            {
                foreach (var item in names.Select(n => found[n]).ToList())
                    AsyncHelper.EndExecute(manager.ApplyStateChange(item, enable, Sid));
            }
            object AppValue() => Registry.Users.OpenSubKey(Sid + @"\" + Run).GetValue("App");

            Scan();
            Assert.Equal(new[] { "App", "helper.exe", "Link.lnk", "Tool" }, found.Keys.OrderBy(n => n));
            Assert.All(found.Values, e => Assert.True(e.IsEnabled));

            Apply(false, "App", "Link.lnk");
            Assert.Null(AppValue());
            Assert.False(File.Exists(link));
            Scan();
            Assert.Equal(4, found.Count);
            Assert.Equal(new[] { "App", "Link.lnk" }, found.Values.Where(e => !e.IsEnabled).Select(e => e.Name).OrderBy(n => n));

            Apply(true, "App", "Link.lnk");
            Assert.Equal(appCommand, AppValue());
            Assert.True(File.Exists(link));
            Scan();
            Assert.Equal(4, found.Count);
            Assert.All(found.Values, e => Assert.True(e.IsEnabled));

            var added = new List<string>();
            var baseline = new ManualResetEvent(false);
            var reported = new ManualResetEvent(false);
            manager.StartupItemLocationScanning += (s, e) => { if (e.Location == common) baseline.Set(); };
            manager.StartupItemAddedItself += (s, e) => { added.Add(e.Name); reported.Set(); };
            manager.StartPollTimer(Sid, 300);
            Assert.True(baseline.WaitOne(20000));
            using (var key = Registry.Users.CreateSubKey(Sid + @"\" + Run))
                key.SetValue("Late", Program(Path.Combine(root, "late.exe")));
            Assert.True(reported.WaitOne(20000));
            manager.StopPollTimer();
            Assert.Equal(new[] { "Late" }, added);
        }

        [Fact]
        public void CertificateInfo_OfAnUnsignedFile_IsUnsigned()
        {
            var info = new CertificateInfo(Program(Path.Combine(TestEnvironment.NewFolder("cert"), "plain.exe")));
            Assert.False(info.IsSigned);
            Assert.Equal("(Unsigned)", info.Publisher);
        }
    }
}
