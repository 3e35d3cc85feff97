/*
 * Builds the list of removable programs for the applications tool and reports each one through
 * events. A scan first asks powershell.exe for Store packages on Windows 8 and higher, then reads
 * the uninstall registry keys for the user and for the machine, in the 32-bit view and also the
 * 64-bit view on 64-bit systems. Every source writes into one name-to-versions dictionary per
 * scan, so an entry with a name and version already seen is not reported twice. Removal is driven
 * from outside: callers store a list, enumerate it with step counters, and raise the uninstall
 * events through the Send methods.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Utilizr;
using Utilizr.Async;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.Applications
{
    public class ApplicationsManagement : IManagement
    {
        /// <summary>
        /// Relative path under which InstallerKeyNameFromGuid's output is looked up, to read the
        /// Windows Installer product record of an MSI entry for update markers.
        /// </summary>
        private static readonly string _classesProducts = @"Installer\Products\";
        private static readonly string _userUninstallKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall";
        private static readonly string _localMachineUninstallKey = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// The user's programs (the hive of the user SID passed with the path) and the machine's.
        /// </summary>
        private static readonly string[] _regPaths = new[] { _userUninstallKey, _localMachineUninstallKey };

        public static string LogCat => nameof(ApplicationsManagement);

        public event EventHandler<ApplicationsEventArgs> ItemFound;
        public event EventHandler<ApplicationsEventArgs> ItemStartingUninstall;
        public event EventHandler<ApplicationsEventArgs> ItemUninstalled;
        public event EventHandler UninstallWorkerStarting;
        public event EventHandler UninstallWorkerCompleting;

        /// <summary>
        /// A case-insensitive substring match on the display name drops the app from the scan
        /// entirely; an empty entry matches every name.
        /// </summary>
        private readonly List<string> _whitelistApps;
        /// <summary>
        /// Matching uses the same substring rule as _whitelistApps, but a match only sets
        /// IsWhitelisted and the app is still reported.
        /// </summary>
        private readonly List<string> _psuedoWhitelistApps;
        /// <summary>
        /// Set by SetProgramsToUninstall and read by GetProgramsToRemoveImpl, both only under
        /// UNINSTALL_LOCK.
        /// </summary>
        private List<ApplicationsEventArgs> _currentProgramsToRemove;
        private const string Powershell = @"powershell.exe";
        /// <summary>
        /// Guards the found dictionary in AddProgramOrApp.
        /// </summary>
        protected readonly object WORKER_STATE_LOCK = new object();
        private readonly object UNINSTALL_LOCK = new object();
        /// <summary>
        /// Pause after each reported item, in milliseconds; zero or less is passed on to Sleeper
        /// unchanged.
        /// </summary>
        public int FoundDelayMS { get; set; } = 50;
        /// <summary>
        /// Checked before each registry subkey and before each item handed out for removal; the
        /// packaged app step does not check it.
        /// </summary>
        public bool StopWork { get; set; }
        /// <summary>
        /// Only the registry loop waits on this, polling every 500 ms until it is cleared.
        /// </summary>
        public bool IsPaused { get; set; }
        /// <summary>
        /// Set before the worker starts and cleared in StartScan's finally block, so a second
        /// StartScanning throws until the first scan ends.
        /// </summary>
        public bool IsBusy { get; private set; }
        public bool IsUninstalling { get; private set; }

        public ApplicationsManagement()
        {
            _whitelistApps = new List<string>();
            _psuedoWhitelistApps = new List<string>();
        }

        public void PsuedoWhitelistApp(params string[] appDisplayNames)
        {
            if (appDisplayNames == null) { return; }
            foreach (var app in appDisplayNames)
            {
                _psuedoWhitelistApps.Add(app);
            }
        }

        public void WhitelistApp(params string[] appDisplayNames)
        {
            if (appDisplayNames == null) { return; }
            foreach (var app in appDisplayNames)
            {
                _whitelistApps.Add(app);
            }
        }

        /// <summary>
        /// Resets StopWork so that a stop request from an earlier scan does not end this one at
        /// once.
        /// </summary>
        public IAsyncResult StartScanning(string userSID, AsyncCallback callback = null)
        {
            if (IsBusy) { throw new InvalidOperationException("Scan is already in progress"); }

            IsBusy = true;
            StopWork = false;
            return AsyncHelper.BeginExecute(() => StartScan(userSID), callback);
        }

        /// <summary>
        /// The two steps have separate handlers, so a failure while reading packaged apps is logged
        /// and the registry scan still runs.
        /// </summary>
        private void StartScan(string userSID)
        {
            // Keyed by display name and holding the versions already reported, shared by the
            // packaged app and registry passes of this scan only.
            var found = new Dictionary<string, List<string>>();
            try
            {
                //ms apps
                if (Platform.IsWin8AndHigher)
                {
                    GetPackagedApps(found);
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }

            try
            {
                // The user key comes first, so a program listed for both the user and the machine
                // with the same name and version is reported from the user entry.
                foreach (var regPath in _regPaths)
                {
                    // Each path is read in the 32-bit view, and again in the 64-bit view on 64-bit
                    // systems; duplicates across views are dropped in AddProgramOrApp.
                    GetUninstallPrograms(found, regPath, userSID, is32BitView: true);
                    if (Platform.Is64BitOS)
                    {
                        GetUninstallPrograms(found, regPath, userSID, is32BitView: false);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Passes the script as the one argument of -Command, its double quotes escaped for the
        /// command line, so powershell.exe runs it as written, single quotes and all.
        /// </summary>
        private string WrapRawArgs(string args)
        {
            // For example, the script Write "a" becomes -Command "Write \"a\"".
            return @"-Command """ + args.Replace(@"""", @"\""") + @"""";
        }

        /// <summary>
        /// Looks for the logo at its manifest path first, then for any file in the same folder that
        /// starts with the part of the name before its first dot and has the same extension.
        /// Returns an empty string when nothing is found or the folder is missing. A null
        /// expectedName makes Path.Combine throw, which the caller's per-manifest handler logs.
        /// </summary>
        private string GetLogoLocation(string installLocation, string expectedName)
        {
            var path = Path.Combine(installLocation, expectedName);
            if (File.Exists(path))
            {
                return path;
            }

            // For "Assets\StoreLogo.png" this gives "StoreLogo"; the search then accepts the first
            // match in the order Directory.GetFiles returns them.
            var nameWithoutScale = Path.GetFileName(path).Split('.')[0];
            var extension = Path.GetExtension(path);
            var dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                return string.Empty;
            }
            foreach (var f in Directory.GetFiles(dir))
            {
                var fileName = Path.GetFileName(f);
                //e.g. nameWithoutScale="StoreLogo" extension=".png" fileName="StoreLogo.scale-100c.png"
                if (fileName.StartsWith(nameWithoutScale) && fileName.EndsWith(extension))
                {
                    return f;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists the packages that are not marked NonRemovable, with their full name, install
        /// folder and user information, as JSON. The valid ones are passed on for name lookup. A
        /// failing exit code or JSON that does not parse into a list ends the step with a log
        /// entry.
        /// </summary>
        private void GetPackagedApps(Dictionary<string, List<string>> found)
        {
            Log.Info(LogCat, $"Getting packaged apps");
            //powershell.exe '$packages = Get-AppxPackage | Where-Object {$_.NonRemovable -eq $false} | Select -Property PackageFullName, InstallLocation, PackageUserInformation; $packages | ConvertTo-Json -Depth 3'
            var selectProperties = new[] { nameof(CliAppxPackage.PackageFullName), nameof(CliAppxPackage.InstallLocation), nameof(CliAppxPackage.PackageUserInformation) };
            var psscript = $"$packages = Get-AppxPackage | Where-Object {{$_.NonRemovable -eq $false}} | Select -Property {string.Join(",", selectProperties)}; $packages | ConvertTo-Json -Depth 3";

            var powerShellArgs = WrapRawArgs(psscript);
            ShellResult psResult = Shell.Exec(Powershell, null, false, powerShellArgs);
            if (psResult.ExitCode != 0)
            {
                var error = $"{nameof(psResult.CommandWithArgs)}: {psResult.CommandWithArgs}, {nameof(psResult.ExitCode)}: {psResult.ExitCode}, {nameof(psResult.ErrorOutput)}: {psResult.ErrorOutput}";
                Log.Error(LogCat, error);
                //probably has no packaged apps
                return;
            }

            List<CliAppxPackage> allPackages = null;
            try
            {
                allPackages = JsonConvert.DeserializeObject<List<CliAppxPackage>>(psResult.Output);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, "Failed to deserialize powershell output");
                return;
            }
            
            // Drops packages without a full name, a drive-rooted install folder or a user SID; see
            // CliAppxPackage.IsValid.
            var validPackages = allPackages.Where(p => p.IsValid).ToList();

            Log.Info(LogCat, $"Got {allPackages.Count} packages from powershell, {validPackages.Count} are valid");

            GetPackageManifest(found, validPackages);
        }

        /// <summary>
        /// Runs one PowerShell query per distinct user SID that reads the display data of that
        /// user's packages from the MrtCache registry values under HKEY_USERS. Each result is
        /// deserialized, validated and filtered, then reported through AddProgramOrApp. Failures
        /// for one user or one manifest are logged and the loop goes on.
        /// </summary>
        private void GetPackageManifest(Dictionary<string, List<string>> found, List<CliAppxPackage> validPackages)
        {
            foreach (var sid in validPackages.Select(s => s.UserSID).Distinct().ToList())
            {
                // The SecurityIdentifier constructor throws on a string that is not a SID, which
                // ends the whole step and is caught in StartScan.
                var userSid = new SecurityIdentifier(sid);
                if (!userSid.IsAccountSid())
                {
                    Log.Info("skipping non account sid " + sid + ", not running in user context");
                    continue;
                }
                //output from PackageFullName property, one line per user
                var thisUserPackages = validPackages.Where(w => w.UserSID == sid).ToList();
                // Two packages A and B give the PowerShell array literal @('A','B').
                var allPackges = thisUserPackages.Select(s => "'" + s.PackageFullName + "'");
                var packageFullNames = "@(" + string.Join(",", allPackges) + ")";
                var manifestProperties = new[] { nameof(CliAppxManifest.PublisherDisplayName), nameof(CliAppxManifest.DisplayName), nameof(CliAppxManifest.DisplayNameFallback), nameof(CliAppxManifest.Logo), nameof(CliAppxManifest.Version), nameof(CliAppxManifest.PackageFullName) };
                var mrtCachePath = "Software/Classes/Local Settings/MrtCache";
                // For each package name, the script walks MrtCache up to three levels deep, keeps
                // the keys whose PackageFullName value equals it, and writes the selected
                // properties as JSON.
                var psscript = $"$ss = {packageFullNames}; $hku = ('HKEY_USERS:/{sid}'); foreach ($s in $ss) {{ Get-ChildItem -Path \"$hku/{mrtCachePath}\" -Recurse -Depth 3 | Get-ItemProperty -Name 'PackageFullName' -ErrorAction SilentlyContinue | Where {{ $_.PackageFullName -eq $s }} | Select -Property {string.Join(",", manifestProperties)} | ConvertTo-Json }}";

                var powerShellArgs = WrapRawArgs(psscript);
                ShellResult psResult = Shell.Exec(Powershell, null, false, powerShellArgs);
                if (psResult.ExitCode != 0)
                {
                    var error = $"{nameof(psResult.CommandWithArgs)}: {psResult.CommandWithArgs}, {nameof(psResult.ExitCode)}: {psResult.ExitCode}, {nameof(psResult.ErrorOutput)}: {psResult.ErrorOutput}";
                    Log.Error(LogCat, error);
                    continue;
                }

                if (string.IsNullOrEmpty(psResult.Output) )
                {
                    var error = $"{nameof(psResult.CommandWithArgs)}: {psResult.CommandWithArgs}, {nameof(psResult.ExitCode)}: {psResult.ExitCode}, {nameof(psResult.ErrorOutput)}: {psResult.ErrorOutput}";
                    Log.Error(LogCat, error);
                    continue;
                }

                // Line i of the output is taken as the manifest of package i, so the order of the
                // lookups has to match the order of thisUserPackages.
                var allManifests = psResult.Output.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

                try
                {
                    for (int i = 0; i < thisUserPackages.Count; i++)
                    {
                        var currentPackage = thisUserPackages[i];
                        var maniFestInfo = allManifests[i];
                        try
                        {
                            // Puts a line break between objects that are written back to back on
                            // one line before the text is deserialized.
                            var fixedJson = maniFestInfo.Replace("}{", "}" + Environment.NewLine + "{");
                            var info = JsonConvert.DeserializeObject<CliAppxManifest>(fixedJson);
                            // IsValid also calls SafeDisplayName, which can read the registry to
                            // fill IndirectStringDisplayName.
                            if (!info.IsValid(sid))
                            {
                                continue;
                            }
                            // Whitelisted apps are skipped before any event is raised for them.
                            if (_whitelistApps.Any(p => info.SafeDisplayName(sid).ToUpperInvariant().Contains(p.ToUpperInvariant())))
                            {
                                continue;
                            }

                            // The uninstall string pipes Get-AppxPackage for the full package name
                            // into Remove-AppxPackage, and the icon is taken from the package's
                            // install folder.
                            var appArgs = new ApplicationsEventArgs
                            {
                                DisplayName = info.SafeDisplayName(sid),
                                DisplayVersion = info.Version,
                                Publisher = info.PublisherDisplayName,
                                IsPackagedApp = true,
                                UninstallString = @"powershell.exe Get-AppxPackage " + currentPackage.PackageFullName + " | Remove-AppxPackage",
                                IconPath = GetLogoLocation(currentPackage.InstallLocation, info.Logo),
                                IsWhitelisted = _psuedoWhitelistApps.Any(p => info.SafeDisplayName(sid).ToUpperInvariant().Contains(p.ToUpperInvariant())),
                                IndirectStringDisplayName = info.IndirectStringDisplayName
                            };
                            // The resolved display name and the manifest version are the dedup
                            // key, so the same package found for two users is reported once.
                            AddProgramOrApp(found, info.SafeDisplayName(sid), info.Version, appArgs);
                        }
                        catch (Exception e)
                        {
                            Log.Exception(LogCat, e, "Failed to parse manifest: " + maniFestInfo + ", continuing.");
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
            }
        }

        /// <summary>
        /// Enumerates the subkeys of one uninstall key in one registry view and hands each one that
        /// passes IsValidInstalledProgram to CreateFoundObject. A missing key ends the call
        /// quietly, and an error on one subkey is logged before the next subkey is tried.
        /// </summary>
        private void GetUninstallPrograms(Dictionary<string, List<string>> found, string keyPath, string userSID, bool is32BitView)
        {
            try
            {
                using (RegistryKey key = RegistryHelper.GetKeyFromPath(keyPath, is32BitView, userSID))
                {
                    if (key == null) { return; }

                    foreach (var subKeyName in key.GetSubKeyNames())
                    {
                        // Returning here ends only this key and view; the calls that StartScan
                        // makes next return at their first subkey as well.
                        if (StopWork) { return; }

                        WaitWhilePaused();

                        try
                        {
                            using (RegistryKey subkey = key.OpenSubKeyWow6432(subKeyName, writable: false, is32BitRegistryView: is32BitView))
                            {
                                if (!IsValidInstalledProgram(subkey))
                                {
                                    continue;
                                }
                                CreateFoundObject(found, subkey, is32BitView);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Exception(LogCat, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        /// <summary>
        /// An entry counts as an installed program when it has a DisplayName and either an
        /// UninstallString or a QuietUninstallString, and when neither the entry nor its Windows
        /// Installer product record looks like an update. A null key is never a program.
        /// </summary>
        private bool IsValidInstalledProgram(RegistryKey key)
        {
            if (key == null) { return false; }
            bool isUpdate = false;
            bool hasDisplayName = false;
            bool hasUninstallString = false;
            foreach (var valueName in key.GetValueNames())
            {
                // Any update sign ends the loop early; the result is then false whatever other
                // values were seen.
                if (HasValueNameIndicatingUpdate(key, valueName))
                {
                    isUpdate = true;
                    break;
                }

                //check the installer key for updates
                if (valueName.Equals("WindowsInstaller", StringComparison.OrdinalIgnoreCase))
                {
                    // Only a DWORD value of 1 counts; a string "1" casts to null and is ignored.
                    int? isWindowsInstaller = key.GetValue("WindowsInstaller") as int?;
                    if (isWindowsInstaller.HasValue && isWindowsInstaller.Value == 1)
                    {
                        var keyName = Path.GetFileName(key.Name);
                        // The uninstall subkey name of an MSI entry is its product GUID, which is
                        // rewritten into the form used under Installer\Products.
                        var warbyString = InstallerKeyNameFromGuid(keyName);
                        if (!string.IsNullOrEmpty(warbyString))
                        {
                            var installerKeyPath = Path.Combine(_classesProducts, warbyString);
                            using (RegistryKey installerSubKey = RegistryHelper.GetKeyFromPath(installerKeyPath, string.Empty, false))
                            {
                                if (installerSubKey != null)
                                {
                                    foreach (var installerKeyValueName in installerSubKey.GetValueNames())
                                    {
                                        if (HasValueNameIndicatingUpdate(installerSubKey, installerKeyValueName))
                                        {
                                            isUpdate = true;
                                            // Leaves only the inner loop; isUpdate stays true, so
                                            // the outer checks cannot change the false result.
                                            break;
                                        }
                                    }
                                }

                            }
                        }

                    }
                }

                if (valueName.Equals("DisplayName", StringComparison.OrdinalIgnoreCase))
                {
                    hasDisplayName = true;
                }

                if (valueName.Equals("UninstallString", StringComparison.OrdinalIgnoreCase))
                {
                    hasUninstallString = true;

                }

                if (valueName.Equals("QuietUninstallString", StringComparison.OrdinalIgnoreCase))
                {
                    hasUninstallString = true;
                }
            }
            return hasUninstallString && hasDisplayName && !isUpdate;
        }

        /// <summary>
        /// True for ReleaseType 1, a ParentDisplayName paired
        /// with a known update ReleaseType, or a key name shaped like "{GUID}_is...".
        /// </summary>
        private bool HasValueNameIndicatingUpdate(RegistryKey key, string valueName)
        {
            // A DWORD ReleaseType of 1 marks the entry as an update.
            if (valueName.Equals("ReleaseType", StringComparison.OrdinalIgnoreCase))
            {
                var releaseType = key.GetValue("ReleaseType") as int?;
                if (releaseType.HasValue && releaseType.Value == 1)
                {
                    return true;
                }
            }

            if (valueName.Equals("ParentDisplayName", StringComparison.OrdinalIgnoreCase))
            {
                // When a ParentDisplayName value exists, ReleaseType is read as a string and
                // compared case-insensitively with the update type constants; a DWORD ReleaseType
                // reads as null here and matches none of them.
                var value = key.GetValue("ReleaseType") as string;

                if (ApplicationsEventArgs.UPDATE.Equals(value, StringComparison.OrdinalIgnoreCase) ||
                    ApplicationsEventArgs.HOTFIX.Equals(value, StringComparison.OrdinalIgnoreCase) ||
                    ApplicationsEventArgs.SECURITY_UPDATE.Equals(value, StringComparison.OrdinalIgnoreCase) ||
                    ApplicationsEventArgs.SERVICE_PACK.Equals(value, StringComparison.OrdinalIgnoreCase) ||
                    ApplicationsEventArgs.INFORMATIONAL.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            // The key name test does not depend on valueName, so it fires on the first value
            // checked; "{12345678-1234-1234-1234-123456789ABC}_is1" matches, and since the pattern
            // is not anchored, a name that only contains such a part matches too.
            var r = new Regex(@"{[A-Za-z0-9]{8}-[A-Za-z0-9]{4}-[A-Za-z0-9]{4}-[A-Za-z0-9]{4}-[A-Za-z0-9]{12}}_is.{1,}", RegexOptions.IgnoreCase);
            var keyName = Path.GetFileName(key.Name);
            if (r.IsMatch(keyName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the braces and splits the GUID on dashes. Each of the first three groups goes
        /// through ReverseGraphemeClusters, and the characters of the last two groups are swapped
        /// in pairs. A name with fewer than five groups throws inside the try, is logged, and gives
        /// null, so the caller skips the installer lookup.
        /// </summary>
        private string InstallerKeyNameFromGuid(string guid)
        {
            try
            {
                var split = guid.Replace("{", string.Empty).Replace("}", string.Empty).Split('-');
                var sb = new StringBuilder();
                for (int i = 0; i < 3; i++)
                {
                    sb.Append(split[i].ReverseGraphemeClusters());
                }

                for (int i = 3; i < 5; i++)
                {
                    // "2345" becomes "3254"; in a group of odd length the last character is
                    // dropped because j stops before Length - 1.
                    for (int j = 0; j < split[i].Length - 1; j += 2)
                    {
                        sb.Append(split[i][j + 1]);
                        sb.Append(split[i][j]);
                    }
                }

                return sb.ToString();
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, "Warby string parse", nameof(guid), guid);
            }
            return null;
        }

        /// <summary>
        /// Turns a valid uninstall subkey into event arguments and reports it unless its trimmed
        /// display name is empty or whitelisted. The icon path falls back to the uninstall string
        /// when there is no DisplayIcon value.
        /// </summary>
        private void CreateFoundObject(Dictionary<string, List<string>> found, RegistryKey subkey, bool is32BitRegView)
        {
            string displayName = (subkey.GetValue("DisplayName") is string value) ? value.Trim() : string.Empty;

            if (string.IsNullOrEmpty(displayName))
            {
                return;
            }

            var upperDisplayName = displayName.ToUpperInvariant();
            if (_whitelistApps.Any(p => upperDisplayName.Contains(p.ToUpperInvariant())))
            {
                return;
            }

            var appArgs = new ApplicationsEventArgs
            {
                DisplayName = displayName,
                DisplayVersion = subkey.GetValue("DisplayVersion") as string ?? string.Empty,
                UninstallString = subkey.GetValue("UninstallString") as string ?? string.Empty,
                Publisher = subkey.GetValue("Publisher") as string ?? string.Empty,
                UninstallStringQuiet = subkey.GetValue("QuietUninstallString") as string ?? string.Empty,
                IconPath = subkey.GetValue("DisplayIcon") as string ?? subkey.GetValue("UninstallString") as string,
                IsPendingUninstall = false,
                RegistryPath = subkey.ToString(),
                Use32BitRegView = is32BitRegView,
                IsWhitelisted = _psuedoWhitelistApps.Any(p => upperDisplayName.Contains(p.ToUpperInvariant()))
            };

            var key = appArgs.DisplayName;
            var version = appArgs.DisplayVersion;
            //display spa 'update' as KB#######
            if ((int)(subkey.GetValue("WindowsInstaller", 0)) == 1)
            {
                // The subkey name replaces the version only in the dedup key; the DisplayVersion
                // shown to listeners does not change.
                version = Path.GetFileName(subkey.Name);
            }

            AddProgramOrApp(found, key, version, appArgs);
        }

        /// <summary>
        /// Reports an app only the first time its name and version pair is seen in this scan. For
        /// example, two "Skype" 8.1 entries give one event, and a later "Skype" 8.2 gives a second
        /// one.
        /// </summary>
        private void AddProgramOrApp(Dictionary<string, List<string>> found, string appName, string version, ApplicationsEventArgs appArgs)
        {
            var addToFoundItems = false;
            //some programs have more than one entry for the same version (Skype), ignore multiple versions
            lock (WORKER_STATE_LOCK)
            {
                if (!found.ContainsKey(appName))
                {
                    found[appName] = new List<string> { version };
                    addToFoundItems = true;
                }
                else
                {
                    var versions = found[appName];
                    if (!versions.Contains(version))
                    {
                        versions.Add(version);
                        addToFoundItems = true;
                    }
                }
            }


            // The event and the delay run outside the lock, so a slow handler does not block other
            // writers to found.
            if (addToFoundItems)
            {
                OnItemFound(appArgs);
                Sleeper.Sleep(FoundDelayMS);
            }
        }

        /// <summary>
        /// Stores the list on a worker through AsyncHelper; waiting on the returned result is the
        /// caller's job.
        /// </summary>
        public IAsyncResult SetProgramsToUninstall(List<ApplicationsEventArgs> toRemove, AsyncCallback callback = null)
        {
            return AsyncHelper.BeginExecute(() => SetProgramsToUninstall(toRemove), callback);
        }

        private void SetProgramsToUninstall(List<ApplicationsEventArgs> toRemove)
        {
            try
            {
                lock (UNINSTALL_LOCK)
                {
                    _currentProgramsToRemove = toRemove;
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        /// <summary>
        /// Because GetProgramsToRemoveImpl is an iterator, this try only covers creating the
        /// sequence; exceptions thrown while the caller enumerates reach the caller.
        /// </summary>
        public IEnumerable<ApplicationsEventArgs> GetProgramsToUninstall()
        {
            try
            {
                return GetProgramsToRemoveImpl();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            return Enumerable.Empty<ApplicationsEventArgs>();
        }

        /// <summary>
        /// UNINSTALL_LOCK stays held from the first MoveNext until enumeration ends or the
        /// enumerator is disposed, so SetProgramsToUninstall blocks for that whole time.
        /// </summary>
        private IEnumerable<ApplicationsEventArgs> GetProgramsToRemoveImpl()
        {
            lock (UNINSTALL_LOCK)
            {
                if (_currentProgramsToRemove == null)
                {
                    yield break;
                }
                // Counters are set when enumeration starts, so a caller sees the step numbers
                // before it gets the first item.
                SetRemovalStepCounters(_currentProgramsToRemove);
                foreach (var item in _currentProgramsToRemove)
                {
                    if (StopWork) { yield break; }
                    yield return item;
                }
            }
        }

        /// <summary>
        /// With three apps they get CurrentStep 1, 2 and 3, each with OverallSteps 3.
        /// </summary>
        private void SetRemovalStepCounters(List<ApplicationsEventArgs> apps)
        {
            if (apps == null) { return; }
            for (int i = 0; i < apps.Count; i++)
            {
                var toRemove = apps[i];
                toRemove.CurrentStep = i + 1;
                toRemove.OverallSteps = apps.Count;
            }
        }

        /// <summary>
        /// IsUninstalling is true from here until SendUninstallWorkerCompleting; an exception from
        /// a handler is logged rather than passed on.
        /// </summary>
        public void SendUninstallWorkerStarting()
        {
            try
            {
                IsUninstalling = true;
                OnUninstallWorkerStarting();
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        public void SendItemStartingUninstall(ApplicationsEventArgs item)
        {
            try
            {
                OnItemStartingUninstall(item);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        public void SendItemUninstalled(ApplicationsEventArgs item)
        {
            try
            {
                OnItemUninstalled(item);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        public void SendUninstallWorkerCompleting()
        {
            try
            {
                IsUninstalling = false;
                OnUninstallWorkerCompleting();
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        /// <summary>
        /// Blocks the scanning thread only; StopWork is not checked while paused.
        /// </summary>
        private void WaitWhilePaused()
        {
            while (IsPaused)
            {
                Sleeper.Sleep(500);
            }
        }

        protected virtual void OnItemFound(ApplicationsEventArgs item)
        {
            ItemFound?.Invoke(this, item);
        }

        protected virtual void OnItemStartingUninstall(ApplicationsEventArgs item)
        {
            ItemStartingUninstall?.Invoke(this, item);
        }

        protected virtual void OnItemUninstalled(ApplicationsEventArgs item)
        {
            ItemUninstalled?.Invoke(this, item);
        }

        protected virtual void OnUninstallWorkerStarting()
        {
            UninstallWorkerStarting?.Invoke(this, new EventArgs());
        }

        protected virtual void OnUninstallWorkerCompleting()
        {
            UninstallWorkerCompleting?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Searches the user key, then the machine key, and returns the trimmed display name and
        /// version of the first subkey whose name contains appDisplayName with a case-sensitive
        /// match. When nothing matches, both parts of the pair are empty strings.
        /// </summary>
        public static KeyValuePair<string, string> GetApplicationVersion(string appDisplayName, string userSID)
        {
            foreach (var regPath in _regPaths)
            {
                try
                {
                    var key = RegistryHelper.GetKeyFromPath(regPath, userSID);
                    if (key == null) { continue; }

                    foreach (var subkeyname in key.GetSubKeyNames())
                    {
                        try
                        {
                            var soft = key.OpenSubKey(subkeyname);
                            if (soft == null) { continue; }

                            string displayname = (soft.GetValue("DisplayName") is string value) ? value.Trim() : string.Empty;
                            // An empty appDisplayName matches the first subkey read.
                            if (!displayname.Contains(appDisplayName)) { continue; }
                            var displayversion = soft.GetValue("DisplayVersion") as string ?? string.Empty;
                            return new KeyValuePair<string, string>(displayname, displayversion);
                        }
                        catch (Exception e)
                        {
                            Log.Exception(LogCat, e);
                            //keep going
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
            }
            return new KeyValuePair<string, string>(string.Empty, string.Empty);
        }
    }
}
