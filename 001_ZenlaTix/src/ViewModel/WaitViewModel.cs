/*
 * Shows and hides the platform busy indicator through IWaiting, resolved via DependencyService at
 * construction; both calls pass straight through.
 */
using Xamarin.Forms;
using ZenlaTix.Interfaces;

namespace ZenlaTix.ViewModel
{
    public class WaitViewModel
    {
        private IWaiting waiting = DependencyService.Get<IWaiting>();

        public void Show()
        {
            waiting.Show();
        }

        public void Hide()
        {
            waiting.Hide();
        }
    }
}
