using System;
using CyleRia.Api.Requests;
using Utilizr.Logging;

namespace Engine.Win
{
    /// <summary>
    /// Buys add-ons in the app, with the payment details the account holds, through the account API.
    /// </summary>
    public class AddonManager
    {
        private const string LogCat = "addon-manager";

        /// <summary>
        /// Asks for a purchase token for the add-on, buys it with that token and takes up the account's new state. A
        /// refusal throws (ApiException for the account API's).
        /// </summary>
        public PurchaseAddonResponse BuyAddon(Addon addon)
        {
            var client = SSApp.AppState.APIClient;
            var token = client.ExecuteRequest(new GetAddonPurchaseTokenRequest(addon.PlanCode)).Result;
            if (!token.Result)
                throw new InvalidOperationException($"The add-on {addon.Name} can't be bought for this account");
            var receipt = client.ExecuteRequest(new PurchaseAddonRequest(addon.PlanCode, token.RequestPurchaseToken)).Result;
            Log.Info(LogCat, $"Bought {addon.PlanCode}: order {receipt.OrderId}");
            SSApp.AppState.RefreshAccount();
            return receipt;
        }
    }
}
