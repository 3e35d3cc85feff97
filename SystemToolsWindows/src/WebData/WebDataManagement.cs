using System.Collections.Generic;
using System.Linq;
using SystemToolsWindows.WebData.Implementation;

namespace SystemToolsWindows.WebData
{
    /// <summary>
    /// The data of the browsers installed for one user.
    /// </summary>
    public class WebDataManagement
    {
        public List<AbstractWebData> Browsers { get; private set; }

        public static WebDataManagement Create(string userSID)
        {
            var all = new AbstractWebData[] { new ChromeData(userSID), new FirefoxData(userSID), new InternetExplorerData(userSID), new EdgeData(userSID) };
            // Every browser object is built before its IsInstalled check; those not installed are
            // dropped, so the list may be empty and keeps the array's order.
            return new WebDataManagement { Browsers = all.Where(b => b.IsInstalled()).ToList() };
        }
    }
}
