/*
 * Holds one browser cookie as a host, name and path triple, plus the browser, storage type and the
 * file it was listed from, with data-contract serialization attributes. FromSqlString turns joined
 * column strings into instances, and GenerateRemoveSql builds a DELETE that matches the same
 * triple. Equals and GetHashCode let collections find a cookie again by value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;

namespace SystemToolsWindows.WebData.Implementation
{
    [Serializable]
    [DebuggerDisplay("Host={Host}, Name={Name}")]
    [DataContract]
    public class CookieInfo
    {
        /// <summary>
        /// Only FromSqlString sets this, always to true.
        /// </summary>
        [DataMember]
        public bool Exists { get; set; }
        [DataMember] public string Host { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Path { get; set; }
        [DataMember] public string FilePath { get; set; }
        [DataMember] public CookieStorage CookieType { get; set; }
        [DataMember] public Browser Browser { get; set; }

        /// <summary>
        /// Fetches a list of normalized cookies from a join string separated by ", ".
        /// </summary>
        /// <param name="cookies">(array) host_key, name, path</param>
        /// <returns>ChromiumCooky list</returns>
        internal static List<CookieInfo> FromSqlString(Browser webBrowser, string filePath, List<string> cookies)
        {
            List<CookieInfo> ccl = new List<CookieInfo>();

            foreach(string c in cookies)
            {
                try
                {
                    // For example, "a.com, sid, /" splits and trims to Host "a.com", Name "sid"
                    // and Path "/". A row with fewer than three parts throws on indexing and is
                    // skipped.
                    string[] tmp = c.Split(',');

                    ccl.Add(new CookieInfo()
                            {
                                Exists = true,
                                Host = tmp[0].Trim(),
                                Name = tmp[1].Trim(),
                                Path = tmp[2].Trim(),
                                Browser = webBrowser,
                                FilePath = filePath,
                                CookieType = CookieStorage.SQLite
                            });
                }
                catch(Exception e)
                {
                    // Only the bad row is lost; parsing continues with the next string.
                    Utilizr.Logging.Log.Exception(e, nameof(ChromeData));
                }
            }

            return ccl;
        }

        /// <summary>
        /// Generates a SQL query string to remove a cookie in a SQL file.
        /// </summary>
        /// <param name="table">Table</param>
        /// <param name="hostCol">Host column</param>
        /// <param name="nameCol">Name column</param>
        /// <param name="pathCol">Path column</param>
        /// <returns>returns a SQL command string</returns>
        internal string GenerateRemoveSql(string table, string hostCol, string nameCol, string pathCol)
        {
            // Only the three values are escaped; the table and column names are inserted as given.
            // For example, Name O'x becomes 'O''x' in the statement.
            return "DELETE FROM " + table + " WHERE " +
                   // Host
                   hostCol + " = '" + EscapeSqlLiteral(Host) + "' AND " +
                   // Name
                   nameCol + " = '" + EscapeSqlLiteral(Name) + "' AND " +
                   // Path
                   pathCol + " = '" + EscapeSqlLiteral(Path) + "'";
        }

        private static string EscapeSqlLiteral(string value)
        {
            // A null value stays null, and string concatenation turns it into an empty literal, so
            // the clause compares against ''.
            return value?.Replace("'", "''");
        }

        public override bool Equals(object obj)
        {
            CookieInfo ci = obj as CookieInfo;
            if(ci == null)
            {
                return false;
            }

            // CookieType and Exists are not part of equality.
            return (Browser == (ci).Browser) &&
                   Host == ci.Host &&
                   Name == ci.Name &&
                   Path == ci.Path &&
                   FilePath == ci.FilePath;
        }

        public override int GetHashCode()
        {
            // The hash is taken from the concatenated text of the fields.
            return $"{Host}{Name}{Path}{FilePath}{CookieType}{Browser}".GetHashCode();
        }

        public CookieInfo Clone()
        {
            // This is a shallow copy, but every property is a string or a value type, so changing
            // a property on the clone leaves the original unchanged.
            return (CookieInfo)this.MemberwiseClone();
        }
    }
}
