/*
 * Shows local notifications on Android in two ways. The two-argument overload passes the Forms
 * context to the four-argument overload, which builds the notification and posts it through
 * NotificationManager. That overload uses the support-library builder below API 26 and the
 * channel-based builder from API 26 up. The overload that takes a dictionary instead packs the
 * title, the text and a high priority into a payload. It then hands that payload to the
 * PushNotification plugin's handler as if a push had arrived.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V4.App;
using ZenlaTix.Droid.Services;
using ZenlaTix.Interfaces;
using Plugin.PushNotification;
using Xamarin.Forms;
using NotificationCompat = Android.Support.V4.App.NotificationCompat;

[assembly: Dependency(typeof(NotificationService))]
namespace ZenlaTix.Droid.Services
{
    public class NotificationService : INotificacionService
    {
        /// <summary>
        /// The API 26+ builder posts to the channel with this id. That channel must already exist
        /// on the device for the notification to appear.
        /// </summary>
        public const string CHANNEL_ID = "1000";
        public const string CHANNEL_NAME = "General";

        public NotificationService()
        {

        }

        public void ShowNotification(string contentTitle, string contentText)
        {
            var context = global::Xamarin.Forms.Forms.Context;
            // No pending intent is passed, so tapping a notification from this path opens nothing.
            ShowNotification(context, contentTitle, contentText, null);
        }

        public void ShowNotification(string contentTitle, string contentText, Dictionary<string, object> args)
        {
            // A null dictionary becomes an empty one, so the merge loop below can run
            // unconditionally.
            args = args ?? new Dictionary<string, object>();

            var dict = new Dictionary<string, object>();
            dict.Add("message", contentText);
            dict.Add("title", contentTitle);
            dict.Add("priority", "high");

            foreach (var val in args)
            {
                // Dictionary.Add throws ArgumentException on a duplicate key. An args key of
                // "message", "title" or "priority" therefore throws instead of overriding the
                // fixed value.
                dict.Add(val.Key, val.Value);
            }

            // What the user sees depends on the plugin's current handler, not on the builder code
            // in this class.
            CrossPushNotification.Current.NotificationHandler.OnReceived(dict);
        }

        public void ShowNotification(Context context, string contentTitle, string contentText, PendingIntent pendingIntent)
        {
            // Below API 26, the priority, sound, vibration and lights are set on the notification
            // itself. From 26 on, the channel owns them, so that branch sets none of them.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                NotificationCompat.Builder builder = new Android.Support.V7.App.NotificationCompat.Builder(context);
                builder.SetContentTitle(contentTitle);
                builder.SetContentText(contentText);
                builder.SetStyle(new NotificationCompat.BigTextStyle().BigText(contentText));
                builder.SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate | NotificationDefaults.Lights));
                builder.SetSmallIcon(Resource.Drawable.icon);
                builder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
                builder.SetPriority((int)NotificationPriority.High);
                builder.SetAutoCancel(true);
                // Each branch posts with a fixed id, 1001 below API 26 and 1100 from 26 on. A new
                // notification therefore replaces the one still showing instead of adding another.
                if (pendingIntent != null)
                    builder.SetContentIntent(pendingIntent);
                (context.GetSystemService(Context.NotificationService) as NotificationManager).Notify(1001, builder.Build());
            }
            else {
                Notification.Builder builder = new Notification.Builder(context, CHANNEL_ID);
                builder.SetContentTitle(contentTitle);
                builder.SetContentText(contentText);
                builder.SetStyle(new Notification.BigTextStyle().BigText(contentText));
                builder.SetSmallIcon(Resource.Drawable.icon);
                builder.SetAutoCancel(true);
                if (pendingIntent != null)
                    builder.SetContentIntent(pendingIntent);
                (context.GetSystemService(Context.NotificationService) as NotificationManager).Notify(1100, builder.Build());
            }


        }

        private static void WriteLine(string message)
        {
        }

    }
}
