/*
 * Holds one observation: its position, chosen taxon group and taxon, boundary path, vouchers and
 * free-form extra values. The constructor fills in the identity, the timestamp and empty
 * collections, so a new record can be used at once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CaldaNo.Helpers;

namespace CaldaNo.Models
{
    public class Record
    {
        public string project { get; set; }
        public string uuid { get; set; }
        public string time { get; set; }
        [JsonProperty("group_id")]
        public int groupId { get; set; }
        [JsonProperty("taxon_id")]
        public int taxonId { get; set; }
        public string taxon { get; set; }
        public string common { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public double altitude { get; set; }
        public double accuracy { get; set; }
        [JsonProperty("boundary_id")]
        public int boundaryId { get; set; }
        public List<int> boundary { get; set; }
        public ObservableCollection<Voucher> vouchers { get; set; }
        public string voucher { get; set; }
        public string extension { get; set; }
        public string service { get; set; }

        /// <summary>
        /// Although private, this is serialized under "extended_data" because of the attribute. It
        /// is read and written only through the string indexer.
        /// </summary>
        [JsonProperty("extended_data")]
        private Dictionary<string, string> extendedData;
        /// <summary>
        /// Json.NET places here any JSON key that matches no member, and writes those keys back out
        /// on serialization.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> v1Data;

        /// <summary>
        /// Reading a missing key returns null instead of throwing. Setting a key adds or replaces
        /// its value.
        /// </summary>
        public string this[string key]
        {
            get
            {
                return extendedData.ContainsKey(key) ? extendedData[key] : null;
            }
            set
            {
                extendedData[key] = value;
            }
        }

        /// <summary>
        /// Looks up the project's name in the saved settings by this record's project uuid, so it
        /// throws if that project is no longer listed.
        /// </summary>
        [JsonIgnore]
        public string timeAndProject
        {
            get
            {
                return time + " - " + Configuration.settings.projects[project].name;
            }
        }

        [JsonIgnore]
        public bool requiredIDFound { get; set; }

        public Record(string project)
        {
            uuid        = Util.GenerateUuid();
            this.project= project;
            // Local time at creation, as year-month-day and 24-hour time to the second.
            time        = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            vouchers    = new ObservableCollection<Voucher>();

            extendedData = new Dictionary<string, string>();
            requiredIDFound = false;
            boundary = new List<int>();
            v1Data = new Dictionary<string, JToken>();
        }

        /// <summary>
        /// Stores boundaryId at index level of the boundary path, padding the lower levels with 0.
        /// For example, on an empty list SetBoundary(2, 15) gives [0, 0, 15], and a later
        /// SetBoundary(0, 4) gives [4, 0, 15]. A negative level makes the list indexer throw; that
        /// is caught and reported as false.
        /// </summary>
        public bool SetBoundary(int level, int boundaryId)
        {
            try {
                while (boundary.Count < (level + 1))
                {
                    boundary.Add(0);
                }
                boundary[level] = boundaryId;
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
