/*
 * Reads the older settings layout: the default project sits under "default_service", and project
 * entries sit in a "service" table.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using CaldaNo.Models.Projects;

namespace CaldaNo.Models
{
    class SettingsV1
    {
        [JsonProperty("default_service")]
        public string defaultProject { get; set; }

        public Dictionary<string, ProjectEntryV1> service { get; set; }

        public SettingsV1()
        {
            service = new Dictionary<string, ProjectEntryV1>();
        }
    }
}
