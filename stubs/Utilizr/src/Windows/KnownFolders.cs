// Stand-in for Utilizr.Windows.KnownFolders (the maker's SHGetKnownFolderPath wrapper), over Environment.
using System;
using System.IO;

namespace Utilizr.Windows
{
    public enum KnownFolder
    {
        UserDownloads,
    }

    public static class KnownFolders
    {
        public static string GetPath(KnownFolder folder)
        {
            switch (folder)
            {
                case KnownFolder.UserDownloads:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                default:
                    throw new ArgumentOutOfRangeException(nameof(folder));
            }
        }

        public static string GetProgramFiles() => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        public static string GetProgramFilesx86() => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
    }
}
