/*
 * Contract for showing a notification by title and text, optionally with a dictionary of extra
 * arguments.
 */
using System.Collections.Generic;

namespace ZenlaTix.Interfaces
{
    public interface INotificacionService
    {
        void ShowNotification(string contentTitle, string contentText);
        void ShowNotification(string contentTitle, string contentText, Dictionary<string, object> args);
    }
}
