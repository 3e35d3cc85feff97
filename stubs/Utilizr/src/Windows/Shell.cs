// Stand-in for Utilizr.Windows.Shell (the maker's process runner), over System.Diagnostics.Process.
using System.Diagnostics;

namespace Utilizr.Windows
{
    public static class Shell
    {
        /// <summary>
        /// Runs the program to its end and gives back its exit code and what it wrote.
        /// </summary>
        public static ShellResult Exec(string fileName, string workingDirectory = null, bool showWindow = false, params string[] arguments)
        {
            var args = string.Join(" ", arguments);
            var info = new ProcessStartInfo(fileName, args)
            {
                UseShellExecute = false,
                CreateNoWindow = !showWindow,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            if (!string.IsNullOrEmpty(workingDirectory))
                info.WorkingDirectory = workingDirectory;

            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new ShellResult
                {
                    ExitCode = process.ExitCode,
                    Output = output,
                    ErrorOutput = error.Result,
                    CommandWithArgs = fileName + " " + args,
                };
            }
        }
    }
}
