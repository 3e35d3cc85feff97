/*
 * Persisted user details that are loaded and saved through Loadable. Each string setter writes the
 * new value and caller info to the log. The email setter is private, so UpdateEmail is the route
 * for outside changes, and it also copies the address to ApiCredentials. The VPN location is
 * stored as one "lat,long" string and parsed on demand into numbers and a GeoCoordinate. The
 * serialize and deserialize hooks pass text through unchanged.
 */
using Newtonsoft.Json;
using CyleRia.Api;
using CyleRia.Api.Requests;
using System;
using System.Globalization;
using System.IO;
using Utilizr;
using Utilizr.Geo;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Util;

namespace CyleRia.User
{
    public class Details : Loadable<Details>
    {
        private const string LOG_CAT = "DETAILS_LOADABLE";

        #region String properties with logging
        private string _id;
        public string Id
        {
            get => _id;
            set
            {
                _id = value;
                // Logs every assignment, including null and assignments made during loading, so
                // changes to the id can be traced.
                Log.Info(LOG_CAT, Stack.CallerInfo(2, 8) + "Set value to: " + value);
            }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                Log.Info(LOG_CAT, Stack.CallerInfo(2, 8) + "Set value to: " + value);
            }
        }

        private string _emailAddress;
        /// <summary>
        /// The most recent email added to the details box. Plan email addresses are automatically added here.
        /// </summary>
        [JsonProperty]
        public string EmailAddress {
            get => _emailAddress;
            // Private, so code outside this class changes the email only through UpdateEmail. The
            // [JsonProperty] attribute still lets Json.NET set it when the file is loaded.
            private set
            {
                _emailAddress = value;
                Log.Info(LOG_CAT, Stack.CallerInfo(2, 8) + "Set value to: " + value);
            }
        }

        [JsonIgnore]
        public bool IsAutoSignupEmailAddress => 
            EmailAddress?.EndsWith(Account.AutoSignupEmailDomain, StringComparison.InvariantCultureIgnoreCase) ?? false;

        /// <summary>
        /// Unlike IsAutoSignupEmailAddress, this suffix check is case-sensitive, so an address
        /// ending in the domain written in upper case counts as valid here.
        /// </summary>
        [JsonIgnore]
        public bool HasValidEmail =>
            !string.IsNullOrEmpty(EmailAddress) && EmailAddress?.EndsWith(Account.AutoSignupEmailDomain) != true;

        #endregion

        /// <summary>
        /// Saves ApiCredentials only. This method does not save the Details instance itself.
        /// </summary>
        public static void UpdateEmail(string email)
        {
            Details.Instance.EmailAddress = email;
            ApiCredentials.Instance.BackupEmailAddress = email;
            ApiCredentials.SaveInstance();
        }

        #region VPN stuff
        /// <summary>
        /// The JSON name differs from the property name. The property can be renamed, but the
        /// attribute string must stay the same to keep reading existing files.
        /// </summary>
        [JsonProperty("VPNUsername")]
        public string VPNUsernameWindscribe { get; set; }

        [JsonProperty("VPNIkevUsername")]
        public string VPNIkevUsernameWindscribe { get; set; }
        #endregion

        public AffiliateTracking affiliateTracking { get; set; }

        public bool VpnAuthFailure { get; set; }

        [JsonProperty("VpnUserLatLong")]
        public string VpnUserLatLongWindscribe { get; set; }

        [JsonIgnore]
        public double? VpnUserLatitudeWindscribe
        {
            get
            {
                // The string must split into exactly two parts. For example, "51.5,-0.12" gives a
                // latitude of 51.5, while "51.5" or an empty string gives null.
                var latLongParts = VpnUserLatLongWindscribe?.Split(',');

                if (latLongParts == null || latLongParts.Length != 2)
                {
                    return null;
                }

                try
                {
                    // InvariantCulture makes "." the decimal separator whatever the machine locale
                    // is. Only a FormatException is turned into null here.
                    return Convert.ToDouble(latLongParts[0], CultureInfo.InvariantCulture);
                }
                catch (FormatException ex)
                {
                    Log.Exception(ex, "Unknown");
                    return null;
                }
            }
        }

        [JsonIgnore]
        public double? VpnUserLongitudeWindscribe
        {
            get
            {
                var latLongParts = VpnUserLatLongWindscribe?.Split(',');

                if (latLongParts == null || latLongParts.Length != 2)
                {
                    return null;
                }

                try
                {
                    // The second part is the longitude. The string is split again on every access
                    // because nothing is cached.
                    return Convert.ToDouble(latLongParts[1], CultureInfo.InvariantCulture);
                }
                catch (FormatException ex)
                {
                    Log.Exception(ex, "Unknown");
                    return null;
                }
            }
        }

        [JsonIgnore]
        public GeoCoordinate VpnUserLocation
        {
            get
            {
                try
                {
                    // Both parts must parse. Any exception thrown while building the coordinate is
                    // also turned into null by the catch below.
                    return VpnUserLongitudeWindscribe != null && VpnUserLatitudeWindscribe != null
                        ? new GeoCoordinate(VpnUserLatitudeWindscribe.Value, VpnUserLongitudeWindscribe.Value)
                        : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        protected override string CustomDeserializeStep(string source)
        {
            // Returns the text unchanged, so this step applies no transform.
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "DETAILS_FILE_PLACEHOLDER");
        }
    }
}
