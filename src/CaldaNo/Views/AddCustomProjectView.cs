/*
 * A placeholder page that turns on the iOS safe area and shows a single fixed welcome label; it
 * holds no state and loads no data.
 */
using System.Net.Http;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CaldaNo.Models;
using CaldaNo.Models.Projects;
using CaldaNo.Helpers;
using CaldaNo.ViewModels;

namespace CaldaNo.Views
{
	public class AddCustomProjectView : ContentPage
	{
		public AddCustomProjectView ()
		{
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);


            Content = new StackLayout {
				Children = {
					new Label { Text = "Welcome to Xamarin.Forms!" }
				}
			};
		}
	}
}
