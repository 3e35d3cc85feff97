// Stand-in for Utilizr.Windows.Processes (the maker's process helpers over Win32 process handles), over Process.
using System.Diagnostics;

namespace Utilizr.Windows
{
    public static class Processes
    {
        /// <summary>
        /// The process's executable, or null where it can't be read.
        /// </summary>
        public static string GetProcessFilename(Process process)
        {
            try
            {
                return process.MainModule?.FileName;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return null;
            }
        }

        public static void WaitForExit(Process process) => process.WaitForExit();
    }
}
