/*
 * Defines a GET for identity-protection status and maps the reply onto nested flags. The top level
 * holds eligibility, country, enrollment, an unread alert count and an update interval in hours.
 * Below that sit a network-monitor block with one status per data kind, and a set of per-feature
 * blocks that each pair a status with an sso string. Fields absent from the JSON keep their
 * defaults: false, 0 or null.
 */
using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetExperianStatusRequest : AbstractRequest<BaseResponse<GetExperianStatusResponse>>
    {
        public override string Endpoint
        {
            get
            {
                return "v1/identity/identity-protection/status";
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

    public class GetExperianStatusResponse
    {
        [JsonProperty( "userEligible" )]
        public bool UserEligible { get; set; }

        [JsonProperty( "userCountry" )]
        public string UserCountry { get; set; }

        [JsonProperty( "enrollmentComplete")]
        public bool EnrollmentComplete { get; set; }

        [JsonProperty( "unreadAlerts" )]
        public int UnreadAlerts { get; set; }

        /// <summary>
        /// Reads as 0 when the field is absent.
        /// </summary>
        [JsonProperty( "updateIntervalInHours" )]
        public int UpdateIntervalInHours { get; set; }

        /// <summary>
        /// Null when "netMonitor" is absent, so its flags can only be read after a null check.
        /// </summary>
        [JsonProperty( "netMonitor" )]
        public NetMonitorResponse NetMonitor { get; set; }

        /// <summary>
        /// This and every feature below share GenericFeatureStatus, so one status-and-sso shape
        /// covers court records, social networks, credit, wallet, insurance and child monitoring.
        /// </summary>
        [JsonProperty( "courtRecords" )]
        public GenericFeatureStatus CourtRecords { get; set; }
        
        [JsonProperty( "socialSecurityScan" )]
        public GenericFeatureStatus SocialSecurityScan { get; set; }

        [JsonProperty( "facebook" )]
        public GenericFeatureStatus Facebook { get; set; }

        [JsonProperty( "twitter" )]
        public GenericFeatureStatus Twitter { get; set; }

        [JsonProperty( "instagram" )]
        public GenericFeatureStatus Instagram { get; set; }

        [JsonProperty( "linkedin" )]
        public GenericFeatureStatus LinkedIn { get; set; }

        [JsonProperty( "creditMonitoring" )]
        public GenericFeatureStatus CreditMonitoring { get; set; }

        [JsonProperty( "lostWallet" )]
        public GenericFeatureStatus LostWallet { get; set; }

        [JsonProperty( "insurancePolicy" )]
        public GenericFeatureStatus InsurancePolicy { get; set; }

        [JsonProperty( "childWebMonitor" )]
        public GenericFeatureStatus ChildWebMonitor { get; set; }

        [JsonProperty( "childSsnMonitor" )]
        public GenericFeatureStatus ChildSsnMonitor { get; set; }

        [JsonProperty( "childSocialMonitor" )]
        public GenericFeatureStatus ChildSocialMonitor { get; set; }
    }

    /// <summary>
    /// Groups the monitored personal-data kinds as one boolean each, with a single sso string for
    /// the whole block rather than one per item.
    /// </summary>
    public class NetMonitorResponse
    {
        [JsonProperty( "emailAddressStatus" )]
        public bool EmailAddressStatus { get; set; }

        [JsonProperty( "phoneNumberStatus" )]
        public bool PhoneNumberStatus { get; set; }
        
        [JsonProperty( "driversLicenseStatus" )]
        public bool DriversLicenseStatus { get; set; }
        
        [JsonProperty( "passportStatus" )]
        public bool PassportStatus { get; set; }

        [JsonProperty( "bankAccountStatus" )]
        public bool BankAccountStatus { get; set; }

        [JsonProperty( "creditCardStatus" )]
        public bool CreditCardStatus { get; set; }

        [JsonProperty( "sso" )]
        public string SSO { get; set; }
    }

    /// <summary>
    /// Shared shape for a single feature: a status flag and that feature's own sso string.
    /// </summary>
    public class GenericFeatureStatus
    {
        [JsonProperty( "status" )]
        public bool Status { get; set; }

        [JsonProperty( "sso" )]
        public string SSO { get; set; }
    }
}
