using System;
using System.Collections.Generic;
using Mindscape.Raygun4Net;

namespace Engine.Win
{
    public static class RaygunHelper
    {
        /// <summary>
        /// Reports a crash, tagged, with the data given.
        /// </summary>
        public static void SendRaygunError(Exception exception, string tag, Dictionary<string, object> customData)
        {
            // A new client is built for every call. Each report carries the app version and the
            // single tag.
            var client = new RaygunClient(Settings.RAYGUN_API_KEY) { ApplicationVersion = SSApp.VERSION_STRING };
            client.Send(exception, new List<string> { tag }, customData);
        }
    }
}
