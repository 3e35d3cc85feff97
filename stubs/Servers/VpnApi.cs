// Stand-in for the VPN API (region lists, device licence, traffic) under /v1/; it answers in bare JSON.
using System;
using Newtonsoft.Json.Linq;

namespace Security.Servers
{
    public sealed class VpnApi : IService
    {
        /// <summary>
        /// The free plan's monthly VPN traffic per device: 10 GB.
        /// </summary>
        private const long FreeTrafficLimit = 10L * 1024 * 1024 * 1024;
        private readonly Accounts _accounts;
        private readonly JArray _regions = JArray.Parse(StandInServer.ReadData("regions.json"));

        public VpnApi(Accounts accounts)
        {
            _accounts = accounts;
        }

        public bool Handle(Exchange exchange)
        {
            switch (exchange.Path)
            {
                case "/v1/regions":
                    Regions(exchange);
                    return true;
                case "/v1/license":
                case "/v1/traffic":
                    Device(exchange);
                    return true;
                default:
                    return false;
            }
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

        /// <summary>
        /// /v1/license registers the device under the account of the bearer token; /v1/traffic answers for a
        /// registered device.
        /// </summary>
        private void Device(Exchange exchange)
        {
            var header = exchange.Header("Authorization");
            var account = _accounts.ByVpnToken(header != null && header.StartsWith("Bearer ") ? header.Substring(7) : null);
            var device = exchange.Query["device_id"];
            if (account == null)
            {
                exchange.Reply(401, new { error = "invalid token" });
                return;
            }
            if (string.IsNullOrEmpty(device))
            {
                exchange.Reply(400, new { error = "device_id is required" });
                return;
            }

            lock (account.DeviceTraffic)
            {
                if (exchange.Path == "/v1/traffic")
                {
                    if (account.DeviceTraffic.TryGetValue(device, out var used))
                        exchange.Reply(200, new { used, limit = FreeTrafficLimit });
                    else
                        exchange.Reply(404, new { error = "unknown device" });
                    return;
                }

                if (!account.DeviceTraffic.ContainsKey(device))
                    account.DeviceTraffic[device] = 0;
            }
            var now = DateTime.UtcNow;
            exchange.Reply(200, new
            {
                traffic_limit = FreeTrafficLimit,
                traffic_limit_by = "device",
                traffic_limit_interval = "month",
                traffic_limit_interval_end = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1).ToString("o"),
                expiration_date = account.Expiry,
                type = account.PlanCode,
                subscription = account.Paid,
                grace_period = 0,
            });
        }
    }
}
