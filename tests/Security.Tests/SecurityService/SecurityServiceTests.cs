using System.Diagnostics;
using System.IO;
using System.Linq;
using Utilizr.VPN;
using Xunit;

namespace Security.Tests.SecurityService
{
    /// <summary>
    /// The built SecurityService.exe, started under Mono as the service starts it, with a home of its own.
    /// </summary>
    public class SecurityServiceTests
    {
        private static (int exitCode, string home) Run(string args)
        {
            var home = TestEnvironment.NewFolder("service");
            var exe = typeof(global::SecurityService.ServiceSwitches).Assembly.Location;
            return (TestEnvironment.RunUnderMono(exe, args, home), home);
        }

        private static string[] LogLines(string home, string file) => File.ReadAllLines(Path.Combine(home, "Security", "Logs", file));

        [Fact]
        public void RunService_ForAnUnsignedParent_EndsAtTheThumbprintCheck()
        {
            using (var parent = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false }))
            {
                var (exitCode, home) = Run($"run-service run-service.parent-id={parent.Id}");
                // Read once the worker has run: right after the start the child may not have become sleep yet.
                var path = parent.MainModule.FileName;
                parent.Kill();
                Assert.Equal(0, exitCode);
                // Nothing past the check ran: no server was started, and the last line is the check's.
                Assert.EndsWith("[run-service] We don't own this process with filepath:" + path, LogLines(home, "SecurityService.log").Last());
            }
        }

        [Fact]
        public void Switches_PickTheWorkerAndItsParent_OrTheMonitor()
        {
            int gone;
            using (var process = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false }))
            {
                process.WaitForExit();
                gone = process.Id;
            }
            var (exitCode, home) = Run($"restarted run-service.parent-id={gone} run-service");
            Assert.Equal(0, exitCode);
            Assert.Contains(LogLines(home, "SecurityService.log"), l => l.Contains("[run-service] : System.ArgumentException: Can't find process with ID " + gone));

            // Without mono-service the monitor is made and ServiceBase.Run declines to run it.
            (exitCode, home) = Run("");
            Assert.Equal(0, exitCode);
            Assert.EndsWith("[monitor_service] Starting up", LogLines(home, "monitor_service.log").Single());
        }

        [Fact]
        public void DisableKillswitch_TurnsTheKillswitchOffAndEnds()
        {
            Killswitch.Enable(null, null, null, true, false);
            global::SecurityService.ServiceSwitches.Instance.DisableKillswitch = true;
            try
            {
                global::SecurityService.SecurityService.Main(new string[0]);
            }
            finally { global::SecurityService.ServiceSwitches.Instance.DisableKillswitch = false; }
            Assert.False(Killswitch.IsEnabled);
        }
    }
}
