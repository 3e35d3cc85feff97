// Stand-in for the VPN API (region lists, device licence, which it refuses to every device) under /v1/; it answers in bare JSON.
// It also writes the OpenVPN configuration that the account API hands out for its regions.
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Security.Servers
{
    public sealed class VpnApi : IService
    {
        private readonly JArray _regions = JArray.Parse(StandInServer.ReadData("regions.json"));

        public bool Handle(Exchange exchange)
        {
            switch (exchange.Path)
            {
                case "/v1/regions":
                    Regions(exchange);
                    return true;
                case "/v1/license":
                    // A licence server's stand-in: it licenses no device.
                    exchange.Reply(403, new { error = "no licence for this device" });
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// An OpenVPN client configuration with a remote for each region (its address, port and protocol); the
        /// connection names the one it takes.
        /// </summary>
        internal string OpenVpnConfig()
        {
            var config = new StringBuilder("client\ndev tun\nnobind\npersist-key\npersist-tun\nremote-random\n");
            foreach (var region in _regions.Where(r => (string)r["id"] != "0"))
                config.Append($"remote {region["ip"]} {region["port"]} {region["protocol"]}\n");
            return config.ToString();
        }

        /// <summary>
        /// ?type=OPENVPN|IKEV2 &amp;region_ip=1 for addresses instead of host names. Region "0" stands for the nearest.
        /// </summary>
        private void Regions(Exchange exchange)
        {
            var type = exchange.Query["type"];
            if (type != "OPENVPN" && type != "IKEV2")
            {
                exchange.Reply(400, new { error = "unknown type" });
                return;
            }

            var byIp = exchange.Query["region_ip"] == "1";
            var regions = new JArray();
            foreach (var region in _regions)
            {
                var entry = new JObject { ["id"] = region["id"], ["name"] = region["name"], ["host"] = region[byIp ? "ip" : "hostname"] };
                if (type == "OPENVPN")
                {
                    entry["port"] = region["port"];
                    entry["protocol"] = region["protocol"];
                }
                regions.Add(entry);
            }
            exchange.Reply(200, new { regions, lang = exchange.Query["lang"], @default = "0", type, ttl = 86400 });
        }
    }
}
