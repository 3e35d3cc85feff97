/*
 * Keeps a table of allowed extension origins for each manifest file and checks manifests on disk
 * against it. SetOriginsForBuildTime records a manifest's current list under its bare file name,
 * and CheckNoExtraExtensions later rereads manifests and fails if any entry is not in that record,
 * so the recording call must come first for every file checked. The table lives on the shared
 * Instance, which loads from the application directory, and its serialize and deserialize steps
 * return the text unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;
using System.IO;
using Utilizr.Logging;

namespace PasswordExtension
{
    public class ManifestCheck : Loadable<ManifestCheck>
    {
        public static void SetOriginsForBuildTime(string manifestFilePath)
        {
            string manifestJson = File.ReadAllText(manifestFilePath);
            var loadedManifest = JsonConvert.DeserializeObject<ManifestInfo>(manifestJson);
            string fileName = Path.GetFileName(manifestFilePath);
            // Keyed by file name only, so a manifest with the same name in another folder replaces
            // the earlier entry.
            Instance.Allowed[fileName] = loadedManifest.GetAllowedExtensions();
        }

        public static bool CheckNoExtraExtensions(params string[] manifestPaths)
        {
            try
            {
                foreach (var manifestPath in manifestPaths)
                {
                    string currentJsonString = File.ReadAllText(manifestPath);
                    var loadedManifest = JsonConvert.DeserializeObject<ManifestInfo>(currentJsonString);
                    string fileName = Path.GetFileName(manifestPath);
                    // Only additions fail, so an origin dropped from the manifest still passes.
                    // For example, recorded [a, b] against current [a, c] returns false on c,
                    // while current [a] returns true.
                    foreach (var ext in loadedManifest.GetAllowedExtensions())
                    {
                        if (!Instance.Allowed[fileName].Contains(ext))
                        {
                            Log.Warning("[SECURITY] Manifest has unexpectedly added origin: " + ext + ". Failing check-no-extra-extensions verification to return interop connection.");
                            return false;
                        }
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                // A file with no recorded entry throws a missing-key error, and a null or
                // origin-less manifest throws as well; each case lands here and yields false. An
                // empty path list skips the loop and returns true.
                Log.Exception(ex, "Error while verifying extension manifest (IsConnectionAllowed). Failing check-no-extra-extensions verification to return interop connection.");
                return false;
            }
        }

        public Dictionary<string, string[]> Allowed { get; set; }
        public static string FileName { get; } = @"extension_manfiest.json";

        public override string EmbeddedResourceName
        {
            get { return @"PasswordExtension.Win.Data.extension_manfiest.json"; }
        }

        public ManifestCheck()
            : base()
        {
            Allowed = new Dictionary<string, string[]>();
        }

        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return System.IO.Path.Combine(AppInfo.AppDirectory, FileName);
        }
    }
}
