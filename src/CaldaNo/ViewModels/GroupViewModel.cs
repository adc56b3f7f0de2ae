/*
 * Exposes a project's taxon groups as an observable list for binding.
 */
using System.Collections.ObjectModel;
using CaldaNo.Models.Projects;
using CaldaNo.Models;
using Xamarin.Forms;

namespace CaldaNo.ViewModels
{
    public class GroupViewModel : BaseViewModel
    {
        private ObservableCollection<TaxonGroup> _groups;
        
        public ObservableCollection<TaxonGroup> groups
        {
            get
            {
                return _groups;
            }
            set
            {
                _groups = value;
                OnPropertyChanged("groups");
            }
        }

        public GroupViewModel(Project project)
        {
            // Copies the dictionary's values at construction, so later changes to project.group
            // are not reflected here.
            groups = new ObservableCollection<TaxonGroup>(project.group.Values);
        }
    }
}
