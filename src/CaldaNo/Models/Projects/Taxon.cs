/*
 * One node of a project's taxon tree: its id, parent id, rank, two name strings, and child ids
 * that index Project.taxon.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CaldaNo.Models.Projects
{
    public class Taxon
    {
        public int id { get; set; }

        public int parent { get; set; }

        public string rank { get; set; }

        public string taxon { get; set; }

        public string name { get; set; }

        public List<int> children { get; set; } = new List<int>();
    }
}
