/*
 * Defines a GET for a push token from the ApiStrings endpoint. Before the response is logged, the
 * result's authToken is overwritten with an ApiStrings constant.
 */
using Newtonsoft.Json;
using CyleRia.Api.Constants;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetPushTokenRequest : AbstractRequest<BaseResponse<GetPushTokenResponse>>
    {
        public GetPushTokenRequest()
        {

        }

        public override string Endpoint
        {
            get
            {
                return ApiStrings.PushTokenEndpoint;
            }
        }
        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.GET;
            }
        }

        protected override BaseResponse<GetPushTokenResponse> GetObjectForResponseLogging( BaseResponse<GetPushTokenResponse> response )
        {
            // The overwrite is made on the response object passed in, so anything reading it
            // afterwards sees the replaced value.
            response.Result.authToken = CyleRia.Api.Constants.ApiStrings.EmailAddress;
            return response;
        }
    }
}
