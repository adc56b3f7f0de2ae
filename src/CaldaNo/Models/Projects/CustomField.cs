/*
 * Describes one user-defined field a project asks for: its label, type, whether it is required,
 * and its option list.
 */
using System.Collections.Generic;

namespace CaldaNo.Models.Projects
{
    public class CustomField
    {
        public string label { get; set; }

        public bool required { get; set; }

        public string type { get; set; }

        public List<string> options { get; set; }
    }
}
