/*
 * A serializable record of one installed application's uninstall entry that notifies listeners
 * when it changes. It holds name, version, publisher, uninstall commands, icon, registry location
 * and uninstall progress. Most setters store a backing field and then call OnPropertyChanged. Some
 * also name derived properties, SortableVersion and UninstallStringOptimal, so bound views refresh
 * those too. GenerateUninstallCommand splits the preferred command into program and arguments.
 * Equality and hashing rest on DisplayName and DisplayVersion alone.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Utilizr;
using GetText;

namespace SystemToolsWindows.Applications
{
    [Serializable]
    [DataContract]
    public class ApplicationsEventArgs : EventArgs, INotifyPropertyChanged
    {
        /// <summary>
        /// Not a data member, so subscribers are never serialized with the entry.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // ReleaseType values that mark an uninstall entry as an update rather than a program.
        public const string UPDATE = "Update";
        public const string HOTFIX = "Hotfix";
        public const string SECURITY_UPDATE = "Security Update";
        public const string SERVICE_PACK = "Service Pack";
        public const string INFORMATIONAL = "Informational";

        private string _displayName;
        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        private string _displayVersion;
        [DataMember]
        public string DisplayVersion
        {
            get { return _displayVersion; }
            set
            {
                _displayVersion = value;
                // A null version leaves SortableVersion null; otherwise it holds whatever
                // ToVersionSafe returns, giving a Version to sort on instead of raw text.
                SortableVersion = value?.ToVersionSafe();
                OnPropertyChanged(nameof(DisplayVersion), nameof(SortableVersion));
            }
        }

        /// <summary>
        /// Not a data member; it is rebuilt each time the DisplayVersion setter runs.
        /// </summary>
        public Version SortableVersion { get; private set; }

        private string _publisher;
        [DataMember]
        public string Publisher
        {
            get { return _publisher; }
            set
            {
                _publisher = value;
                OnPropertyChanged(nameof(Publisher));
            }
        }

        private string _uninstallString;
        [DataMember]
        public string UninstallString
        {
            get { return _uninstallString; }
            set
            {
                _uninstallString = value;
                // UninstallStringOptimal reads this value, so its change is raised as well.
                OnPropertyChanged(nameof(UninstallString), nameof(UninstallStringOptimal));
            }
        }

        private string _uninstallStringQuiet;
        [DataMember]
        public string UninstallStringQuiet
        {
            get { return _uninstallStringQuiet; }
            set
            {
                _uninstallStringQuiet = value;
                OnPropertyChanged(nameof(UninstallStringQuiet), nameof(UninstallStringOptimal));
            }
        }

        private byte[] _icon;
        [DataMember]
        public byte[] Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        private string _iconPath;
        [DataMember]
        public string IconPath
        {
            get { return _iconPath; }
            set
            {
                _iconPath = value;
                OnPropertyChanged(nameof(IconPath));
            }
        }

        private bool _isPendingUninstall;
        [DataMember]
        public bool IsPendingUninstall
        {
            get { return _isPendingUninstall; }
            set
            {
                _isPendingUninstall = value;
                OnPropertyChanged(nameof(IsPendingUninstall));
            }
        }

        private bool _hasUnisntallSuccessfully;
        [DataMember]
        public bool HasUninstalledSuccessfully
        {
            get { return _hasUnisntallSuccessfully; }
            set
            {
                _hasUnisntallSuccessfully = value;
                OnPropertyChanged(nameof(HasUninstalledSuccessfully));
            }
        }

        /// <summary>
        /// CurrentStep, OverallSteps and SuccessfullSteps are plain auto-properties and raise no
        /// change notification.
        /// </summary>
        [DataMember]
        public int CurrentStep { get; set; }

        [DataMember]
        public int OverallSteps { get; set; }

        [DataMember]
        public int SuccessfullSteps { get; set; }

        private string _registryPath;
        [DataMember]
        public string RegistryPath
        {
            get { return _registryPath; }
            set
            {
                _registryPath = value;
                OnPropertyChanged(nameof(RegistryPath));
            }
        }

        private bool _use32BitRegView;
        [DataMember]
        public bool Use32BitRegView
        {
            get { return _use32BitRegView; }
            set
            {
                _use32BitRegView = value;
                OnPropertyChanged(nameof(Use32BitRegView));
            }
        }

        /// <summary>
        /// Raises no change notification, unlike the properties with backing fields.
        /// </summary>
        [DataMember]
        public bool IsWhitelisted { get; set; }

        private bool _isPackagedApp;
        [DataMember]
        public bool IsPackagedApp
        {
            get { return _isPackagedApp; }
            set
            {
                _isPackagedApp = value;
                OnPropertyChanged(nameof(IsPackagedApp));
            }
        }

        [DataMember]
        public string IndirectStringDisplayName { get; set; }

        /// <summary>
        /// Prefers the quiet command and treats an empty one as absent. With UninstallStringQuiet
        /// "" and UninstallString "x.exe /u", it returns "x.exe /u".
        /// </summary>
        public string UninstallStringOptimal
        {
            get { return !string.IsNullOrEmpty(UninstallStringQuiet) ? UninstallStringQuiet : UninstallString; }
        }

        /// <summary>
        /// Builds a new translatable on every read; InvalidateLocale raises a change for it so
        /// bound text is fetched again.
        /// </summary>
        public ITranslatable WhitelistedExplanation => L._i("App {0} is whitelisted and not able to be uninstalled", () => L.args(DisplayName));

        public ApplicationsEventArgs()
        {
            this.IsPendingUninstall = false;
        }

        /// <summary>
        /// Assigns through the setters, so SortableVersion is computed and change events fire
        /// during construction.
        /// </summary>
        public ApplicationsEventArgs(string displayName, string version, string publisher, string uninstallStr, string uninstallStrQuiet, bool isPackagedApp = false)
        {
            this.DisplayName = displayName;
            this.DisplayVersion = version;
            this.Publisher = publisher;
            this.UninstallString = uninstallStr;
            this.UninstallStringQuiet = uninstallStrQuiet;
            this.IsPendingUninstall = false;
            this.IsPackagedApp = isPackagedApp;
        }

        public string GenerateUninstallCommand(out string targetExe, out string targetArgs)
        {
            string cmd = UninstallStringOptimal;
            // The program may be quoted, as installers write it: "C:\Program Files\App\unins000.exe" /SILENT
            Regex rx = new Regex("\"?([^\"]+\\.exe)\"?\\s(.*)", RegexOptions.IgnoreCase);
            var match = rx.Match(cmd);
            targetExe = match.Groups[1].Value;
            targetArgs = match.Groups[2].Value;
            return cmd;
        }

        public void InvalidateLocale()
        {
            OnPropertyChanged(nameof(WhitelistedExplanation));
        }

        public override bool Equals(object obj)
        {
            ApplicationsEventArgs other = obj as ApplicationsEventArgs;
            if (other == null)
            {
                return false;
            }

            // Ordinal, case-sensitive comparison. Two entries with the same name and version are
            // equal even if their registry paths differ.
            return string.Equals(this.DisplayName, other.DisplayName) && string.Equals(this.DisplayVersion, other.DisplayVersion);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares. For example, DisplayName "App" and
            // DisplayVersion "1.0" hash the text "App|1.0".
            return string.Format("{0}|{1}", DisplayName, DisplayVersion).GetHashCode();
        }

        /// <summary>
        /// Raises one event per name, in the order given.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
