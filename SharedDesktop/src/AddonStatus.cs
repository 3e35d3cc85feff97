using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyleRia.Api.Requests;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;

namespace SharedDesktop
{
    /// <summary>
    /// The add-ons on offer to the account and whether it has them, as the account API last told, kept as JSON in the data
    /// folder.
    /// </summary>
    public class AddonStatus : Loadable<AddonStatus>
    {
        [JsonProperty("Addons")]
        private Dictionary<string, Addon> _addons = new Dictionary<string, Addon>();

        public event EventHandler AddonsChanged;

        public Dictionary<string, Addon> GetAddons()
        {
            lock (_addons)
                return new Dictionary<string, Addon>(_addons);
        }

        public Addon GetAddon(string planCode) => GetAddons().Values.FirstOrDefault(a => a.PlanCode == planCode);

        /// <summary>
        /// The add-on when it can be bought in the app: on offer, buyable and not had yet; else null.
        /// </summary>
        public Addon GetAddonWithInAppPurchaseChecks(string planCode)
        {
            var addon = GetAddon(planCode);
            return addon != null && !addon.Hidden && addon.UserCanBuy && !addon.UserHasAddon ? addon : null;
        }

        /// <summary>
        /// Takes up the account API's answer, saves it and raises AddonsChanged when it differs from what was known.
        /// </summary>
        public void Update(Dictionary<string, Addon> addons)
        {
            addons = addons ?? new Dictionary<string, Addon>();
            lock (_addons)
            {
                if (JsonConvert.SerializeObject(addons) == JsonConvert.SerializeObject(_addons))
                    return;
                _addons.Clear();
                foreach (var addon in addons)
                    _addons[addon.Key] = addon.Value;
            }
            Save(nameof(Update));
            AddonsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "Addons.json");
        }
    }
}
