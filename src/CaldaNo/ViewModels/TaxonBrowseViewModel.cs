/*
 * Builds the list of taxa one level below the record's current choice, with a capitalised rank
 * heading.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using CaldaNo.Models.Projects;
using CaldaNo.Views;

namespace CaldaNo.ViewModels
{
    public class TaxonBrowseViewModel : BaseViewModel
    {
        string _rank;
        ObservableCollection<Taxon> _taxa;

        public string rank
        {
            set
            {
                _rank = value;
                OnPropertyChanged("rank");
            }
            get
            {
                return _rank;
            }
        }

        public ObservableCollection<Taxon> taxa
        {
            set
            {
                _taxa = value;
                OnPropertyChanged("taxa");
            }
            get
            {
                return _taxa;
            }
        }

        public TaxonBrowseViewModel(Project project, Models.Record record)
        {
            // With no taxon chosen yet, the children of the record's group are listed; otherwise
            // the children of its taxon are listed. An id missing from either table throws.
            var children = (record.taxonId == 0) ? project.group[record.groupId].children : project.taxon[record.taxonId].children;
            var taxa = new List<Taxon>();

            foreach (var id in children)
            {
                taxa.Add(project.taxon[id]);
            }

            this.taxa = new ObservableCollection<Taxon>(taxa);

            // An empty level throws, so callers must be ready to catch it.
            if (this.taxa.Count < 1) throw new System.Exception("Could not generate list");

            string firstRank = taxa[0].rank;
            // The first child's rank stands for the whole list. For example, "genus" becomes
            // "Genus".
            this.rank = char.ToUpper(firstRank[0]) + firstRank.Substring(1);
        }
    }
}
