using Newtonsoft.Json;
using CyleRia.Api.Constants;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    /// <summary>
    /// Fetches the split-test flags for the current user.
    /// </summary>
    public class GetSplitTestRequest : AbstractRequest<BaseResponse<SplitTestResponse>>
    {
        public override string Endpoint
        {
            get
            {
                return "v1/user/get-split-tests";
            }
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.GET;
            }
        } 
    }

    /// <summary>
    /// The initialisers are the defaults when a field is absent. Most flags default to true, while
    /// the two rate-us flags default to false.
    /// </summary>
    public class SplitTestResponse
    {
        /// <summary>
        /// To open browser after start cleaning or not
        /// </summary>
        [JsonProperty( "autoLaunchBrowserOnClean" )]
        public bool AutoLaunchBrowserOnClean { get; set; } = true;

        /// <summary>
        /// After Smart Scan colour for cleaned up circle
        /// </summary>
        [JsonProperty( "postSmartScanNotificationCircleColor" )]
        public string PostSmartScanNotificationCircleColor { get; set; } = ApiStrings.PostSmartScanColour;

        /// <summary>
        /// To show cookie tray during smart scan or not
        /// </summary>
        [JsonProperty( "showSmartScanProgressCookieTrayNotification" )]
        public bool ShowSmartScanProgressCookieTrayNotification { get; set; } = true;

        /// <summary>
        /// To show virus/malware tray during smart scan or not
        /// </summary>
        [JsonProperty( "showSmartScanProgressMalwareTrayNotification" )]
        public bool ShowSmartScanProgressMalwareTrayNotification { get; set; } = true;

        /// <summary>
        /// Defaults to true when the server does not send the flag.
        /// </summary>
        [JsonProperty( "showSharingLightbox" )]
        public bool ShowSharingLightbox { get; set; } = true;

        /// <summary>
        /// To show lightbox after smart scan or not
        /// </summary>
        [JsonProperty( "showPostSmartScanLightbox" )]
        public bool ShowPostSmartScanLightbox { get; set; } = true;

        /// <summary>
        /// Defaults to false, unlike the flags above.
        /// </summary>
        [JsonProperty( "showTrialUserRateUsLightbox" )]
        public bool ShowTrialUserRateUsLightbox { get; set; }

        /// <summary>
        /// Defaults to false, like the trial rate-us flag.
        /// </summary>
        [JsonProperty( "showVpnAddonRateUsLightbox" )]
        public bool ShowVpnAddonRateUsLightbox { get; set; }

        [JsonIgnore]
        public bool ShowVpnAddonRatingLightBox => ShowVpnAddonRateUsLightbox;
    }
}
