using System;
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
    }

    public struct STATURL
    {
        public string URL;
    }

    public class UrlHistoryClass : IUrlHistoryStg2
    {
        public object EnumUrls => throw new NotImplementedException();

        public int ClearHistory() => throw new NotImplementedException();
    }

    /// <summary>
    /// Reads every entry of a URL history enumeration.
    /// </summary>
    public class STATURLEnumerator
    {
        public STATURLEnumerator(IEnumSTATURL enumerator)
        {
        }

        public void GetUrlHistory(List<STATURL> urls) => throw new NotImplementedException();
    }
}
