/*
 * Holds one project's entry in the saved settings: where to fetch its configuration, where to
 * submit records, the credentials to send, and recently used taxon ids.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using CaldaNo.Helpers;

namespace CaldaNo.Models.Projects
{
    public class ProjectEntry
    {
        /// <summary>
        /// Every new entry gets a fresh uuid. Json.NET runs this constructor before filling
        /// properties, so a uuid present in the JSON replaces the generated one.
        /// </summary>
        public ProjectEntry()
        {
            uuid = Util.GenerateUuid();
        }

        [JsonProperty("uuid")]
        public string uuid { get; set; }

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        [JsonProperty("configuration_url")]
        public string configurationUrl { get; set; }

        [JsonProperty("submission_url")]
        public string submissionUrl { get; set; }

        [JsonProperty("username")]
        public string username { get; set; }

        [JsonProperty("apikey")]
        public string apikey { get; set; }

        [JsonProperty("recent_taxa")]
        public List<int> recentTaxa { get; set; } = new List<int>();
    }
}
