/*
 * Declares which plan states a view model allows, and free-user and trial-user paywall light boxes
 * that take close callbacks.
 */
using System;

namespace GUI.Win.ViewModel
{
    public interface IRestrictedViewModel
    {
        bool AllowedOnFree { get; }
        bool AllowedOnTrial { get; }
        bool AllowedOnExpiredTrial { get; }

        void ShowFreeUserPaywallLightBox(Action closeCallback);
        void ShowTrialUserPaywallLightBox(Action closeCallback);
    }
}
