/*
 * Registers a new account with a POST to account. The request type is exempt from credential
 * checks. After a successful response, the returned authToken and email become the sending
 * APIClient's credentials. Request logs hide the password and response logs hide authToken.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CyleRia.Api;
using CyleRia.Api.Requests;
using Utilizr;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class CreateAccountRequest : AbstractRequest<BaseResponse<CreateAccountResponse>>
    {
        public String name { get; set; }
        public String email { get; set; }
        public String password { get; set; }
        public String challengeToken { get; set; }
        public String language { get; set; }
        public String deviceName { get; set; }
        public Boolean requestTrial { get; set; }
        public Int32 requestTrialLength { get; set; }
        public AffiliateTracking affiliateTracking { get; set; }
        public String oemId { get; set; }
        /// <summary>
        /// If reading the machine name throws, the exception is swallowed and deviceName stays
        /// null.
        /// </summary>
        public CreateAccountRequest() {
            try {
                deviceName = Environment.MachineName;
            } catch (Exception) {
            }
        }
        public override String Endpoint {
            get {
                return "account";
            }
        }
        public override RequestMethod Method {
            get {
                return RequestMethod.POST;
            }
        }
        /// <summary>
        /// Expects an APIClient sender and a data.user block in the reply; either missing throws.
        /// The token is stored before the email check, so it is kept even when the reply has no
        /// email.
        /// </summary>
        protected override void PostProcessing(BaseResponse<CreateAccountResponse> response) {
            APIClient apiClient = (RestClient as APIClient);
            apiClient.Token = SecureStringEx.ToSecureString(response.Result.authToken);
            if (!StringEx.IsNullOrEmpty(response.data.user.email)) {
                apiClient.EmailAddress = response.data.user.email;
                return;
            }
            Utilizr.Logging.Log.Error("No email given in response from account endpoint", "");
        }
        /// <summary>
        /// Serializes this request into a dictionary, so only the logged copy has the password
        /// replaced.
        /// </summary>
        protected override Object GetObjectForRequestLogging() {
            Dictionary<String, Object> dictionary = JsonConvert.DeserializeObject<Dictionary<String, Object>>(JsonConvert.SerializeObject(this));
            dictionary["password"] = "[REDACTED]";
            return dictionary;
        }
        /// <summary>
        /// Overwrites authToken on the response object passed in before it is logged.
        /// </summary>
        protected override BaseResponse<CreateAccountResponse> GetObjectForResponseLogging(BaseResponse<CreateAccountResponse> response) {
            response.Result.authToken = "[REDACTED]";
            return response;
        }
    }

    public class CreateAccountResponse
    {
        public String result { get; set; }
        public String username { get; set; }
        public String authToken { get; set; }
    }
}
