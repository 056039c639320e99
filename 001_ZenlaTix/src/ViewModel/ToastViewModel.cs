/*
 * Shows a toast through the platform IToastService, resolved via DependencyService at
 * construction.
 */
using Xamarin.Forms;
using ZenlaTix.Interfaces;

namespace ZenlaTix.ViewModel
{
    public class ToastViewModel
    {
        private IToastService toast = DependencyService.Get<IToastService>();

        public void Show(string contentText)
        {
            toast.Show(contentText);
        }
    }
}
