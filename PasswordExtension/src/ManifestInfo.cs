/*
 * JSON model of a manifest's access list. GetAllowedExtensions returns allowed_origins when it has
 * at least one entry, otherwise allowed_extensions when that is non-empty, and throws
 * InvalidOperationException when both are null or empty.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace PasswordExtension
{
    public class ManifestInfo
    {
        [JsonProperty(PropertyName = "allowed_origins")]
        public string[] AllowedOrigins { get; set; }

        [JsonProperty(PropertyName = "allowed_extensions")]
        public string[] AllowedExtentions { get; set; }

        public string[] GetAllowedExtensions()
        {
            if (AllowedOrigins?.Any() == true)
                return AllowedOrigins;
            if (AllowedExtentions?.Any() == true)
                return AllowedExtentions;
            throw new InvalidOperationException($"Can't get allowed extentions because none of allowed extensions nor allowed origins props are defined. {AllowedExtentions}");
        }
    }

}
