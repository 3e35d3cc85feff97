using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class RecoverEmailRequest : AbstractRequest<BaseResponse<object>>
    {
        /// <summary>
        /// Sent without credentials, because APIClient lists this type as exempt.
        /// </summary>
        public override string Endpoint => "account/recoveremail";

        public override RequestMethod Method => RequestMethod.POST;
    }
}
