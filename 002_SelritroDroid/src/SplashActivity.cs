/*
 * Launcher activity that locks phones to portrait, starts MainActivity and, being NoHistory,
 * leaves no entry on the back stack.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Selritro.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        private const int TabletCrossover = 600;

        protected override void OnCreate(Bundle bundle)
        {
            // Check if it is a tablet and set the proper screen orientation forced
            if (Resources.Configuration.SmallestScreenWidthDp < TabletCrossover)
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            base.OnCreate(bundle);

            StartActivity(typeof(MainActivity));
        }
    }
}
