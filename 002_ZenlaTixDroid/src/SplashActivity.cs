/*
 * Launcher activity shown with the splash theme. On create it immediately starts MainActivity.
 * Because NoHistory is set, it is dropped from the back stack, so Back from the main screen does
 * not return to it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace ZenlaTix.Droid
{
    [Activity(Label = "Campus MX",
        Theme = "@style/Theme.Splash",
        MainLauncher = true,
        NoHistory = true,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            var openMainActivity = new Intent(Application.Context, typeof(MainActivity));
            // Any extras that launched this activity are copied so that MainActivity receives them
            // too.
            if (Intent.Extras != null)
            {
                openMainActivity.PutExtras(Intent.Extras);
            }

            // SingleTop reuses MainActivity when it is already at the top of its task, instead of
            // starting another copy.
            openMainActivity.SetFlags(ActivityFlags.SingleTop);
            StartActivity(openMainActivity);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }
    }
}
