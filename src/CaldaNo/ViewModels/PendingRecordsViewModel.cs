/*
 * Holds the records listed on the pending records page, plus count and empty or non-empty flags
 * for binding.
 */
using System.Collections.ObjectModel;

using CaldaNo.Models;

namespace CaldaNo.ViewModels
{
    class PendingRecordsViewModel : LoadingViewModel
    {
        private ObservableCollection<Record> _Records = new ObservableCollection<Record>();

        public ObservableCollection<Record> Records
        {
            get
            {
                return _Records;
            }
            // Only assigning a new collection raises these notifications. Adding or removing items
            // in the current collection does not refresh RecordCount, HaveRecords or
            // HaveNoRecords.
            set
            {
                _Records = value;
                OnPropertyChanged("Records");
                OnPropertyChanged("RecordCount");
                OnPropertyChanged("HaveRecords");
                OnPropertyChanged("HaveNoRecords");
            }
        }
        public int RecordCount
        {
            get
            {
                return _Records.Count;
            }
        }
        public bool HaveRecords
        {
            get
            {
                return _Records.Count > 0;
            }
        }
        public bool HaveNoRecords
        {
            get
            {
                return _Records.Count == 0;
            }
        }
    }
}
