using System;
using System.Collections.Generic;
using SystemToolsWindows.WebData.Implementation;

namespace SystemToolsWindows.WebData
{
    /// <summary>
    /// The data of the browsers installed for one user.
    /// </summary>
    public class WebDataManagement
    {
        public List<AbstractWebData> Browsers { get; private set; }

        public static WebDataManagement Create(string userSID) => throw new NotImplementedException();
    }
}
