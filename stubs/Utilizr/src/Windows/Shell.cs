// Stand-in for Utilizr.Windows.Shell (the maker's process runner).
using System;

namespace Utilizr.Windows
{
    public static class Shell
    {
        public static ShellResult Exec(string fileName, string workingDirectory, bool showWindow, string arguments)
        {
            throw new NotImplementedException();
        }
    }
}
