/*
 * Shows a short Android toast with the given message, using the global Forms context so shared
 * code can call it through the Forms dependency service.
 */
using Android.Widget;
using ZenlaTix.Droid.Services;
using ZenlaTix.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(ToastService))]
namespace ZenlaTix.Droid.Services
{
    public class ToastService : IToastService
    {
        public void Show(string message)
        {
            var context = global::Xamarin.Forms.Forms.Context;
            Toast.MakeText(context, message, ToastLength.Short).Show();
        }
    }
}
