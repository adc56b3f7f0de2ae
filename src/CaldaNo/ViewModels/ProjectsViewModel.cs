/*
 * Lists the saved project entries sorted by name, as a snapshot of the settings taken when the
 * view model is built. Later changes show up only if Projects is reassigned.
 */
using System.Collections.ObjectModel;
using System.Linq;

using CaldaNo.Models.Projects;
using CaldaNo.Helpers;

namespace CaldaNo.ViewModels
{
    class ProjectsViewModel : LoadingViewModel
    {
        private ObservableCollection<ProjectEntry> _Projects;

        public ObservableCollection<ProjectEntry> Projects
        {
            get { return _Projects; }
            set { _Projects = value; OnPropertyChanged("Projects"); }
        }

        public ProjectsViewModel()
        {
            Projects = new ObservableCollection<ProjectEntry>(Configuration.settings.projects.Values.OrderBy(v => v.name).ToList());
        }
    }
}
