/*
 * Code-behind for a page that only loads its XAML layout.
 */
using Xamarin.Forms;

namespace ZenlaTix.Pages
{
    public partial class WaitPage : ContentPage
    {
        public WaitPage()
        {
            InitializeComponent();
        }
    }
}
