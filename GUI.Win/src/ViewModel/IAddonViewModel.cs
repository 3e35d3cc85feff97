/*
 * Declares the addon status flags, purchase tracking values and addon light-box methods a view
 * model supplies, on top of IRestrictedViewModel's free and trial gating members.
 */
using System;
using CyleRia;
using CyleRia.Api.Requests;

namespace GUI.Win.ViewModel
{
    public interface IAddonViewModel : IRestrictedViewModel
    {
        string AddonPlanCode { get; }
        bool HasAddon { get; }
        bool HasAddonExpired { get; }
        bool HasOrderedAddonWithin24Hours { get; }

        SS_URL_ORIGIN InAppPurchaseTrackingBought { get; }
        SS_URL_ORIGIN InAppPurchaseTrackingFailed { get; }
        SS_URL_ORIGIN InAppPurchaseTrackingStillProcessing { get; }

        /// <summary>
        /// Every Show method here takes an Action named for the light box closing.
        /// </summary>
        void ShowInAppUpgradeLightBox(Addon addon, Action closedCallback);
        void ShowPremiumFeatureUpgradeLightBox(Action closedCallback);
        void ShowAddonExpiredLightBox(Action closedCallback);
        void SetAddonOrderedTimestamp();
        void ShowOrderPendingLightbox(Action closedCallback);
    }
}
