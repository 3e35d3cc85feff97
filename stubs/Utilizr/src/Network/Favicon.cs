// Stand-in for Utilizr.Network.Favicon (the maker's favicon fetcher): the site's own /favicon.ico over HTTP, kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Utilizr.Info;

namespace Utilizr.Network
{
    public enum FavIcoSize
    {
        Size16 = 16,
        Size32 = 32,
        Size128 = 128,
    }

    public class Favicon
    {
        public string FilePath { get; set; }

        public FavIcoSize FavIcoSize { get; set; }

        /// <summary>
        /// The icon at the address's host, fetched once into the data folder. It stands for the first size asked,
        /// whatever its own; a site without one throws the request's WebException.
        /// </summary>
        public static List<Favicon> GetFavicons(string url, params FavIcoSize[] sizes)
        {
            var site = new Uri(url.Contains("://") ? url : "http://" + url);
            var path = Path.Combine(AppInfo.DataDirectory, "Favicons", site.Host + ".ico");
            if (!File.Exists(path))
            {
                var request = WebRequest.Create(new Uri(site, "/favicon.ico"));
                request.Timeout = 10000;
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var file = File.Create(path))
                        stream.CopyTo(file);
                }
            }
            return new List<Favicon> { new Favicon { FilePath = path, FavIcoSize = sizes[0] } };
        }
    }
}
