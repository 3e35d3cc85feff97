/*
 * Holds one visited URL with an optional visit count, and parses text entries that end in ",count"
 * into such records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Utilizr.Extensions;
using Utilizr.Logging;

namespace SystemToolsWindows.WebData.Implementation
{
    [DebuggerDisplay("Url={Url}, VisitCount={VisitCount}")]
    public class HistoryInfo
    {
        public string Url { get; set; }
        public int? VisitCount { get; set; }

        internal static List<HistoryInfo> FromSqlString(List<string> entries)
        {
            List<HistoryInfo> list = new List<HistoryInfo>();
            foreach (string entry in entries)
            {
                try
                {
                    int lastIndex = entry.LastIndexOf(',');
                    list.Add(new HistoryInfo()
                    {

                        Url = entry.Substring(0, lastIndex),
                        VisitCount = Convert.ToInt32(entry.Substring(lastIndex + 1, entry.Length - lastIndex - 1)),
                    });
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            }

            return list;
        }

    }
}
