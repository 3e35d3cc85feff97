using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class IncrementBuildRequest : AbstractRequest<BaseResponse<object>>
    {
        /// <summary>
        /// Sent without credentials, because APIClient lists this type as exempt.
        /// </summary>
        public override string Endpoint => "version/incrementbuild";

        public override RequestMethod Method => RequestMethod.POST;
    }
}
