/*
 * Stores antivirus settings that the Loadable base loads and saves as JSON. These cover on-demand
 * and realtime exclusion lists for files, folders and processes, game-mode path lists, extension
 * choices, definition timestamps and setup flags. The constructor assembles a passphrase and two
 * fixed, de-duplicated, sorted "smart" extension arrays; the serialize override encrypts saved
 * text with that passphrase, and the deserialize override decrypts loaded text unless it contains
 * a marker string. Every private list is reached through accessors that lock the instance. The
 * on-demand and realtime getters return copies, while the game-mode getters return the stored list
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Crypto;
using Utilizr.FileSystem;
using Utilizr.Info;

namespace JalleLix
{
    internal class AntivirusConfig : Loadable<AntivirusConfig>
    {
        /// <summary>
        /// The JSON key differs from the field name and must stay exactly as written, otherwise
        /// values already saved under it would no longer bind on load.
        /// </summary>
        [JsonProperty(PropertyName = "OnDemandIgnore")]
        private List<string> _onDemandExcludedFiles = null;
        /// <summary>
        /// This key string must match previously saved files character for character; editing it
        /// silently drops stored folder exclusions on the next load.
        /// </summary>
        [JsonProperty(PropertyName = "OnDemandExludedFolders")]
        private List<string> _onDemandExcludedFolders = null;
        /// <summary>
        /// These lists stay null until set, added to or loaded; every accessor treats null as "no
        /// entries".
        /// </summary>
        [JsonProperty(PropertyName = "OnAccessExcludedFiles")]
        private List<string> _onAccessExcludedFiles = null;
        [JsonProperty(PropertyName = "OnAccessExcludedFolders")]
        private List<string> _onAccessExcludedFolders = null;
        [JsonProperty(PropertyName = "OnAccessExcludedProcesses")]
        private List<string> _onAccessExcludedProcesses = null;
        
        /// <summary>
        /// Additional game-mode paths are read and written under the "GameModeAdditionalFiles" key,
        /// not a key matching the field name.
        /// </summary>
        [JsonProperty(PropertyName = "GameModeAdditionalFiles")]
        private List<string> _gameModeAdditionalPaths = null;
        [JsonProperty(PropertyName = "GameModeExcludedFiles")]
        private List<string> _gameModeExcludedPaths = null;

        /// <summary>
        /// Built once in the constructor and turned back into a plain string only at the moment of
        /// encrypting or decrypting.
        /// </summary>
        private readonly SecureString _passPhrase;

        public AntivirusConfig()
            : base()
        {
            _passPhrase = new SecureString();
            string p1 = caa.cca.Ci();
            string p2 = caa.cca.CJ();
            string p3 = caa.cca.Cj();
            string p4 = caa.cca.CK();
            string p5 = caa.cca.Ck();
            string p6 = caa.cca.CL();
            // The passphrase is p1, separator, p2, separator, p3, separator, then p4, p5 and p6
            // joined directly; changing any part or the order yields a different key, and files
            // saved earlier would no longer decrypt.
            foreach (char c in (p1 + caa.cca.Cl() + p2 + caa.cca.Cl() + p3 + caa.cca.Cl() + p4 + p5 + p6).ToCharArray())
                _passPhrase.AppendChar(c);

            // Shared by both smart sets; any entry repeated here or already present in the
            // built-in groups is removed later by Distinct.
            string[] additionalExtensions =
            {
                caa.cca.CM(), caa.cca.bl(), caa.cca.bm(), caa.cca.CC(), caa.cca.CD(), caa.cca.Cm(), caa.cca.D(), caa.cca.c(), caa.cca.CN(), caa.cca.bk(), 
                caa.cca.bj(), caa.cca.F(), caa.cca.bK(), caa.cca.bL(), caa.cca.bN(), caa.cca.BT(), caa.cca.bP(), caa.cca.BT(), caa.cca.bR(), caa.cca.br(), 
                caa.cca.bu(), caa.cca.bW(), caa.cca.bw(), caa.cca.Ca(), caa.cca.CB(), caa.cca.bV(), caa.cca.bv(), caa.cca.bX(), caa.cca.bY(), caa.cca.by(), 
                caa.cca.bZ(), caa.cca.bz(), caa.cca.CA(), caa.cca.bS(), caa.cca.E(), caa.cca.bQ(), caa.cca.bq(), caa.cca.bp(), caa.cca.bn(), caa.cca.bO(), 
                caa.cca.bo(), caa.cca.Cn(), caa.cca.CO(), caa.cca.Co(), caa.cca.CP(), caa.cca.Cp(), caa.cca.CQ()
            };

            // The on-demand smart set is broad: executables, documents, archives, the separately
            // added entry and the additional list.
            List<string> smartList1 = new List<string>();
            smartList1.AddRange(FileExtensions.Executables);
            smartList1.AddRange(FileExtensions.Documents);
            smartList1.AddRange(FileExtensions.Archives);
            smartList1.Add(caa.cca.CN());
            smartList1.AddRange(additionalExtensions);

            // Duplicates are collapsed, then the result is sorted. For example, an extension in
            // both Executables and the additional list appears once. The smart arrays are not
            // serialized and are rebuilt on every construction.
            _onDemandFileExtensionsSmart = smartList1.Distinct().OrderBy(i => i).ToArray();

            // The realtime smart set is narrower and leaves out documents and archives.
            List<string> smartList2 = new List<string>();
            smartList2.AddRange(FileExtensions.Executables);
            smartList2.AddRange(additionalExtensions);
            _onAccessFileExtensionsSmart = smartList2.Distinct().OrderBy(i => i).ToArray();
        }

        public long DefinitionsUpdatedUtc { get; set; }
        public long DefinitionsCheckedUtc { get; set; }
        /// <summary>
        /// True when the last definition check is no more than seven days old, with exactly seven
        /// days still counting. For example, a check six days ago gives true and one eight days ago
        /// gives false.
        /// </summary>
        public bool UpToDate => DefinitionsCheckedUtc.ToDateTime(DateTimeKind.Utc) >= DateTime.UtcNow.Subtract(TimeSpan.FromDays(7));
        public DefinitionUpdateInterval DefinitionUpdateInterval { get; set; } = DefinitionUpdateInterval.Hourly;

        public bool OOBEComplete { get; set; } = false;
        public string QuarantineFailoverLocation { get; set; } = null;

        #region On Demand / Manual Scan

        //file exlcusions
        public List<string> GetOnDemandExcludedFiles()
        {
            // All accessors lock the same instance, so a copy is never taken while another thread
            // replaces or edits the list. The caller gets its own list and can iterate it without
            // holding the lock.
            lock (this)
                return _onDemandExcludedFiles?.ToList() ?? new List<string>();
        }
        public void SetOnDemandExcludedFiles(IEnumerable<string> excludeFiles)
        {
            // Stores a copy of the input, so later changes to the caller's sequence have no
            // effect. Passing null returns the list to the unset state.
            lock (this)
                _onDemandExcludedFiles = excludeFiles?.ToList();
        }
        public void AddOnDemandExcludedFiles(params string[] files)
        {
            lock (this)
            {
                // The list is created on the first add. Duplicates are not checked, and passing a
                // null array explicitly makes AddRange throw.
                if (_onDemandExcludedFiles == null)
                    _onDemandExcludedFiles = new List<string>();
                _onDemandExcludedFiles.AddRange(files);
            }
        }
        public void RemoveOnDemandExcludedFile(string file)
        {
            // List.Remove compares strings exactly, case included, and removes only the first
            // matching entry. An unset list makes this a no-op.
            lock (this)
                _onDemandExcludedFiles?.Remove(file);
        }

        //folder exclusions
        public List<string> GetOnDemandExcludedFolders()
        {
            lock (this)
                return _onDemandExcludedFolders?.ToList() ?? new List<string>();
        }
        public void SetOnDemandExcludedFolders(IEnumerable<string> excludeFolders)
        {
            lock (this)
                _onDemandExcludedFolders = excludeFolders?.ToList();
        }
        public void AddOnDemandExcludedFolders(params string[] folders)
        {
            lock (this)
            {
                if (_onDemandExcludedFolders == null)
                    _onDemandExcludedFolders = new List<string>();
                _onDemandExcludedFolders.AddRange(folders);
            }
        }
        public void RemoveOnDemandExcludedFolder(string folder)
        {
            lock (this)
                _onDemandExcludedFolders?.Remove(folder);
        }

        /// <summary>
        /// Kept out of JSON because it is derived. It is rebuilt on each read from two separately
        /// locked copies, with files first and then folders.
        /// </summary>
        [JsonIgnore]
        public ReadOnlyCollection<string> OnDemandExcludedPaths
        {
            get
            {
                var list = new List<string>();
                list.AddRange(GetOnDemandExcludedFiles());
                list.AddRange(GetOnDemandExcludedFolders());
                return list.AsReadOnly();
            }
        }

        //file extensions
        private string[] _onDemandFileExtensionsSmart { get; }
        /// <summary>
        /// Returns a clone so callers cannot alter the shared array.
        /// </summary>
        public string[] GetOnDemandFileExtensionsSmart()
        {
            lock (this)
                return (string[])_onDemandFileExtensionsSmart?.Clone() ?? null;
        }
        /// <summary>
        /// Json.NET writes and reads this private property because of the attribute. When it is
        /// unset, the getter returns null rather than an empty array.
        /// </summary>
        [JsonProperty(PropertyName = "OnDemandExtensionsCustom")]
        private string[] _onDemandExtensionsCustom { get; set; }
        public string[] GetOnDemandFileExtensionsCustom()
        {
            lock (this)
                return (string[])_onDemandExtensionsCustom?.Clone() ?? null;
        }
        public void SetOnDemandFileExtensionsCustom(IEnumerable<string> extensions)
        {
            lock (this)
                _onDemandExtensionsCustom = extensions?.ToArray();
        }
        /// <summary>
        /// There is no initializer, so it starts at the enum's zero value. The realtime selection
        /// explicitly defaults to Smart.
        /// </summary>
        public ScanFileExtensionSelection OnDemandFileExtensionSelection { get; set; }

        //sys dir index
        [JsonProperty(PropertyName = "SysDirIndexComplete")]
        public bool SysDirIndexComplete { get; set; }
        [JsonProperty(PropertyName = "SysDirIndexCompleteTimestamp")]
        public long SysDirIndexCompleteTimestamp { get; set; }

        #endregion

        #region Realtime

        //autostart
        public bool OnAccessAutostart { get; set; } = true;

        //file exlcusions
        public List<string> GetOnAccessExcludedFiles()
        {
            // The realtime lists follow the same lock, copy and lazy-create pattern as the
            // on-demand lists.
            lock (this)
                return _onAccessExcludedFiles?.ToList() ?? new List<string>();
        }
        public void SetOnAccessExcludedFiles(IEnumerable<string> excludeFiles)
        {
            lock (this)
                _onAccessExcludedFiles = excludeFiles?.ToList();
        }
        public void AddOnAccessExcludedFiles(params string[] files)
        {
            lock (this)
            {
                if (_onAccessExcludedFiles == null)
                    _onAccessExcludedFiles = new List<string>();
                _onAccessExcludedFiles.AddRange(files);
            }
        }
        public void RemoveOnAccessExcludedFile(string file)
        {
            lock (this)
                _onAccessExcludedFiles?.Remove(file);
        }

        //folder exclusions
        public List<string> GetOnAccessExcludedFolders()
        {
            lock (this)
                return _onAccessExcludedFolders?.ToList() ?? new List<string>();
        }
        public void SetOnAccessExcludedFolders(IEnumerable<string> excludeFolders)
        {
            lock (this)
                _onAccessExcludedFolders = excludeFolders?.ToList();
        }
        public void AddOnAccessExcludedFolders(params string[] folders)
        {
            lock (this)
            {
                if (_onAccessExcludedFolders == null)
                    _onAccessExcludedFolders = new List<string>();
                _onAccessExcludedFolders.AddRange(folders);
            }
        }
        public void RemoveOnAccessExcludedFolder(string folder)
        {
            lock (this)
                _onAccessExcludedFolders?.Remove(folder);
        }
        
        /// <summary>
        /// Built in the same way as OnDemandExcludedPaths: files first, then folders, and not
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public ReadOnlyCollection<string> OnAccessExcludedPaths
        {
            get
            {
                var list = new List<string>();
                list.AddRange(GetOnAccessExcludedFiles());
                list.AddRange(GetOnAccessExcludedFolders());
                return list.AsReadOnly();
            }
        }

        //file extensions
        public ScanFileExtensionSelection OnAccessFileExtensionSelection { get; set; } = ScanFileExtensionSelection.Smart;
        /// <summary>
        /// Fixed at construction and not saved, like the on-demand smart set.
        /// </summary>
        private string[] _onAccessFileExtensionsSmart { get; }
        public string[] GetOnAccessFileExtensionsSmart()
        {
            lock (this)
                return (string[])_onAccessFileExtensionsSmart?.Clone() ?? null;
        }
        [JsonProperty(PropertyName = "OnAccessExtensionsCustom")]
        private string[] _onAccessExtensionsCustom { get; set; }
        public string[] GetOnAccessFileExtensionsCustom()
        {
            lock (this)
                return (string[])_onAccessExtensionsCustom?.Clone() ?? null;
        }
        public void SetOnAccessFileExtensionsCustom(IEnumerable<string> extensions)
        {
            lock (this)
                _onAccessExtensionsCustom = extensions?.ToArray();
        }
        /// <summary>
        /// Newly created configs default to reporting detections only.
        /// </summary>
        public JDIScanAction OnAccessDefaultDetectedAction { get; set; } = JDIScanAction.JDIActionJustReport;

        //process exclusions
        public List<string> GetOnAccessExcludedProcesses()
        {
            // The process exclusions repeat the copy-on-read and lazy-create pattern.
            lock (this)
                return _onAccessExcludedProcesses?.ToList() ?? new List<string>();
        }
        public void SetOnAccessExcludedProcesses(IEnumerable<string> excludeProcesses)
        {
            lock (this)
                _onAccessExcludedProcesses = excludeProcesses?.ToList();
        }
        public void AddOnAccessExcludedProcesses(params string[] processes)
        {
            lock (this)
            {
                if (_onAccessExcludedProcesses == null)
                    _onAccessExcludedProcesses = new List<string>();
                _onAccessExcludedProcesses.AddRange(processes);
            }
        }
        public void RemoveOnAccessExcludedProcess(string process)
        {
            lock (this)
                _onAccessExcludedProcesses?.Remove(process);
        }

        #endregion

        #region Gamemode

        /// <summary>
        /// Returns the stored list itself, so a caller's edits change the config outside the lock.
        /// When the list is unset, a fresh list that is not stored is returned, so anything added
        /// to it is not kept.
        /// </summary>
        public List<string> GetGameModeAdditionalPaths()
        {
            lock (this)
                return _gameModeAdditionalPaths ?? new List<string>();
        }
        public List<string> GetGameModeExcludedPaths()
        {
            lock (this)
                return _gameModeExcludedPaths ?? new List<string>();
        }

        /// <summary>
        /// Creates the list on first use and appends without checking for duplicates.
        /// </summary>
        public void AddGameModeAdditionalPath(string path)
        {
            lock (this)
            {
                if (_gameModeAdditionalPaths == null)
                    _gameModeAdditionalPaths = new List<string>();

                _gameModeAdditionalPaths.Add(path);
            }
        }
        public void AddGameModeExcludedPath(string path)
        {
            lock (this)
            {
                if (_gameModeExcludedPaths == null)
                    _gameModeExcludedPaths = new List<string>();

                _gameModeExcludedPaths.Add(path);
            }
        }

        public void RemoveGameModeAdditionalPath(string path)
        {
            lock (this)
            {
                // Null, empty and whitespace-only paths are ignored.
                if (_gameModeAdditionalPaths == null || string.IsNullOrWhiteSpace(path))
                    return;

                // The presence check ignores case, but List.Remove matches exactly. With
                // "C:\Games" stored, passing "c:\games" passes the check, yet nothing is removed.
                if (_gameModeAdditionalPaths.Any(p => p.Equals(path, StringComparison.OrdinalIgnoreCase)))
                    _gameModeAdditionalPaths.Remove(path);
            }
        }
        public void RemoveGameModeExcludedPath(string path)
        {
            lock (this)
            {
                if (_gameModeExcludedPaths == null || string.IsNullOrWhiteSpace(path))
                    return;

                if (_gameModeExcludedPaths.Any(p => p.Equals(path, StringComparison.OrdinalIgnoreCase)))
                    _gameModeExcludedPaths.Remove(path);
            }
        }

        #endregion

        protected override string CustomDeserializeStep(string source)
        {
            // Loaded text that contains the marker is returned unchanged as plain text; any other
            // text is decrypted with the passphrase.
            if (source.Contains(caa.cca.Cq()))
                return source;

            return StringEncrypter.DecryptString(source, _passPhrase.ToUnsecureString());
        }

        protected override string CustomSerializeStep(string source)
        {
            // Output from this step is always encrypted, whatever form the file was in when it was
            // loaded.
            return StringEncrypter.EncryptString(source, _passPhrase.ToUnsecureString());
        }

        protected override string getLoadPath()
        {
            // The settings file is a fixed name inside the application data directory.
            return System.IO.Path.Combine(AppInfo.DataDirectory, caa.cca.CR());
        }
    }
}
