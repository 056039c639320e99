using Xamarin.Forms;
using ZenlaTix.Pages;

namespace ZenlaTix.Util
{
    /// <summary>
    /// The main page and the navigation page of the signed-in session, for routing pushes.
    /// </summary>
    public class PushRouter
    {
        public static PrincipalPage Principal { get; set; }
        public static NavigationPage NavigationPage { get; set; }
    }
}
