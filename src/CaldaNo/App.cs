using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using CaldaNo.Helpers;
using CaldaNo.Views;
using CaldaNo.ViewModels;
using System.Globalization;
using System.Threading;
using CaldaNo.Models.Projects;

namespace CaldaNo
{
	/// <summary>
	/// Application root: opens on the main menu and fixes the whole app to US English formatting.
	/// </summary>
	public class App : Application
	{
        //We will assume same screen sizes as iPhone5C. We will then scale dynamically from there
        public static double ScreenWidth = 800;
        public static double ScreenHeight = 800;
        public static double ScaleFactor = 1;
        public static double ActualWidth = 800;

        public string currentProjectUuid { get; set; }
        public Project currentProject { get; set; }

        public App ()
		{
            MainPage = new NavigationPage(new MainMenuView());


            //Set culture and UI to en Globally
            CultureInfo ci = CultureInfo.CreateSpecificCulture("en-US");
            // The defaults cover threads created later; the current thread is set separately below
            // because it already exists.
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;


            //Set nav bar to white for android
            if (Device.RuntimePlatform == Device.Android)
            {
                (MainPage as NavigationPage).BarTextColor = Color.FromHex("#eeeeee");
            }
            

        }

		protected override void OnStart ()
		{
			// Handle when your app starts

		}

		protected override void OnSleep ()
		{
            // Handle when your app sleeps

        }

		protected override void OnResume ()
		{
			// Handle when your app resumes
            Task.Run(async () =>
            {
                // Settings are reloaded on resume only after storage is set up, and Wait blocks
                // the UI thread until that reload finishes.
                if (Storage.Initialized)
                {
                    await Configuration.LoadSettings();
                }
            }).Wait();


            
        }
    }
}
