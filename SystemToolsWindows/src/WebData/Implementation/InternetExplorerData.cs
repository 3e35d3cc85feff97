/*
 * Reads and clears one user's history and cookies for a legacy browser, using the Windows URL
 * history COM interfaces, cookie text files and WinINet calls. The OS build decides the cookie
 * route. Before 10.0.16299, cookies are read from .txt files in the folders CookieFolders returns.
 * From that build on, TryGetCookies sets Cookies to null, and LoadWinINETCookiesOnUrls checks
 * given URLs one by one instead. RemoveCookie handles both routes. Logons, downloads, cache items
 * and extensions are unsupported and throw, and GetOriginalDownloadUrl returns null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.WebData.Implementation
{
    public class InternetExplorerData : AbstractWebData, ICookieProviderIWinINET
    {
        public override string ProcessName { get => "iexplore.exe"; }

        public override Browser WebBrowser { get => Browser.InternetExplorer; }

        public override CookieStorage CookieStorage
        {
            get
            {
                // Folder cookies before build 10.0.16299 and WinINET from that build on, as
                // decided by HasDepreicatedFolderCookies.
                if (!this.HasDepreicatedFolderCookies)
                    return CookieStorage.Folders;
                return CookieStorage.WinINET; //because the _default_ setting is 'Low' privacy / all allowed
            }
        }

        public override bool HasExtendedSupport { get => false; }

        protected override string UserChoiceRegistryValue { get => @"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"; }

        protected bool HasDepreicatedFolderCookies
        {
            get
            {
                //https://docs.microsoft.com/en-us/windows/win32/srd/whats-new-in-inetcookie-and-inetcookieex
                Version fromWin10_1709 = new Version(10, 0, 16299);//10.0.16299
                // Compares against 10.0.16299, so 10.0.19041 gives true and 6.1.7601 gives false.
                // Environment.OSVersion can report an older version to a process whose manifest
                // doesn't declare Windows 10 support, and that process then takes the folder
                // route.
                return Environment.OSVersion.Version >= fromWin10_1709;
            }
        }

        public InternetExplorerData(string userSID) : base(userSID)
        {
        }

        public override bool IsInstalled()
        {
            // On Windows 10 and later, this reports not installed without looking at the disk.
            // Otherwise the two program files folders are checked, the second only on a 64-bit
            // system.
            if (Platform.IsWin10AndHigher)
                return false; //they would get an error if trying to remove this in those setups

            string ext = @"Internet Explorer\";
            string ieExe = ProcessName;
            string filePath32 = PathHelper.Combine(KnownFolders.GetProgramFiles(), ext, ieExe);
            if (File.Exists(filePath32))
                return true;

            if (!Platform.Is64BitOS)
                return false;

            string filePath64 = PathHelper.Combine(KnownFolders.GetProgramFilesx86(), ext, ieExe);
            return File.Exists(filePath64);
        }

        /// <summary>
        /// On XP or lower, only the Cookies folder is returned, without checking that it exists.
        /// Later systems get whichever of the three folders exist, with exact duplicates removed.
        /// An exception returns the folders gathered so far.
        /// </summary>
        IEnumerable<string> CookieFolders()
        {
            List<string> folders_list = new List<string>();
            try
            {
                if (Platform.IsXPOrLower)
                {
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
                    folders_list.Add(path);
                    return folders_list;
                }
                //https://stackoverflow.com/a/14056301/1526031
                foreach (string folder in new string[3]
                {
                    GetExplorerShellFolder(ShellFolder.CommonAppData),
                    Environment.GetFolderPath(Environment.SpecialFolder.Cookies),
                    Environment.GetFolderPath(Environment.SpecialFolder.InternetCache)
                })
                {
                    if (Directory.Exists(folder))
                        folders_list.Add(folder);
                }

            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }

            return folders_list.Distinct();
        }

        public override void ClearHistory()
        {
            IUrlHistoryStg2 ihistory = (IUrlHistoryStg2)new UrlHistoryClass();
            try
            {
                HRESULT hr;
                // A nonzero HRESULT is only logged. Only NotImplementedException is caught here,
                // so any other COM error skips the manual delete below.
                if ((hr = (HRESULT)ihistory.ClearHistory()) != 0)
                    Log.Error(LogCat,"IUrlHistoryStg2.ClearHistory() returned HRESULT {0}", hr.ToString());
            }
            catch (NotImplementedException e)
            {
                Log.Exception(LogCat, e);
            }

            //IUrlHistoryStg2.ClearHistory() only works if the "Number of days to keep pages in History" is set > 0, else it clears nothing, so we must delete manually
            string pathToHistory = Environment.GetFolderPath(Environment.SpecialFolder.History);
            // Throws if the History folder is missing. A file that can't be deleted, in use or
            // access-protected, is logged and the loop goes on.
            foreach (string file in Directory.GetFiles(pathToHistory, "*.*", SearchOption.AllDirectories))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Log.Exception(LogCat, e);
                }

            }
        }

        public override void ClearCookies()
        {
            // Deletes the *.txt files of each existing folder from CookieFolders through
            // DeleteFilesWithSearchPattern; Cookies is left as it was.
            foreach (string dir in CookieFolders())
            {
                if (Directory.Exists(dir))
                {
                    DeleteFilesWithSearchPattern(dir, "*.txt", true);
                }
            }

        }

        public override void TryGetHistory()
        {
            try
            {
                // EnumUrls is cast to IEnumSTATURL, and STATURLEnumerator fills the list. Grouping
                // by URL keeps one entry per address, and VisitCount stays null because no count
                // is read. A failure is logged and History keeps its previous value.
                IEnumSTATURL iEnumSTATURL = (IEnumSTATURL)((IUrlHistoryStg2)new UrlHistoryClass()).EnumUrls;

                List<STATURL> urls = new List<STATURL>();
                STATURLEnumerator enumerator = new STATURLEnumerator(iEnumSTATURL);
                enumerator.GetUrlHistory(urls);

                History = urls.GroupBy(p => p.URL).Select(p => new HistoryInfo() { Url = p.Key, VisitCount = null }).ToList();
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }
        }

        /// <summary>
        /// These members throw, so callers must avoid them for this browser or catch the exception.
        /// </summary>
        public override void TryGetLogons()
        {
            throw new NotImplementedException();
        }

        public override void ClearLogons()
        {
            throw new NotImplementedException();
        }

        public override void TryGetDownloadedItems()
        {
            throw new NotImplementedException();
        }
        public override void ClearDownloadedItems()
        {
            throw new NotImplementedException();
        }

        public override void TryGetCookies()
        {
            try
            {
                // From build 10.0.16299 on, Cookies is null rather than empty, and cookies are
                // checked per URL through LoadWinINETCookiesOnUrls. An exception also leaves
                // Cookies null.
                if (this.HasDepreicatedFolderCookies)//this will return false on any non win10
                {
                    Cookies = null;
                    return;
                }

                this.GetCookiesViaFolders();
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
                this.Cookies = null;
            }
        }

        void GetCookiesViaFolders()
        {
            // Collects the .txt files of each folder; a folder that fails is logged and skipped.
            List<string> candidates = new List<string>();
            foreach (string dir in this.CookieFolders())
            {
                try
                {
                    if (!Directory.Exists(dir))
                    {
                        continue;//move on to the next path
                    }
                    candidates.AddRange(this.GetFilesWithSearchPattern(dir, "*.txt", true));
                }
                catch (Exception e)
                {
                    Log.Exception(LogCat, e);
                }
            }


            this.Cookies = new List<CookieInfo>();

            foreach (string cookie in candidates)
            {

                string hostname = null;
                string name = null;
                try
                {
                    // A file with more than two lines gives its first line as the name and its
                    // third as the host. For example, "id\nvalue\nexample.com/\n" gives name id
                    // and host example.com/. An unreadable or short file still becomes an entry,
                    // with the full file path as host and the file name without extension as name.
                    string[] lines = File.ReadAllText(cookie).Split('\n');
                    if (lines.Length > 2)
                    {
                        name = lines[0];
                        hostname = lines[2];
                    }

                }
                catch (Exception e)
                {
                    Log.Exception(LoggingLevel.Debug, LogCat, e);
                }

                if (hostname == null)
                {
                    hostname = cookie;
                }

                if (name == null)
                {
                    name = Path.GetFileNameWithoutExtension(cookie);
                }

                Cookies.Add(new CookieInfo() { Host = hostname, Name = name, Browser = WebBrowser, CookieType = CookieStorage.Folders, Exists = true, FilePath = cookie });
            }
        }

        public IEnumerable<CookieInfo> LoadWinINETCookiesOnUrls(IEnumerable<string> urls)
        {
            foreach (string url in urls)
            {
                string fullUrl = url.StartsWith("https://") ? url : "https://" + url;

                bool exists = false;
                int datasize = 0;
                // The first call passes no buffer, to learn the needed size. A failure with
                // NO_MORE_ITEMS means no cookie and is not logged; other errors are logged. In
                // both cases Exists stays false.
                if (!Win32.InternetGetCookieEx(fullUrl, null, null, ref datasize, Win32.INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))//happens when cookie doesnt exist
                {
                    Win32Exception e = new Win32Exception(Marshal.GetLastWin32Error());
                    if (e.NativeErrorCode != WindowsSystemErrorCodes.NO_MORE_ITEMS)
                    {
                        Log.Exception(LogCat, e);
                    }
                }
                else
                {
                    //solid, the value is there!
                    StringBuilder cookieData = new StringBuilder(datasize * 4);//helps accommodate data
                    if (Win32.InternetGetCookieEx(fullUrl, null, cookieData, ref datasize, Win32.INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
                    {
                        // Keys are upper-cased and trimmed; of a repeated key the first value is kept.
                        Dictionary<string, string> cookieDict = cookieData.ToString().Split(';').Select(x => x.Split('=')).GroupBy(x => x[0].Trim().ToUpperInvariant()).ToDictionary(g => g.Key, g => (g.First().Length > 1) ? g.First()[1].Trim() : string.Empty);

                        // Exists becomes true only when an EXPIRES value parses to a time after
                        // now. Without that key, or when parsing fails and sets the date to
                        // DateTime.MinValue, it stays false.
                        if (cookieDict.ContainsKey("EXPIRES"))
                        {
                            DateTime expries = DateTime.MaxValue;
                            DateTime.TryParse(cookieDict["EXPIRES"], out expries);
                            exists = expries > DateTime.UtcNow;
                        }
                    }
                }
                yield return new CookieInfo() { Exists = exists, Name = null, Host = url, Browser = this.WebBrowser, CookieType = CookieStorage.WinINET };
            }
        }

        public override int RemoveCookie(CookieInfo cookie)
        {
            try
            {
                // An exception from the delete is logged and 0 is returned. Otherwise the cookie
                // leaves the collection and 1 is returned.
                if (cookie.CookieType == CookieStorage.Folders)
                {
                    File.Delete(cookie.FilePath);
                    this.RemoveCookieFromCollection(cookie);

                    return 1;
                }
                else if (cookie.CookieType == CookieStorage.WinINET)
                {
                    // Setting an RFC1123 expiry one year in the past makes WinINET drop the
                    // cookie of the URL it was looked up by; a refused call removes nothing.
                    string expireDate = DateTime.UtcNow.AddYears(-1).ToString("R"); //"Wed, 07 Apr 2004 00:47:16 GMT";
                    string fullUrl = cookie.Host.StartsWith("https://") ? cookie.Host : "https://" + cookie.Host;
                    if (!Win32.InternetSetCookieEx(fullUrl, cookie.Name, "; expires=" + expireDate, Win32.INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
                        return 0;
                    this.RemoveCookieFromCollection(cookie);

                    return 1;//only success returns from here        
                }




            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e);
            }

            // Storage types other than folders and WinINET, and any exception, give 0.
            return 0;
        }

        public override bool? HasExtensionInstalledByName(string extensionName, out bool? isEnabled)
        {
            throw new NotSupportedException("Missing API for this browser");
        }

        public override bool? HasExtensionInstalledByID(string extensionID, out bool? isEnabled)
        {
            throw new NotSupportedException("Missing API for this browser");
        }

        public override void InstallExtensionLegit(string extensionID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns null, where the SQLite-based implementation returns an empty string when nothing
        /// is found, so callers must handle both.
        /// </summary>
        public override string GetOriginalDownloadUrl(string downloadedFile)
        {
            return null;
        }

        public override void TryGetCachedItems()
        {
            throw new NotImplementedException();
        }

        public override void ClearCachedItems()
        {
            throw new NotImplementedException();
        }
    }
}
