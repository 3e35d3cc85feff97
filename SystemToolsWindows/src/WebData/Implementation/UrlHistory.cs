// Internet Explorer's URL history COM types; UrlHistoryClass stands in for the Windows COM host, which is not here.
using System.Collections.Generic;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// Internet Explorer's URL history store (a Windows COM host).
    /// </summary>
    public interface IUrlHistoryStg2
    {
        object EnumUrls { get; }

        int ClearHistory();
    }

    public interface IEnumSTATURL
    {
        /// <summary>
        /// Fills the next entry; 0 (S_OK) while there was one.
        /// </summary>
        int Next(int celt, ref STATURL rgelt, out int pceltFetched);
    }

    public struct STATURL
    {
        public string URL;
    }

    /// <summary>
    /// Stand-in for the Windows COM host: there is no Internet Explorer here, so its history holds no pages and
    /// clearing it succeeds.
    /// </summary>
    public class UrlHistoryClass : IUrlHistoryStg2, IEnumSTATURL
    {
        public object EnumUrls => this;

        public int ClearHistory() => 0;

        public int Next(int celt, ref STATURL rgelt, out int pceltFetched)
        {
            pceltFetched = 0;
            return 1;
        }
    }

    /// <summary>
    /// Reads every entry of a URL history enumeration.
    /// </summary>
    public class STATURLEnumerator
    {
        private readonly IEnumSTATURL _enumerator;

        public STATURLEnumerator(IEnumSTATURL enumerator)
        {
            _enumerator = enumerator;
        }

        public void GetUrlHistory(List<STATURL> urls)
        {
            var url = new STATURL();
            while (_enumerator.Next(1, ref url, out var fetched) == 0 && fetched == 1)
                urls.Add(url);
        }
    }
}
