using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.PushNotification;
using Xamarin.Forms.Platform.Android;

namespace ZenlaTix.Droid
{
    /// <summary>
    /// Opened by SplashActivity. The launching intent's extras, such as a push payload, go to App
    /// and to the push plugin.
    /// </summary>
    [Activity(Label = "Campus MX",
        Icon = "@drawable/icon",
        Theme = "@style/MainTheme",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            global::Xamarin.Forms.Forms.Init(this, bundle);

            var data = new Dictionary<string, object>();
            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                    data.Add(key, Intent.Extras.GetString(key));
            }

            LoadApplication(new App(data));
            PushNotificationManager.ProcessIntent(this, data);
        }
    }
}
