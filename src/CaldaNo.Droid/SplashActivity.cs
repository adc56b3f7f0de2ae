/*
 * Serves as the launcher activity: it shows the splash theme and starts MainActivity right away.
 * NoHistory drops it from the back stack, so Back never returns to it.
 */
using Android.App;
using Android.OS;

namespace CaldaNo.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
        }
    }
}
