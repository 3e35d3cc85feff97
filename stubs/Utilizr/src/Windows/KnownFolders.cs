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

        /// <summary>
        /// The user's Downloads folder, or null when it can't be told.
        /// </summary>
        public static string SafeGetDownloadsFolder()
        {
            try
            {
                return GetPath(KnownFolder.UserDownloads);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The Program Files folders Windows names in %ProgramFiles% and %ProgramFiles(x86)%; elsewhere the framework's.
        /// </summary>
        public static string GetProgramFiles() => Environment.GetEnvironmentVariable("ProgramFiles") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        public static string GetProgramFilesx86() => Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
    }
}
