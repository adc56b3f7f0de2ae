/*
 * Holds the user's credentials, the uuid of the default project, and the project entries keyed by
 * uuid. The project table starts out empty.
 */
using System.Collections.Generic;

using CaldaNo.Models.Projects;

namespace CaldaNo.Models
{
    class Settings
    {
        public string username { get; set; }

        public string email { get; set; }

        public string apikey { get; set; }

        public string defaultProject { get; set; }

        public Dictionary<string, ProjectEntry> projects { get; set; }

        public Settings()
        {
            projects = new Dictionary<string, ProjectEntry>();
        }
    }
}
