/*
 * Shows a splash page for the given session, then after two seconds swaps itself for PrincipalPage
 * and registers that page and the navigation page with PushRouter.
 */
using ZenlaTix.Util;
using ZenlaTix.VO;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ZenlaTix.Pages.Login
{
	public partial class SplashPage : ContentPage
	{

        SesionVO sesion;

        public SplashPage(SesionVO sesionVO)
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            sesion = sesionVO;
        }

        protected override bool OnBackButtonPressed()
        {
            WriteLine("SplashPage.OnBackButtonPressed");
            // Returning true swallows the hardware back press while the splash shows.
            return true;
        }

        public async void MostrarPrincipal()
        {
            WriteLine("SplashPage.MostrarPrincipal Wait");

            await Task.Delay(2000);
            WriteLine("SplashPage.MostrarPrincipal Show");
            PrincipalPage intPage = new PrincipalPage(sesion);
            // Inserting below this page before popping leaves PrincipalPage on top with no splash
            // to go back to.
            Navigation.InsertPageBefore(intPage, this);
            PushRouter.Principal = intPage;
            await Navigation.PopAsync();
            // The cast throws unless MainPage is a NavigationPage.
            PushRouter.NavigationPage = (NavigationPage)Application.Current.MainPage;
        }

        private void WriteLine(string message)
        {
        }

    }
}
