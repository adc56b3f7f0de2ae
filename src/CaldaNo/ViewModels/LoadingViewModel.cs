/*
 * Base view model holding a loading flag and a message that pages bind to while work is in
 * progress; derived view models inherit both.
 */
using Xamarin.Forms;

namespace CaldaNo.ViewModels
{
    public class LoadingViewModel : BaseViewModel
    {
        private bool _IsLoading;
        private string _LoadingText;

        // IsLoading

        public bool IsLoading
        {
            get
            {
                return _IsLoading;
            }
            set
            {
                _IsLoading = value;
                OnPropertyChanged("IsLoading");
                // ContentEnabled is derived from the flag, so its change is announced here as
                // well.
                OnPropertyChanged("ContentEnabled");
            }
        }

        public bool ContentEnabled
        {
            get
            {
                return !_IsLoading;
            }
        }

        // LoadingText

        public string LoadingText
        {
            get
            {
                return _LoadingText;
            }
            set
            {
                _LoadingText = value;
                OnPropertyChanged("LoadingText");
            }
        }

        public LoadingViewModel() { }

        /// <summary>
        /// Lets a caller start with a preset loading message.
        /// </summary>
        public LoadingViewModel(string text)
        {
            LoadingText = text;
        }
    }
}
