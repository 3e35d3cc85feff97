using System;
using System.Collections.Generic;
using System.Linq;
using Utilizr.Logging;

namespace Engine.Win
{
    /// <summary>
    /// Usage analytics through App Center, whose SDK is not part of this build: nothing is sent, each event and error is
    /// logged instead.
    /// </summary>
    public static class AppCenterHelper
    {
        private const string LogCat = "app-center";

        /// <summary>
        /// The values of a yes/no event property.
        /// </summary>
        public const string IsTrue = "true";
        public const string IsFalse = "false";

        public static void Initialise()
        {
            Log.Info(LogCat, "Analytics are off: App Center is not part of this build");
        }

        /// <summary>
        /// mask names the accounts the event is for; eventMayTakeLongTime lets it be sent in the background.
        /// </summary>
        public static void TrackEvent(string name, Dictionary<string, string> properties = null, AccountTypeFilter mask = AccountTypeFilter.All, bool eventMayTakeLongTime = false)
        {
            Log.Info(LogCat, $"Event not sent: {name} ({mask}){Describe(properties)}");
        }

        public static void TrackEvent(string name, string propertyName, string propertyValue)
        {
            TrackEvent(name, new Dictionary<string, string> { [propertyName] = propertyValue });
        }

        public static void TrackError(Exception exception, Dictionary<string, string> properties = null, string attachment = null)
        {
            Log.Info(LogCat, $"Error not sent: {exception?.GetType().Name}: {exception?.Message}{Describe(properties)}{(attachment == null ? "" : " with " + attachment.Length + " characters attached")}");
        }

        private static string Describe(Dictionary<string, string> properties)
        {
            return properties == null || properties.Count == 0 ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
        }
    }

    /// <summary>
    /// The accounts an event is tracked for.
    /// </summary>
    public enum AccountTypeFilter
    {
        All,
        Free,
        Premium,
        Both,
        AllTesters,
        AnonymousWithNoSubscriptions,
    }
}
