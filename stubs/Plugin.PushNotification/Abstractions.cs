// Stands in for the push plugin's abstractions: the handler interface and the event args of its events.
using System;
using System.Collections.Generic;

namespace Plugin.PushNotification.Abstractions
{
    /// <summary>
    /// Only OnReceived is declared on the handler, and each args type just carries the values it
    /// holds.
    /// </summary>
    public interface IPushNotificationHandler
    {
        void OnReceived(IDictionary<string, object> parameters);
    }

    public class PushNotificationTokenEventArgs : EventArgs
    {
        public PushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class PushNotificationDataEventArgs : EventArgs
    {
        public PushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class PushNotificationResponseEventArgs : EventArgs
    {
        public PushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class PushNotificationErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
