// Stands in for the push plugin's default handler: it "shows" a notification by posting it to the device stand-in.
using System.Collections.Generic;
using Plugin.PushNotification.Abstractions;

namespace Plugin.PushNotification
{
    public class DefaultPushNotificationHandler : IPushNotificationHandler
    {
        public void OnReceived(IDictionary<string, object> parameters)
        {
            PushNotificationManager.Post(parameters);
        }
    }
}
