/*
 * Finds one user's browser profile folders and reads their history, cookies, cache files,
 * downloads, saved-login sites and add-ons from SQLite and JSON files, and can delete them. The
 * constructor parses profiles.ini into _profiles. HistorySQLiteFiles and CookieSQLiteFiles are
 * rebuilt from _profiles on every read, and the logins and addons loops walk it directly. Cookie
 * storage folders, the cache folders and extensions.json instead come from one profile folder
 * chosen by its name. Each TryGet method fills a list on the base class, and the matching Clear or
 * Remove method works from that list or on the databases directly. So ClearCookies,
 * ClearCachedItems and ClearDownloadedItems act only on what the last TryGetCookies,
 * TryGetCachedItems and TryGetDownloadedItems found, and TryGetExtendedData needs
 * InstalledExtensions from TryGetCached3rdPartyExtendedData. Most failures are logged and
 * swallowed per file or per entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.Win32;
using Utilizr;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.WebData.Implementation
{
    public class FirefoxData : AbstractWebData
    {
        public override string ProcessName { get => "Firefox.exe"; }

        public override Browser WebBrowser { get => Browser.Firefox; }

        public override CookieStorage CookieStorage { get => CookieStorage.SQLite; }

        public override bool HasExtendedSupport { get => true; }

        protected override string UserChoiceRegistryValue { get => @"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\https\UserChoice"; }

        /// <summary>
        /// Rebuilt from _profiles on every read, so each access returns a fresh list with one
        /// places.sqlite path per profile. An empty _profiles gives an empty list, and every loop
        /// over it then does nothing.
        /// </summary>
        protected List<string> HistorySQLiteFiles { get => this.GetFirefoxUserPaths("places.sqlite"); }
        /// <summary>
        /// Same rule as HistorySQLiteFiles, with cookies.sqlite in each profile.
        /// </summary>
        protected List<string> CookieSQLiteFiles { get => this.GetFirefoxUserPaths("cookies.sqlite"); }

        /// <summary>
        /// Place ids that TryGetDownloadedItems gathers from all profile databases and
        /// ClearDownloadedItems deletes by. The list is empty until that method has run.
        /// </summary>
        private List<string> DownloadedItemsPlacesIds = new List<string>();

        public FirefoxData(string userSID) : base(userSID)
        {
            // _profiles must be set here, before any per-profile property or Try and Clear method
            // reads it.
            SetUserProfilePaths();
        }

        /// <summary>
        /// Appends the file name to each profile folder without checking that the file exists. If
        /// _profiles were null, the loop would throw; the catch logs it and an empty list comes
        /// back.
        /// </summary>
        private List<string> GetFirefoxUserPaths(string file)
        {
            List<string> paths = new List<string>();
            try
            {
                foreach (string profile in _profiles)
                    paths.Add(PathHelper.Combine(profile, file));
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
            return paths;
        } 
        /// <summary>
        /// Set by SetUserProfilePaths and replaced as a whole on each call to it.
        /// </summary>
        private List<string> _profiles = null;
        /// <summary>
        /// Parses profiles.ini under the roaming application data folder. If that file is absent,
        /// _profiles becomes an empty list and no fallback folder is added.
        /// </summary>
        public void SetUserProfilePaths() 
        {
            List<string> paths = new List<string>();
            string pathToFF = this.GetFirefoxUserDataRoamingPath();

            string pathBase = GetExplorerShellFolder(ShellFolder.RoamingAppData);//typically AppData\Roaming
            string pathMozillaFirefoxRoot = Path.Combine(pathBase, "Mozilla\\Firefox");
            string pathProfileIni = PathHelper.Combine(pathBase, "Mozilla", "Firefox", "profiles.ini");
            if (File.Exists(pathProfileIni))
            {
                try
                {
                    using (FileStream stream = new FileStream(pathProfileIni, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            while (!reader.EndOfStream)
                            {
                                string line = reader.ReadLine();
                                // Any line containing "Profile" starts a scan of the lines after
                                // it, up to the next empty line or the end of the file. Inside
                                // that scan, an IsRelative line must be followed directly by its
                                // Path line. That line is read here and is not scanned again.
                                if (line.Contains("Profile") &&
                                    !reader.EndOfStream)
                                {
                                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                                    {
                                        if (line.Contains("IsRelative") &&
                                            !reader.EndOfStream)
                                        {
                                            string path = reader.ReadLine();
                                            string[] isRelativeKVP = line.Split('=');
                                            if (isRelativeKVP.Length == 2)
                                            {
                                                // IsRelative=0 uses the value as a full path. Any
                                                // other number joins it to the roaming root:
                                                // IsRelative=1 with Path=Profiles/abc.default gives
                                                // <roaming>\Mozilla\Firefox\Profiles\abc.default. A
                                                // value that is not a number, or a Path line without
                                                // '=', throws into the catch.
                                                if (int.Parse(isRelativeKVP[1]) == 0)
                                                    paths.Add(path.Split('=')[1]);
                                                else
                                                    paths.Add(Path.Combine(pathMozillaFirefoxRoot, path.Split('=')[1].Replace("Profiles/","Profiles\\")));
                                            }
                                        }
                                    }//end while
                                }//end nested if
                            }//end while
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);

                    // On a parse error, the profiles already found are kept, and the folder chosen
                    // by GetFirefoxUserDataRoamingPath is added as well.
                    paths.Add(this.GetFirefoxUserDataRoamingPath());
                }
            }
            _profiles = paths;
        }

        /// <summary>
        /// Chooses one folder under the roaming Profiles folder in three passes. First a path
        /// ending in "Default User", then one ending in "Default" (both ignore case), then one
        /// whose folder name contains lower-case "default". With x.default-release and y.default
        /// present, the second pass returns y.default. If nothing matches, or the folder can't be
        /// listed, the Profiles folder itself is returned.
        /// </summary>
        private string GetFirefoxUserDataRoamingPath()
        {
            string pathBase = GetExplorerShellFolder(ShellFolder.RoamingAppData);//typically AppData\Roaming
            string pathProfiles = Path.Combine(pathBase, "Mozilla\\Firefox\\Profiles");
            try
            {
                //Release 14.x introduced a new expected profile folder (xxxx.Default User).
                string[] findPaths = Directory.GetDirectories(pathProfiles);

                string betterPathOption1 = findPaths.Where(p => p.EndsWith("Default User", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (StringEx.IsNotNullOrEmpty(betterPathOption1))
                {
                    return betterPathOption1;
                }

                string betterPathOption2 = findPaths.Where(p => p.EndsWith("Default", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (StringEx.IsNotNullOrEmpty(betterPathOption2))
                {
                    return betterPathOption2;
                }

                string anyDefault = findPaths.Where(p => Path.GetFileName(p).Contains("default")).FirstOrDefault(); //may yield the dev profile or one that has not been "in use" recently
                if (StringEx.IsNotNullOrEmpty(anyDefault))
                {
                    return anyDefault;
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
            return pathProfiles;
        }

        /// <summary>
        /// Gets the Firefox profile folder under Local AppData.
        /// </summary>
        /// <param name="path"></param>
        private bool GetFirefoxLocalAppDataPath(out string path)
        {
            // Makes the same three-pass choice under the local application data folder. It returns
            // true whenever the folder could be listed, with path null if no name matched. It
            // returns false with null only when the listing throws.
            string pathBase = GetExplorerShellFolder(ShellFolder.LocalAppData);//typically AppData\Local
            string pathProfiles = Path.Combine(pathBase, "Mozilla\\Firefox\\Profiles");

            try
            {
                //Release 14.x introduced a new expected profile folder (xxxx.Default User).
                string[] findPaths = Directory.GetDirectories(pathProfiles);

                string pathResult = findPaths.Where(p => p.EndsWith("Default User", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (StringEx.IsNullOrEmpty(pathResult))
                {
                    pathResult = findPaths.Where(p => p.EndsWith("Default", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                    if (StringEx.IsNullOrEmpty(pathResult))
                    {
                        pathResult = findPaths.Where(p => Path.GetFileName(p).Contains("default")).FirstOrDefault(); //may yield the dev profile or one that has not been "in use" recently
                    }
                }

                path = pathResult;
                return true;
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }

            path = null;
            return false;
        }

        /// <summary>
        /// Looks for the executable only in the two program files folders, and checks the second
        /// one only on a 64-bit system. A copy installed anywhere else is reported as not
        /// installed.
        /// </summary>
        public override bool IsInstalled()
        {
            string ffExe = ProcessName;

            string filePath32 = PathHelper.Combine(KnownFolders.GetProgramFiles(), @"Mozilla Firefox\", ffExe);
            if (File.Exists(filePath32))
                return true;

            if (!Platform.Is64BitOS)
                return false;

            string filePath64 = PathHelper.Combine(KnownFolders.GetProgramFilesx86(), @"Mozilla Firefox\", ffExe);
            return File.Exists(filePath64);
        }

        public override void TryGetHistory()
        {
            List<string> history = new List<string>();

            foreach (string firefoxSQLiteFile in this.HistorySQLiteFiles)
            {
                // Only rows with a positive visit_count are read. HistoryInfo.FromSqlString takes
                // the text after the last comma of each entry as the count, so url stays first and
                // visit_count last.
                List<string> entries = GetColumnEntriesInSQLite3Table(firefoxSQLiteFile, "moz_places", new string[2] { "url", "visit_count" }, "where visit_count > 0");
                history.AddRange(entries);
            }

            History = HistoryInfo.FromSqlString(history);
        }

        public override void TryGetCookies()
        {
            List<string> cookies = new List<string>();

            //first do SQLITE3 protocol
            foreach (string firefoxSQLiteFile in CookieSQLiteFiles)
            {
                // These are the same three columns that RemoveCookie passes to GenerateRemoveSql,
                // so the two lists must stay in step.
                List<string> entries = GetColumnEntriesInSQLite3Table(firefoxSQLiteFile, "moz_cookies", new string[3] { "host", "lastAccessed", "name" }, string.Empty);
                cookies.AddRange(entries);
            }

            // Cookies is replaced here, before the storage folders are added to it. The path given
            // is the cookies.sqlite of the one roaming profile chosen by name, even when rows came
            // from several profiles.
            this.Cookies = CookieInfo.FromSqlString(WebBrowser, Path.Combine(this.GetFirefoxUserDataRoamingPath(), "cookies.sqlite"), cookies);

            //cookies may also be stored as folders
            try
            {
                string pathStorage = Path.Combine(this.GetFirefoxUserDataRoamingPath(), "storage\\default");
                // Each folder under storage\default of that profile becomes a folder-type cookie.
                // Its name and host are the second '+'-separated part of the GetFirstName result.
                // A name with no '+' throws at name[1]; the inner catch logs it and moves on to
                // the next folder.
                foreach (string dir in Directory.EnumerateDirectories(pathStorage))
                {
                    try
                    {

                        string[] name = StringEx.GetFirstName(dir).Split('+');
                        if (name.Length == 0)
                        {
                            continue;
                        }
                        string daName = name[1];//the name

                        Cookies.Add(new CookieInfo() { Name = daName, Host = daName, FilePath = Path.GetFullPath(dir), CookieType = CookieStorage.Folders, Browser = WebBrowser, Exists = true, Path = Path.GetFullPath(dir) });
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e);

                    }


                }

                // Runs only when the storage folder could be listed. If that folder is missing,
                // the exception skips this call, so RemoveSpecialCookiesFromList is not applied to
                // the SQLite cookies either.
                RemoveSpecialCookiesFromList(Cookies);
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e); ;
            }

        }

        public override void TryGetCachedItems()
        {
            // Reset first, so a failed lookup leaves an empty list rather than the previous one.
            CachedItems = new List<string>();

            // Adds only the files directly inside the folder, not those in subfolders. A missing
            // folder is logged at info level and skipped.
            void addFiles(string folder) 
            {
                if (!Directory.Exists(folder))
                { 
                    Log.Info(LogCat, "Cache folder " + folder + " not found");
                    return;
                }

                foreach (string file in Directory.EnumerateFiles(folder))
                {
                    CachedItems.Add(file);
                }
            }

            try
            {
                // A true result with a null path makes Path.Combine throw, which the catch
                // below logs.
                if (this.GetFirefoxLocalAppDataPath(out string pathPrefix))
                {
                    // If a later call throws, the files already added from the earlier folders
                    // stay in CachedItems.
                    addFiles(Path.Combine(pathPrefix, "cache2\\entries"));

                    addFiles(Path.Combine(pathPrefix, "cache2\\doomed"));

                    addFiles(Path.Combine(pathPrefix, "startupCache"));

                    addFiles(Path.Combine(pathPrefix, "thumbnails"));
                }
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        public override void TryGetDownloadedItems()
        {
            DownloadedItems = new List<string>();

            List<string> searchResults = new List<string>();
            List<string> entries = new List<string>();

            //search the DB files:
            foreach (string firefoxSQLiteFile in this.HistorySQLiteFiles)
            {
                // Every content value of moz_annos is read, from every profile database.
                entries = GetColumnEntriesInSQLite3Table(firefoxSQLiteFile, "moz_annos", new string[1] { "content" });
                searchResults.AddRange(entries);
            }
            this.DownloadedItems = searchResults.Where(i => i.StartsWith("file://")).Select(s => new Uri(s).LocalPath).ToList();

            //now get the IDs (first part of moz_places)
            DownloadedItemsPlacesIds = new List<string>();
            searchResults.Clear();
            foreach (string firefoxSQLiteFile in this.HistorySQLiteFiles)
            {
                entries = GetColumnEntriesInSQLite3Table(firefoxSQLiteFile, "moz_annos", new string[1] { "place_id" });
                searchResults.AddRange(entries);
            }
            DownloadedItemsPlacesIds = searchResults.Distinct().ToList();
        }

        public override void TryGetLogons()
        {
            Logins = new List<WebsiteLoginInfo>();

            foreach (var profile in _profiles) 
            {
            
                var passwFilePath = Path.Combine(profile, "logins.json");

                try
                {
                    if (File.Exists(passwFilePath))
                    {
                        // A missing logins or hostname property throws. The catch logs it and
                        // moves on to the next profile, keeping the sites already added from this
                        // one.
                        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(passwFilePath)))//begins
                        {
                            //Rootelement is a JSON Object in this case.
                            var logins = doc.RootElement.GetProperty("logins");

                            foreach (var login in logins.EnumerateArray())
                            {
                                // Only the hostname of each saved login is kept, and the username
                                // is left empty.
                                var site = login.GetProperty("hostname").GetString();
                                if (!String.IsNullOrWhiteSpace(site))
                                {
                                    Logins.Add(new WebsiteLoginInfo() { Website = WebsiteLoginInfo.CleanUrl(site), Username = String.Empty });
                                }
                            }//end for
                        }//end browser doc
                    }//end if file exists
                }//end try
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }

            }

        }

        public override void ClearHistory()
        {
            string sqlCommand = "DELETE FROM moz_bookmarks where type=1;delete from moz_historyvisits;delete from moz_inputhistory;delete from moz_places;";

            try
            {
                // The four statements run as one command text on each places.sqlite. The try wraps
                // the whole loop, so a failure on one database skips the profiles after it.
                foreach (string firefoxSQLiteFile in HistorySQLiteFiles)
                {
                    this.ExecuteNonQuerySqlite3(firefoxSQLiteFile, sqlCommand, true);
                }
            }
            catch
            {
                Log.Error("Error reading from Firefox local SQLITE DB when clearing history");
            }
        }

        public override void ClearCookies()
        {
            // Goes from the last index down, so that if RemoveCookie drops an entry from Cookies,
            // the indexes still to visit are unchanged.
            for (int i = Cookies.Count - 1; i >= 0; --i)
                RemoveCookie(Cookies[i]);
        }

        public override void ClearCachedItems()
        {
            // Each path is tried on its own, so one failure doesn't stop the rest. CachedItems is
            // not cleared afterwards and still lists the deleted files until TryGetCachedItems
            // runs again.
            foreach (string path in CachedItems)
            {
                try
                { 
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
            }
        }

        public override void ClearDownloadedItems()
        {
            // The @index parameter is bound to each place id in the loop below; unbound here the
            // statement is refused, and that is only logged.
            string sqlCommandDelHistory = "DELETE FROM moz_places where id = @index;";
            foreach (string firefoxSQLiteFile in HistorySQLiteFiles)
            {
                this.ExecuteNonQuerySqlite3(firefoxSQLiteFile, sqlCommandDelHistory, false);
            }

            // Each stored place id is bound to @index and deleted from every profile's
            // places.sqlite. Any failure is logged once and ends the loop, leaving the later ids
            // in place.
            foreach (string placeID in this.DownloadedItemsPlacesIds)
            {
                try
                {
                    foreach (string firefoxSQLiteFile in HistorySQLiteFiles)
                    {
                        this.ExecuteSQLite3(firefoxSQLiteFile, (connection) =>
                        {
                            using (SQLiteCommand command = new SQLiteCommand(sqlCommandDelHistory, connection))
                            {
                                command.Parameters.Add(new SQLiteParameter("@index", placeID));
                                command.ExecuteNonQuery();
                            }
                        }, true);
                    }
                }
                catch
                {
                    Log.Error("Error reading from Firefox local SQLITE DB when clearing downloaded items");
                    break;
                }
            }

            foreach (var downloadedFile in this.DownloadedItems)
            {
                // Quotes are doubled because the file name is spliced into SQL literals; the name
                // is URL-encoded again, as the stored URLs have it.
                var fileName = PathHelper.GetFileName(new Uri(downloadedFile).AbsoluteUri).Replace("'", "''");
                // LIKE expands the '%' to any folder. The third statement removes visits whose
                // place no longer exists.
                string sqlCommandDelPlaces = "DELETE FROM moz_places WHERE url LIKE 'file://%/"+fileName+"';DELETE FROM moz_annos WHERE content LIKE 'file://%/"+fileName+"';delete from moz_historyvisits WHERE place_id not in (SELECT id from moz_places);";
                try
                {
                    foreach (string firefoxSQLiteFile in HistorySQLiteFiles)
                    {
                        this.ExecuteNonQuerySqlite3(firefoxSQLiteFile, sqlCommandDelPlaces, true);
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                    // Returning here skips the remaining downloaded files.
                    return;
                }
            }
        }

        /// <summary>
        /// Deletes logins.json in each profile, checking that it exists before each delete. There
        /// is no catch, so an IO or access error reaches the caller and leaves the later profiles
        /// untouched. Logins itself is not cleared.
        /// </summary>
        public override void ClearLogons()
        {           
            foreach (var profile in _profiles)
            {
                string[] loginsPaths = new string[2] { Path.Combine(profile, "logins.json"), Path.Combine(profile, "logins.json") };

                foreach (var path in loginsPaths)
                {

                
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                }
            }
        }


        public override string GetOriginalDownloadUrl(string downloadedFile)
        {
            string result = string.Empty;

            foreach (string firefoxSQLiteFile in HistorySQLiteFiles)
            {
                ExecuteSQLite3(firefoxSQLiteFile, (connection) =>
                {
                    using (SQLiteCommand command = new SQLiteCommand(connection))
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = "select url from moz_places where url like @index";
                        string searchTerm = "file://" + downloadedFile.Replace('\\', '/');
                        command.Parameters.Add(new SQLiteParameter("@index", searchTerm));

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {                            
                            // Only the first row is taken. The return only leaves the lambda.
                            if (reader.Read())
                            {
                               result = reader["url"].ToString();
                            }
                            return;
                        }
                    }

                }, false);

                // Stops at the first profile database with a match. If none matches, the empty
                // string is returned.
                if (!StringEx.IsNullOrEmpty(result)) break;
            }
            return result;
        }

        public override int RemoveCookie(CookieInfo cookie)
        {
            // A SQLite cookie is deleted from every profile's cookies.sqlite by the statement
            // GenerateRemoveSql builds from the host, lastAccessed and name columns. It leaves the
            // collection only when the summed counts are nonzero, and that sum is also the return
            // value.
            if (cookie.CookieType == CookieStorage.SQLite)
            {
                string sqlRemoveCookie = cookie.GenerateRemoveSql("moz_cookies", "host", "lastAccessed", "name");
                int removeCount = 0;
                foreach (string firefoxSQLiteFile in CookieSQLiteFiles)
                {
                    removeCount += this.ExecuteNonQuerySqlite3(firefoxSQLiteFile, sqlRemoveCookie, true);
                }

                if (removeCount != 0)
                {
                    this.RemoveCookieFromCollection(cookie);
                    return removeCount; //success
                }

                return 0;
            }
            


            if (cookie.CookieType == CookieStorage.Folders)
            {
                try
                {
                    // GetAttributes throws when the path no longer exists; the catch logs it and 0
                    // is returned. Once the attributes are read without error, 1 is returned.
                    FileAttributes attributes = File.GetAttributes(cookie.FilePath);

                    if ((attributes & FileAttributes.Directory) > 0)
                    {
                        Directory.Delete(cookie.FilePath, true);
                        this.RemoveCookieFromCollection(cookie);
                    }
                    else if ((attributes & FileAttributes.Normal) > 0)
                    {
                        File.Delete(cookie.FilePath);
                        this.RemoveCookieFromCollection(cookie);
                    }

                    return 1;
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
            }


            // Storage types other than SQLite and folders give 0.
            return 0;
        }

        public override void TryGetCached3rdPartyExtendedData()
        {
            // InstalledExtensions is replaced, then each profile's addons.json adds to it, so an
            // add-on present in several profiles appears once per profile.
            InstalledExtensions = new List<Extension>();
            foreach (string profile in _profiles)
            {
                try
                {
                    string path = Path.Combine(profile, "addons.json");

                    if (File.Exists(path))
                    {

                        JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));//begins
                        var addons = doc.RootElement.GetProperty("addons");

                        foreach (var addon in addons.EnumerateArray())
                        {

                            try
                            {

                                string extensionID = addon.GetProperty("id").GetString();

                                string location = addon.GetProperty("location").GetString();

                                bool enabled = false;
                                try
                                {
                                    // A missing or non-boolean active value leaves the extension
                                    // marked disabled.
                                    enabled = addon.GetProperty("active").GetBoolean();
                                }
                                catch { }

                                // id, location, userPermissions.permissions and defaultLocale.name
                                // must all be present, or the inner catch skips this add-on
                                // without logging.
                                var permissions = addon.GetProperty("userPermissions");
                                var permList = new List<string>(); 
                                foreach (var permission in permissions.GetProperty("permissions").EnumerateArray()) 
                                {
                                    permList.Add(permission.GetString());

                                }

                                // DomainsAffected starts empty here; TryGetExtendedData fills it
                                // later.
                                InstalledExtensions.Add(new Extension()
                                {
                                    Name = addon.GetProperty("defaultLocale").GetProperty("name").GetString(),
                                    ID = extensionID,
                                    Enabled = enabled,
                                    Location = location,
                                    DomainsAffected = new List<string>()
                                });
                            } catch {
                                //If there are multiple profiles and the ext has been removed from one of em (which would be a pain, but possible), the file still exists so the JSON is still valid with the app considered installed, but the profile doesnt have key, therefore fail
                            }

                        }//end for

                    }//end if file exists
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }

            }
        }

        public override void TryGetExtendedData()
        {
            try
            {
                // Needs InstalledExtensions from TryGetCached3rdPartyExtendedData, and reads
                // extensions.json of the one roaming profile chosen by name. A null root, or an
                // add-on without userPermissions.origins, throws; the catch logs it and the
                // remaining extensions are not updated.
                var addonsRoot = GetAddonsRootFromFile();
                foreach (Extension extension in base.InstalledExtensions)
                {
                    extension.DomainsAffected.Clear();
                    var addon = addonsRoot.FirstOrDefault(a => a["id"].ToString() == extension.ID);

                    if (addon == null)
                    {
                        continue;
                    }

                    var domainsObj = addon["userPermissions"]["origins"].ToString();
                    var domainsListRaw = System.Text.Json.JsonSerializer.Deserialize<List<string>>(domainsObj);//Note: there could be api keys embedded within the domain string. do not show those
                    var domainList = domainsListRaw.Select(s => s.Replace("*://", string.Empty).Replace("/*", string.Empty));
                    extension.DomainsAffected.AddRange(domainList);
                }
            }
            catch (Exception e)
            {
                Log.Exception(base.LogCat, e);
            }
        }

        /// <summary>
        /// Returns null if the file is absent or its addons value is not a JSON array. Malformed
        /// JSON throws from Parse.
        /// </summary>
        private Newtonsoft.Json.Linq.JArray GetAddonsRootFromFile()
        {
            string path = PathHelper.Combine(GetFirefoxUserDataRoamingPath(), "extensions.json");
            if (!File.Exists(path))
            {
                return null;
            }
            var jsonRoot = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path));
            return jsonRoot["addons"] as Newtonsoft.Json.Linq.JArray;

        }

        public override void InstallExtensionLegit(string extensionID)//e.g. ublock origin == {2662c600-542d-4e05-9a9b-c62b0994b3ec}
        {
            // The id is appended unescaped to the add-on listing page address and handed to Open.
            Open("https://addons.mozilla.org/en-US/firefox/addon/" + extensionID);
        }
    }
}
