/*
 * Hosts the Xamarin.Forms app. It stores the display metrics on App's static fields, initializes
 * Forms, Essentials and ZXing, and then loads App. It also forwards permission results to both
 * permission plugins.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using CaldaNo.Droid.Helpers;

namespace CaldaNo.Droid
{
    [Activity(Label = "CaldaNo", Icon = "@drawable/icon", Theme = "@style/CaldaNoTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // These values are set before LoadApplication so App's constructor and pages can read
            // them. ActualWidth starts equal to the full screen width.
            App.ScreenWidth = Resources.DisplayMetrics.WidthPixels;
            App.ScreenHeight = Resources.DisplayMetrics.HeightPixels;
            App.ScaleFactor = Resources.DisplayMetrics.Density;
            App.ActualWidth = App.ScreenWidth;

            // The platform libraries are initialized before LoadApplication so that the App
            // created below finds them ready.
            global::Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.Essentials.Platform.Init(this, bundle);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Each result goes to both handlers, so whichever plugin asked for the permission
            // receives the answer.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
