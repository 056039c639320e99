/*
 * Configures the push plugin when the process starts: it names the default notification channel,
 * creates that channel on API 26 and later, then initializes the plugin with the default handler.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Plugin.PushNotification;
using ZenlaTix.Droid.Services;

namespace ZenlaTix.Droid
{
    /// <summary>
    /// Sets up the push plugin when the process starts, so pushes are handled even with no
    /// activity open.
    /// </summary>
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Taken from NotificationService so the plugin posts to the same channel created
            // below; on API 26+ Android does not show a notification whose channel does not exist.
            PushNotificationManager.DefaultNotificationChannelId = Services.NotificationService.CHANNEL_ID;
            PushNotificationManager.DefaultNotificationChannelName = Services.NotificationService.CHANNEL_NAME;
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                var channel = new NotificationChannel(Services.NotificationService.CHANNEL_ID, Services.NotificationService.CHANNEL_NAME, NotificationImportance.High);
                NotificationManager.FromContext(this).CreateNotificationChannel(channel);
            }
            PushNotificationManager.Initialize(this, new DefaultPushNotificationHandler(), false);
        }
    }
}
