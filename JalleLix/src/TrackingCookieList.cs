/*
 * Gives this partial class a public parameterless constructor that does no work.
 */
using Newtonsoft.Json;
using SystemToolsWindows;

namespace JalleLix
{
    public partial class TrackingCookieList
    {
        public TrackingCookieList()
        {
        }
    }
}
