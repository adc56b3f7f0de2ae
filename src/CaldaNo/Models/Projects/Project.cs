/*
 * Holds a downloaded project configuration, read with Json.NET. It keeps the project's flags and
 * lookup tables for taxon groups, taxa, custom fields and boundaries. Boundaries, groups and taxa
 * refer to one another by integer ids, so navigation between them goes through these dictionaries.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace CaldaNo.Models.Projects
{
    public class Project : ProjectEntry
    {
        [JsonProperty("logo")]
        public string logo { get; set; }

        /// <summary>
        /// With Populate, a configuration that lacks this key gets true rather than the bool
        /// default of false.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty("require_voucher", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool requireVoucher { get; set; }

        /// <summary>
        /// A missing key yields 100. LocationViewModel also treats zero or less as 100.
        /// </summary>
        [DefaultValue(100)]
        [JsonProperty("require_accuracy", DefaultValueHandling = DefaultValueHandling.Populate)]
        public int requireAccuracy { get; set; }

        [JsonProperty("require_id")]
        public string requireId { get; set; }

        [JsonProperty("group")]
        public Dictionary<int, TaxonGroup> group { get; set; }

        [JsonProperty("taxon")]
        public Dictionary<int, Taxon> taxon { get; set; }

        [JsonProperty("fields")]
        public Dictionary<string, CustomField> fields { get; set; }

        [JsonProperty("boundary")]
        public Dictionary<int, Boundary> boundary { get; set; }

        [DefaultValue(false)]
        [JsonProperty("multiple_vouchers", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool multipleVouchers { get; set; }

        [DefaultValue(false)]
        [JsonProperty("allow_audio", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool allowAudio { get; set; }

        /// <summary>
        /// Returns the keys of boundaries whose parent is 0, which are the roots of the boundary
        /// tree. With no boundary table, the list is empty.
        /// </summary>
        public List<int> GetTopLevelBoundaries()
        {
            var topLevel = new List<int>();

            if (this.boundary != null)
            {
                foreach (var bound in this.boundary)
                {
                    if (bound.Value.parent == 0)
                    {
                        topLevel.Add(bound.Key);
                    }
                }
            }

            return topLevel;
        }
    }
}
