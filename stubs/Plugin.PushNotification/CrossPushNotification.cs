// Stands in for the push plugin's entry point, CrossPushNotification.Current.
namespace Plugin.PushNotification
{
    public static class CrossPushNotification
    {
        public static PushNotificationManager Current { get; internal set; } = new PushNotificationManager();
    }
}
