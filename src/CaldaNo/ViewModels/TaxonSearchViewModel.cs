/*
 * Holds the taxa matching a search, for binding. Replacing Results raises a change notification,
 * while edits to the collection notify through ObservableCollection itself.
 */
using System.Collections.ObjectModel;

using CaldaNo.Models.Projects;
using CaldaNo.Helpers;
using Newtonsoft.Json;

namespace CaldaNo.ViewModels
{
    public class TaxonSearchViewModel : BaseViewModel
    {
        private ObservableCollection<Taxon> _Results = new ObservableCollection<Taxon>();
        public ObservableCollection<Taxon> Results
        {
            get
            {
                return _Results;
            }
            set
            {
                _Results = value;
                OnPropertyChanged("Results");
            }
        }
    }
}
