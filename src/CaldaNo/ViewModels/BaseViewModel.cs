using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CaldaNo.ViewModels
{
    /// <summary>
    /// Base of every view model: change notification, and the app's navigation and alerts. Nothing
    /// public here is a property, so a Voucher written to a record carries none of it.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected INavigation Navigation => Application.Current.MainPage.Navigation;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected Task DisplayAlert(string title, string message, string cancel)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, cancel);
        }

        /// <summary>
        /// A null name tells every binding on this view model to read its value again.
        /// </summary>
        public virtual void UpdateView()
        {
            OnPropertyChanged(null);
        }
    }
}
