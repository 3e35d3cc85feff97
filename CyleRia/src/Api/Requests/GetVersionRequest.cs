using System.Collections.Generic;
using Utilizr.Rest;

namespace CyleRia.Api.Requests
{
    public class GetVersionRequest : AbstractRequest<BaseResponse<GetVersionResponse>>
    {
        public override string Endpoint => "version";

        public override RequestMethod Method => RequestMethod.GET;
    }

    /// <summary>
    /// The versions on offer, sent beside account API replies (data.versions).
    /// </summary>
    public class GetVersionResponse
    {
        public List<VersionItem> versions { get; set; }
    }

    /// <summary>
    /// One version of the app that can be updated to.
    /// </summary>
    public class VersionItem
    {
        public string version { get; set; }
    }
}
