using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    /// <summary>
    /// Asks for the evaluation trial on offer to the signed-in free account; result tells whether it was granted.
    /// </summary>
    public class SendUserTrialRequest : AbstractRequest<BaseResponse<SendUserTrialResponse>>
    {
        public override string Endpoint => "v1/user/send-trial";

        public override RequestMethod Method => RequestMethod.POST;
    }

    public class SendUserTrialResponse
    {
        public bool result { get; set; }
    }

    /// <summary>
    /// Takes the signed-in account from its evaluation trial back to the free plan.
    /// </summary>
    public class SendUserTrialRevertRequest : AbstractRequest<BaseResponse<SendUserTrialRevertResponse>>
    {
        public override string Endpoint => "v1/user/revert-trial";

        public override RequestMethod Method => RequestMethod.POST;
    }

    public class SendUserTrialRevertResponse
    {
        public bool result { get; set; }
    }
}
