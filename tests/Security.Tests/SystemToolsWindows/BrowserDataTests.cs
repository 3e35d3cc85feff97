using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using SystemToolsWindows.WebData;
using SystemToolsWindows.WebData.Implementation;
using Utilizr.Async;
using Xunit;

namespace Security.Tests.SystemToolsWindows
{
    public class BrowserDataTests
    {
        private const string Sid = "S-1-5-21-1003";

        /// <summary>
        /// Runs the statements on the database (created when missing) and gives the first row's "v" column.
        /// </summary>
        private static object Sql(string path, string sql)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                    return reader.Read() ? reader["v"] : null;
            }
        }

        private static void Put(string path, string text = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// Lays out under root the data of each browser as it keeps it (Chrome, Edge, Firefox, Internet Explorer's cookie
        /// files) for the user Sid; gives Firefox's places database.
        /// </summary>
        private static string LayOut(string root)
        {
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(root, "PF"));
            Directory.CreateDirectory(Path.Combine(root, "PF/Google/Chrome"));
            Directory.CreateDirectory(Path.Combine(root, "PF/Microsoft/Edge/Application"));
            Put(Path.Combine(root, "PF/Mozilla Firefox/Firefox.exe"));
            Put(Path.Combine(root, "PF/Internet Explorer/iexplore.exe"));
            using (var key = Registry.Users.CreateSubKey(Sid + @"\" + StartupProgramsTests.ShellFolders))
            {
                key.SetValue("Local AppData", Path.Combine(root, "Local"));
                key.SetValue("AppData", Path.Combine(root, "Roaming"));
            }
            using (var key = Registry.LocalMachine.CreateSubKey(StartupProgramsTests.ShellFolders))
                key.SetValue("Common AppData", Path.Combine(root, "ProgramData"));

            foreach (var (dir, visits, logins, download, cache) in new[]
            {
                ("Local/Google/Chrome/User Data/Default", "visit_count, last_visit_time", "signon_realm", "current_path", "Cache"),
                ("Local/Microsoft/Edge/User Data/Default", "visit_count, last_visit_time", "origin_url", "target_path", "Cache/Cache_Data"),
            })
            {
                var profile = Path.Combine(root, dir);
                Sql(Path.Combine(profile, "History"), $"CREATE TABLE urls(url, {visits}); INSERT INTO urls VALUES ('https://a.example/', 3, 13300000000000000), ('https://b.example/', 1, 13300000000000001);" +
                                                      $"CREATE TABLE downloads({download}, url); INSERT INTO downloads VALUES ('/dl/a.zip', 'https://a.example/a.zip');");
                Sql(Path.Combine(profile, "Network/Cookies"), $"CREATE TABLE cookies(host_key, name, {(dir.Contains("Edge") ? "last_access_utc" : "path")}); INSERT INTO cookies VALUES ('.a.example', 'id', '/'), ('.b.example', 'sid', '/');");
                Sql(Path.Combine(profile, "Login Data"), $"CREATE TABLE logins({logins}, username_value); INSERT INTO logins VALUES ('https://a.example/', 'ann');");
                Put(Path.Combine(profile, cache, "f_000001"));
                Put(Path.Combine(profile, "GPUCache/data_0"));
            }
            Put(Path.Combine(root, "Local/Google/Chrome/User Data/Default/Preferences"), "{\"extensions\":{\"settings\":{\"blockerid\":{\"disable_reasons\":0,\"manifest\":{\"name\":\"Blocker\"}}}}}");

            var firefox = Path.Combine(root, "Roaming/Mozilla/Firefox/Profiles/p.default");
            Put(Path.Combine(root, "Roaming/Mozilla/Firefox/profiles.ini"), "[Profile0]\nName=default\nIsRelative=1\nPath=Profiles/p.default\n\n");
            var places = Path.Combine(firefox, "places.sqlite");
            Sql(places, "CREATE TABLE moz_places(id INTEGER PRIMARY KEY, url, visit_count); INSERT INTO moz_places VALUES (1, 'https://a.example/', 2), (2, 'https://marked.example/', 1), (3, 'file:///dl/setup.zip', 0);" +
                        "CREATE TABLE moz_annos(place_id, content); INSERT INTO moz_annos VALUES (3, 'file:///dl/setup.zip');" +
                        "CREATE TABLE moz_bookmarks(id, type, fk); INSERT INTO moz_bookmarks VALUES (1, 1, 2);" +
                        "CREATE TABLE moz_historyvisits(place_id); CREATE TABLE moz_inputhistory(place_id);");
            Sql(Path.Combine(firefox, "cookies.sqlite"), "CREATE TABLE moz_cookies(host, lastAccessed INTEGER, name); INSERT INTO moz_cookies VALUES ('.a.example', 1600000000, 'id');");
            Directory.CreateDirectory(Path.Combine(firefox, "storage/default/https+++site.example"));
            Put(Path.Combine(firefox, "logins.json"), "{\"logins\":[{\"hostname\":\"https://a.example\"}]}");
            Put(Path.Combine(firefox, "addons.json"), "{\"addons\":[{\"id\":\"blocker@x\",\"location\":\"app-profile\",\"active\":true,\"userPermissions\":{\"permissions\":[]},\"defaultLocale\":{\"name\":\"Blocker\"}}]}");
            Put(Path.Combine(root, "Local/Mozilla/Firefox/Profiles/p.default/cache2/entries/c1"));
            Put(Path.Combine(root, "ProgramData/Microsoft/Windows/INetCookies/ann@site.txt"), "id\n1\nsite.example/\n");
            return places;
        }

        [Fact]
        public void ScanAsync_CountsEachBrowsersData_ClearSelected_RemovesExactlyTheSelectedCategories()
        {
            TestEnvironment.CleanSlate();
            var places = LayOut(TestEnvironment.NewFolder("browsers"));
            var browsers = WebDataManagement.Create(Sid).Browsers;
            var manager = new BrowserManagement();
            List<BrowserManagerItem> items = null;
            var done = new ManualResetEvent(false);
            manager.ScanFinished += r => { items = AsyncHelper<List<BrowserManagerItem>>.EndExecute(r); done.Set(); };
            manager.ClearFinished += () => done.Set();
            string Counts() => string.Join("; ", browsers.Select(b => $"{b.WebBrowser} {b.HistoryCount} {b.CookieCount} {b.CachedItemsCount} {b.LoginCount} {b.DownloadedItemsCount}"));

            manager.ScanAsync(browsers);
            Assert.True(done.WaitOne(60000));
            Assert.Equal("Chrome 0 2 2 1 1; Firefox 2 2 1 1 1; InternetExplorer 0 1   ; Edge 2 2 2 1 1", Counts());
            Assert.True(browsers[0].HasExtensionInstalledByID("blockerid", out var enabled) == true && enabled == true);
            Assert.True(browsers[0].HasExtensionInstalledByName("Blocker", out enabled) == true && enabled == true);
            Assert.False(browsers[0].HasExtensionInstalledByID("otherid", out _));
            Assert.True(browsers[1].HasExtensionInstalledByID("blocker@x", out enabled) == true && enabled == true);

            items[0].Cache.IsPendingDelete = false;
            items[1].Cookies.IsPendingDelete = false;
            items[3].Logins.IsPendingDelete = true;
            done.Reset();
            manager.ClearSelected(items, skipSavedLoginCheck: true);
            Assert.True(done.WaitOne(60000));
            Assert.Equal("Chrome 0 0 2 1 0; Firefox 0 2 0 1 0; InternetExplorer 0 0   ; Edge 0 0 0 0 0", Counts());
            Assert.Equal(0L, Sql(places, "SELECT count(*) AS v FROM moz_bookmarks"));

            // A download kept in history: its place is the source URL, its file's URL is encoded.
            Sql(places, "INSERT INTO moz_places VALUES (4, 'https://dl.example/my%20setup.zip', 1); INSERT INTO moz_annos VALUES (4, 'file:///dl/my%20setup.zip');");
            browsers[1].TryGetDownloadedItems();
            Assert.Equal("/dl/my setup.zip", Assert.Single(browsers[1].DownloadedItems));
            browsers[1].ClearDownloadedItems();
            Assert.Equal(0L, Sql(places, "SELECT count(*) AS v FROM moz_places"));
            Assert.Equal(0L, Sql(places, "SELECT count(*) AS v FROM moz_annos"));
        }
    }
}
