/*
 * Reads a project entry in the older settings layout. There the configuration address sits under
 * the "configurl" key, and no uuid is kept.
 */
using Newtonsoft.Json;

namespace CaldaNo.Models.Projects
{
    public class ProjectEntryV1
    {
        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("configurl")]
        public string configurationUrl { get; set; }

        [JsonProperty("submission_url")]
        public string submissionUrl { get; set; }

        [JsonProperty("username")]
        public string username { get; set; }

        [JsonProperty("apikey")]
        public string apikey { get; set; }
    }
}
