using Newtonsoft.Json;
using Utilizr.Rest;

namespace CyleRia.Api.DalrotiaVpn
{
    /// <summary>
    /// A request to the VPN API, which answers in bare JSON (no envelope).
    /// </summary>
    public abstract class AbstractVpnRequest<TResponse> : AbstractRequest<TResponse>
    {
        /// <summary>
        /// When true the client sends its VPN token with the request.
        /// </summary>
        [JsonIgnore]
        public virtual bool AuthenticationRequired => true;
    }
}
