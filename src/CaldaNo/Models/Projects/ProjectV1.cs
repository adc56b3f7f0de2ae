/*
 * Reads an older project layout, where "boundary" holds a list of tables and the single table
 * comes from "boundary_v2".
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CaldaNo.Models.Projects
{
    public class ProjectV1 : Project
    {
        /// <summary>
        /// Because this is declared with new, code holding a Project reference still reaches the
        /// base boundary property.
        /// </summary>
        [JsonProperty("boundary_v2")]
        public new Dictionary<int, Boundary> boundary { get; set; }

        [JsonProperty("boundary")]
        public List<Dictionary<int, Boundary>> boundaryV1 { get; set; }
    }
}
