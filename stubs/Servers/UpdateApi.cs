// Stand-in for the update service: GET /api/version answers the versions of the program on offer (data/versions.json).
using Newtonsoft.Json.Linq;

namespace Security.Servers
{
    public sealed class UpdateApi : IService
    {
        public JObject Versions { get; set; } = JObject.Parse(StandInServer.ReadData("versions.json"));

        public bool Handle(Exchange exchange)
        {
            if (exchange.Method != "GET" || (exchange.Path != "/api/version" && exchange.Path != "/api/v1/version"))
                return false;
            AccountApi.Reply(exchange, null, Versions);
            return true;
        }
    }
}
