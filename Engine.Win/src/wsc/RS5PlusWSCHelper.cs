using SCAPISharp;
using Utilizr.Logging;

namespace Engine.Win.wsc
{
    /// <summary>
    /// Order as SCAPI_PRODUCT_STATE.
    /// </summary>
    public enum WscHelperState
    {
        On,
        Off
    }

    /// <summary>
    /// The product's state in Windows Security Center, set through its antimalware-service interface (Windows 10 RS5
    /// and later) by SCAPISharp's Scapi.
    /// </summary>
    public class RS5PlusWSCHelper
    {
        private const string LogCat = "wsc";

        private readonly Scapi _scapi = new Scapi();

        /// <param name="logAms">Whether Security Center's own log lines go to the log.</param>
        public RS5PlusWSCHelper(bool logAms)
        {
            if (logAms)
                _scapi.AmsLogEvent += (s, e) => Log.Info(LogCat, $"AMS {e.LogLevel}: {e.Message}");
        }

        public void SetProductState(WscHelperState state, bool upToDate)
        {
            _scapi.AmsWscUpdateStatus((SCAPI_PRODUCT_STATE)state, upToDate);
        }
    }
}
