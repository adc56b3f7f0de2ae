/*
 * Builds the list of boundaries one level below a record's current boundary, together with a
 * capitalized label for their kind.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CaldaNo.Models.Projects;
using CaldaNo.Models;

namespace CaldaNo.ViewModels
{
    public class BoundaryBrowseViewModel : BaseViewModel
    {
        private string _type;
        private ObservableCollection<Boundary> _boundaries;

        public string type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                OnPropertyChanged("type");
            }
        }

        public ObservableCollection<Boundary> boundaries
        {
            get
            {
                return _boundaries;
            }
            set
            {
                _boundaries = value;
                OnPropertyChanged("boundaries");
            }
        }

        public BoundaryBrowseViewModel(Project project, Record record)
        {
            // A boundaryId of 0 means no boundary is chosen yet, so the project's top-level
            // boundaries are listed; otherwise the chosen boundary's children are listed. Both are
            // indexes into project.boundary.
            var indexes = record.boundaryId == 0 ? project.GetTopLevelBoundaries() : project.boundary[record.boundaryId].children;

            var list = new List<Boundary>();

            foreach (var index in indexes)
            {
                list.Add(project.boundary[index]);
            }

            boundaries = new ObservableCollection<Boundary>(list);

            // An empty level is raised as an exception rather than shown as an empty list.
            if (boundaries.Count < 1) throw new Exception("Could not generate list");

            // The label comes from the first entry only, with its first letter upper-cased, so
            // "county" becomes "County".
            var firstType = boundaries[0].type;
            type = char.ToUpper(firstType[0]) + firstType.Substring(1);
        }
    }
}
