using System.Collections.Generic;

using Newtonsoft.Json;

namespace CaldaNo.Models.Projects
{
    /// <summary>
    /// A region in a tree; a parent of 0 marks a top-level boundary.
    /// </summary>
    public class Boundary
    {
        [JsonIgnore]
        public Project project;

        [JsonIgnore]
        private string _parentsString = "";

        [JsonIgnore]
        private int _level;

        public int id { get; set; }
        public int parent { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public List<double> bounds { get; set; }

        [JsonProperty("real_id")]
        public int realId { get; set; }

        [JsonIgnore]
        public string parentsString
        {
            get
            {
                // Query on demand, so that when parsing the project we don't need to worry about children being parsed before their parents, etc.
                if (string.IsNullOrEmpty(_parentsString) && this.parent != 0)
                {
                    int parentID = this.parent;

                    while (parentID != 0)
                    {
                        if (!string.IsNullOrEmpty(_parentsString))
                        {
                            _parentsString += ", ";
                        }

                        // Walks up to the root, giving names nearest first, for example "County,
                        // State"; a missing parent id throws.
                        _parentsString += this.project.boundary[parentID].name;
                        parentID = project.boundary[parentID].parent;
                    }
                }

                return _parentsString;
            }
        }

        [JsonIgnore]
        public int level
        {
            get
            {
                // Query on demand, so that when parsing the project we don't need to worry about children being parsed before their parents, etc.
                if (_level == 0 && this.parent > 0)
                {
                    _level = 0;
                    for (var boundaryId = this.id; project.boundary[boundaryId].parent > 0; boundaryId = project.boundary[boundaryId].parent)
                    {
                        _level++;
                    }
                }

                return _level;
            }
        }

        public List<int> children { get; set; } = new List<int>();
    }
}
