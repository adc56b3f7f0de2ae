/*
 * Holds one flag exposed both as success and as its inverse, failure. Setting either raises change
 * notifications for both, and the flag starts as success.
 */
namespace CaldaNo.ViewModels
{
    class SyncRecordsViewModel : LoadingViewModel
    {
        private bool _success = true;

        public bool success
        {
            get
            {
                return _success;
            }
            set
            {
                _success = value;
                OnPropertyChanged("success");
                OnPropertyChanged("failure");
            }
        }
        public bool failure
        {
            get
            {
                return ! _success;
            }
            set
            {
                _success = !value;
                OnPropertyChanged("success");
                OnPropertyChanged("failure");
            }
        }
    }
}
