// Stand-in for the vendor glue between the remediation SDK and the host (SophosLib): its constants, a quarantine copy
// into the data folder, and the process and protection helpers the SDK's callbacks reach.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dalrotia.Managed.Remediation.Types;
using Microsoft.Win32.SafeHandles;
using Utilizr.Info;
using Utilizr.Logging.Loggers;

namespace SophosLib
{
    public static class SophosConstants
    {
        public const string PlatformX64 = "x64";
        public const string PlatformX86 = "x86";
        public const string RemediationDirectoryX86 = PlatformX86;
        public const string REMEDIATION_SDK_LOG_FILE_NAME = "remediation.log";
        public const string RemediationDatabaseSignature = ".rdf";
        public const string RemediationUpdatesFolderName = "Downloads";
        public const string RemediationExtractFolderName = "Extracted";
        public const string InvalidRemediationVersion = "0.0.0.0";
        public const string RemediationProductCode = "remediation";
    }

    public static class SophosErrorMessages
    {
        public const string EXCEPTION_CAUGHT0 = "Exception caught";
    }

    public static class Constants
    {
        public const string ModuleName = "Remediation";
    }

    public static class LibraryInfo
    {
        public const string ModuleName = Constants.ModuleName;
    }

    /// <summary>
    /// Copies what the SDK quarantines to DataDirectory/Remediation/&lt;group&gt;; 0 is success.
    /// </summary>
    public class Quarantine
    {
        private readonly Logger _logger;

        public Quarantine(Logger logger)
        {
            _logger = logger;
        }

        public uint CopyToQuarantine(string groupId, string path, string malware, QuaType type, Version engineVersion, Version vdfVersion)
        {
            using (var source = File.OpenRead(path))
                return Copy(groupId, source, Path.GetFileName(path), malware);
        }

        public uint CopyToQuarantine(string groupId, SafeFileHandle handle, string malware, QuaType type, Version engineVersion, Version vdfVersion)
        {
            using (var source = new FileStream(handle, FileAccess.Read))
                return Copy(groupId, source, Guid.NewGuid().ToString("N"), malware);
        }

        private uint Copy(string groupId, Stream source, string name, string malware)
        {
            try
            {
                var folder = Directory.CreateDirectory(Path.Combine(AppInfo.DataDirectory, Constants.ModuleName, groupId)).FullName;
                using (var target = File.Create(Path.Combine(folder, name)))
                    source.CopyTo(target);
                _logger.Info($"Quarantined {name} ({malware})");
                return 0;
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, SophosErrorMessages.EXCEPTION_CAUGHT0);
                return 1;
            }
        }
    }

    public class X64BitHandler
    {
        private readonly Logger _logger;

        public X64BitHandler(Logger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Ownership of registry keys can't be taken here.
        /// </summary>
        public bool TakeOwnershipOfRegistryKey(string key)
        {
            _logger.Info($"Not taking ownership of {key}");
            return false;
        }

        public List<uint> GetProcessList() => Process.GetProcesses().Select(p => (uint)p.Id).ToList();

        public string GetProcessCommandLine(uint processId)
        {
            try
            {
                return Process.GetProcessById((int)processId).MainModule?.FileName;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// There are no access control lists to change here: the items the SDK asks to protect are logged.
    /// </summary>
    public class ACLProtection
    {
        private readonly Logger _logger;

        public ACLProtection(Logger logger)
        {
            _logger = logger;
        }

        public bool ProtectRegistryValueUntilNextProtectionRestart(string value) => Protect(value);

        public bool ProtectPathUntilNextProtectionRestart(string path) => Protect(path);

        public bool ProtectRegistryKeyUntilNextProtectionRestart(string key) => Protect(key);

        private bool Protect(string item)
        {
            _logger.Info($"Protecting {item}");
            return true;
        }
    }
}
