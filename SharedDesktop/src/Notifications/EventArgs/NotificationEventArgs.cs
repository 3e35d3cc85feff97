/*
 * Colour choices for default notification foregrounds and renewal banners, orange or red.
 */
using System;
using CyleRia.Api.Requests;

namespace SharedDesktop.Notifications.EventArgs
{
    public enum DefaultNotificationForeground
    {
        Default,
        Red,
        Yellow,
        Green,
    }

    public enum RenewalBannerColour
    {
        Orange,
        Red
    }
}
