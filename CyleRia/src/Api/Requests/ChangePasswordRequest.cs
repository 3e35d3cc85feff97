/*
 * Changes the account password with a PATCH to account. This type is not on APIClient's exempt
 * list, so the token, email and hardware id must all be set. The reply carries a result string and
 * a message.
 */
using System;
using CyleRia.Api.Requests;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class ChangePasswordRequest : AbstractRequest<BaseResponse<ChangePasswordResponse>>
    {
        public String password { get; set; }
        public override String Endpoint {
            get {
                return "account";
            }
        }
        public override RequestMethod Method {
            get {
                return RequestMethod.PATCH;
            }
        }
    }

    public class ChangePasswordResponse
    {
        public String result { get; set; }
        public String message { get; set; }
    }
}
