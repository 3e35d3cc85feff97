/*
 * Describes the licence lookup, a GET to /v1/license, and reads its JSON reply into
 * LicenceResponse. The query string carries device, version, install date, traffic group, time
 * zone and push notification fields. The constructor fills only the device id, version and time
 * zone, so the other fields stay null unless the caller sets them. Building the query is handed to
 * VpnApiClient.AddQueryParameters, which is given the request itself.
 */
using System;
using Utilizr.Rest;

namespace CyleRia.Api.DalrotiaVpn.Requests
{
    public class LicenceRequest : AbstractVpnRequest<LicenceResponse>
    {
        public override string Endpoint => @"/v1/license";
        public override RequestMethod Method => RequestMethod.Get;

        [UriQueryParameter(ParameterName = "device_id")]
        public string DeviceId { get; set; }

        [UriQueryParameter(ParameterName = "version")]
        public string Version { get; set; }

        [UriQueryParameter(ParameterName = "install_date")]
        public string InstallDate { get; set; }

        [UriQueryParameter(ParameterName = "tlg")]
        public string TrafficLimitGroup { get; set; }

        [UriQueryParameter(ParameterName = "tz")]
        public string TimeZone { get; set; }

        [UriQueryParameter(ParameterName = "pn_token")]
        public string PushNotificationToken { get; set; }

        [UriQueryParameter(ParameterName = "pn_type")]
        public string PushNotificationType { get; set; }

        [UriQueryParameter(ParameterName = "lang")]
        public string PushNotificationLanguage { get; set; }

        public LicenceRequest(string deviceId, Version version)
        {
            DeviceId = deviceId;
            Version = version.ToString();

            // BaseUtcOffset leaves out daylight saving. Hours carries the sign and Minutes is made
            // positive, so an offset of -5:30 gives Hours -5 and Minutes -30 and is formatted as
            // "-5:30". An offset of +1:00 gives "1:00", with no plus sign.
            var timezone = TimeZoneInfo.Local;
            var timezoneMins = Math.Abs(timezone.BaseUtcOffset.Minutes);
            var timezoneHours = (int)timezone.BaseUtcOffset.Hours;
            TimeZone = string.Format("{0}:{1:00}", timezoneHours, timezoneMins);
        }

        protected override string ApplyRequestSpecificQueryParameters(string fullUrl)
        {
            return VpnApiClient.AddQueryParameters(this, fullUrl);
        }
    }

    /// <summary>
    /// Reply to the licence request. Newtonsoft leaves unset properties at their defaults, so
    /// numeric and boolean fields stay 0 or false when the JSON omits them.
    /// </summary>
    public class LicenceResponse
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "traffic_limit")]
        public long TrafficLimit { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "traffic_limit_by")]
        public string TrafficLimitBy { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "traffic_limit_interval")]
        public string TrafficLimitInterval { get; set; }

        [Newtonsoft.Json.JsonProperty("traffic_limit_interval_end")]
        public string TrafficLimitIntervalEnd { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "expiration_date")]
        public DateTime ExpirationDate { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "subscription")]
        public bool Subscription { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "subscription_type")]
        public string SubscriptionType { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "grace_period")]
        public int GracePeriod { get; set; }
    }
}
