/*
 * Defines a POST that sends a token. On reply, it checks that the returned API token and user
 * email are present, then stores them on the shared API client so later requests through it carry
 * the new credentials. Before the response is logged, its token is replaced by a constant.
 */
using System;
using Newtonsoft.Json;
using CyleRia.Api.Constants;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetAuthTokenRequest : AbstractRequest<BaseResponse<AuthTokenResponse>>
    {
        public override string Endpoint
        {
            get
            {
                return "v1/device/auth-token";
            }
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.POST;
            }
        }

        [JsonProperty("token")]
        public string Token { get; set; }

        protected override void PostProcessing( BaseResponse<AuthTokenResponse> response )
        {
            // Both checks run before the client is touched. A missing token or email therefore
            // throws ArgumentNullException and leaves the client's existing Token and EmailAddress
            // unchanged.
            if ( StringEx.IsNullOrEmpty( response.Result.ApiToken ) )
            {
                Log.Error( CyleRia.Api.Constants.ApiStrings.ErrorInAuthenticate , CyleRia.Api.Constants.ApiStrings.EmptyApiToken ); 
                throw new ArgumentNullException( CyleRia.Api.Constants.ApiStrings.ApiTokenArgument );
            }

            if ( StringEx.IsNullOrEmpty( response.data.user.email ) )
            {
                Log.Error( CyleRia.Api.Constants.ApiStrings.ErrorInAuthenticate , CyleRia.Api.Constants.ApiStrings.EmptyEmailAddress ); 
                throw new ArgumentNullException( CyleRia.Api.Constants.ApiStrings.EmailAddressArgument );
            }

            Log.Info( CyleRia.Api.Constants.ApiStrings.SuccessfulAuthenticateForUser + CyleRia.Api.Constants.ApiStrings.EmailAddress );
            // The cast assumes RestClient is an APIClient; any other client type throws
            // InvalidCastException here.
            APIClient restClient = ( APIClient ) RestClient; 
            restClient.Token = response.Result.ApiToken.ToSecureString();
            restClient.EmailAddress = response.data.user.email;
        }

        protected override BaseResponse<AuthTokenResponse> GetObjectForResponseLogging(BaseResponse<AuthTokenResponse> response)
        {
            // This overwrites the token on the very response object passed in, so any code reading
            // that object afterwards sees the masked value.
            response.Result.ApiToken = CyleRia.Api.Constants.ApiStrings.SecureToken;
            return response;
        }
    }

    public class AuthTokenResponse
    {
        [JsonProperty("token")]
        public string ApiToken { get; set; }
    }
}
