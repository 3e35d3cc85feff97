using System;
using System.IO;
using System.Text;
using SystemToolsWindows.Certificate;
using SystemToolsWindows.StartupItems;
using Xunit;

namespace Security.Tests.SystemToolsWindows
{
    public class StartupProgramsTests
    {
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
        internal static void Shortcut(string path, string target)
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
        public void CertificateInfo_OfAnUnsignedFile_IsUnsigned()
        {
            var info = new CertificateInfo(Program(Path.Combine(TestEnvironment.NewFolder("cert"), "plain.exe")));
            Assert.False(info.IsSigned);
            Assert.Equal("(Unsigned)", info.Publisher);
        }
    }
}
