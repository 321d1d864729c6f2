using Android.App;
using Android.OS;

namespace AppRest.Droid
{
    /// <summary>
    /// The launcher activity: Android starts it from the app's icon, and it starts MainActivity.
    /// </summary>
    [Activity(Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
        }
    }
}
