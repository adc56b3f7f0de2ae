/*
 * Holds a username, API key and configuration address parsed from JSON under snake_case keys.
 */
using Newtonsoft.Json;

namespace CaldaNo.Models
{
    class QRCodeResult
    {
        [JsonProperty("username")]
        public string username { get; set; }

        [JsonProperty("apikey")]
        public string apikey { get; set; }

        [JsonProperty("configuration_url")]
        public string configurationUrl { get; set; }
    }
}
