/*
 * A named grouping whose children are ids into Project.taxon.
 */
using System.Collections.Generic;

namespace CaldaNo.Models.Projects
{
    public class TaxonGroup
    {
        public string name { get; set; }
        public List<int> children { get; set; } = new List<int>();
    }
}
