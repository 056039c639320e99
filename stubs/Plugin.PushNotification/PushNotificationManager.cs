// Stands in for the push plugin's Android manager and the push service behind it (token, pushes received and opened).
using System;
using System.Collections.Generic;
using Plugin.PushNotification.Abstractions;

namespace Plugin.PushNotification
{
    /// <summary>
    /// Keeps one shared manager reached through CrossPushNotification.Current. A token or an opened
    /// push raised with no listener is held and replayed to the next subscriber.
    /// </summary>
    public class PushNotificationManager
    {
        private string pendingToken;
        private IDictionary<string, object> pendingOpened;
        private EventHandler<PushNotificationTokenEventArgs> onTokenRefresh;
        private EventHandler<PushNotificationResponseEventArgs> onNotificationOpened;

        public static string DefaultNotificationChannelId { get; set; }
        public static string DefaultNotificationChannelName { get; set; }
        public static event Action<IDictionary<string, object>> NotificationPosted;

        public IPushNotificationHandler NotificationHandler { get; private set; }

        public event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        /// <summary>
        /// Handlers given to these two events are dropped, so they are never raised here, unlike
        /// the plugin.
        /// </summary>
        public event EventHandler<PushNotificationDataEventArgs> OnNotificationDeleted { add { } remove { } }
        public event EventHandler<PushNotificationErrorEventArgs> OnNotificationError { add { } remove { } }

        // What happened before anyone listened reaches the first listener, as the service's callback would.
        public event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh
        {
            add
            {
                onTokenRefresh += value;
                if (pendingToken != null)
                    RaiseToken(pendingToken);
            }
            remove { onTokenRefresh -= value; }
        }

        public event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened
        {
            add
            {
                onNotificationOpened += value;
                if (pendingOpened != null)
                    RaiseOpened(pendingOpened);
            }
            remove { onNotificationOpened -= value; }
        }

        public static void Initialize(object context, IPushNotificationHandler handler, bool resetToken)
        {
            PushNotificationManager current = CrossPushNotification.Current;
            current.NotificationHandler = handler;
            // A random GUID stands in for the service's token.
            current.RaiseToken(Guid.NewGuid().ToString("N"));
        }

        public static void ProcessIntent(object activity, IDictionary<string, object> extras)
        {
            if (extras != null && extras.Count > 0)
                OpenNotification(extras);
        }

        public static void ReceiveNotification(IDictionary<string, object> data)
        {
            PushNotificationManager current = CrossPushNotification.Current;
            data = new Dictionary<string, object>(data);
            current.OnNotificationReceived?.Invoke(current, new PushNotificationDataEventArgs(data));
            current.NotificationHandler?.OnReceived(data);
        }

        public static void OpenNotification(IDictionary<string, object> data)
        {
            CrossPushNotification.Current.RaiseOpened(new Dictionary<string, object>(data));
        }

        public static void Reset()
        {
            CrossPushNotification.Current = new PushNotificationManager();
            NotificationPosted = null;
        }

        internal static void Post(IDictionary<string, object> data)
        {
            NotificationPosted?.Invoke(data);
        }

        private void RaiseToken(string value)
        {
            pendingToken = onTokenRefresh == null ? value : null;
            onTokenRefresh?.Invoke(this, new PushNotificationTokenEventArgs(value));
        }

        private void RaiseOpened(IDictionary<string, object> data)
        {
            pendingOpened = onNotificationOpened == null ? data : null;
            onNotificationOpened?.Invoke(this, new PushNotificationResponseEventArgs(data));
        }
    }
}
