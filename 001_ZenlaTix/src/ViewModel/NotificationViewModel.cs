/*
 * Forwards notifications to the platform INotificacionService, resolved through DependencyService
 * when the object is created; the args dictionary is passed straight through.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using ZenlaTix.Interfaces;

namespace ZenlaTix.ViewModel
{
    public class NotificationViewModel
    {
        private INotificacionService notificacion = DependencyService.Get<INotificacionService>();

        public void ShowNotification(string contentTitle, string contentText, Dictionary<string, object> args)
        {
            notificacion.ShowNotification(contentTitle, contentText, args);
        }
    }
}
