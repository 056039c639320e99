/*
 * Menu page that sends the user from six tap handlers to the shared-ride screens, passing the
 * session to each page it opens. The two sharing actions ask RestService for an existing trip in
 * one direction. With a trip, they open AutoCompartidoPage in edit mode; with none, they open it
 * in new mode as Ida or Regreso. IsBusy guards those two calls against re-entry, and aWaiting
 * shows a wait indicator while the request runs. The search and trip-list actions push their pages
 * directly, without the guard.
 */
using System;
using ZenlaTix.Util;
using ZenlaTix.VO;
using ZenlaTix.ViewModel;
using Xamarin.Forms;

using ZenlaTix.VO.AutoCompartido;

namespace ZenlaTix.Pages.AutoCompartido
{	
	public partial class AutoCompartidoMenuPage : ContentPage
	{	
		/// <summary>
		/// Session given to the constructor; it goes to customNavBar, to every RestService and to
		/// every page pushed from here.
		/// </summary>
		SesionVO sesion;

		/// <summary>
		/// Wait indicator, shown only by the two sharing actions while their request runs.
		/// </summary>
		WaitViewModel aWaiting;

		public AutoCompartidoMenuPage (SesionVO sesion)
		{
			InitializeComponent ();

			this.sesion = sesion;

			this.aWaiting = new WaitViewModel();


			this.customNavBar.Sesion = sesion;
		}

        /// <summary>
        /// Each tap handler only forwards to the matching method below.
        /// </summary>
        void OnCompartirHaciaDrataTiaTapped(object sender, EventArgs e)
        {
            this.OnCompartirHaciaDrataTia();
        }

        void OnCompartirDesdeDrataTiaTapped(object sender, EventArgs e)
        {
            this.OnCompartirDesdeDrataTia();
        }

        void OnBuscarViajesHaciaDrataTiaTapped(object sender, EventArgs e)
        {
            this.OnBuscarViajesHaciaDrataTia();
        }

        void OnBuscarViajesDesdeDrataTiaTapped(object sender, EventArgs e)
        {
            this.OnBuscarViajesDesdeDrataTia();
        }

        void OnMisViajesTapped(object sender, EventArgs e)
        {
            this.OnMisViajes();
        }

		void OnMisViajesConductorTapped(object sender, EventArgs e)
		{
			this.OnMisViajesConductor();
		}




        /// <summary>
        /// Returns at once while a previous request is in flight, so repeated taps do not open
        /// several detail pages.
        /// </summary>
        async void OnCompartirHaciaDrataTia()
        {
			if (IsBusy)
				return;

            try
            {
                this.IsBusy = true;

                this.aWaiting.Show();

                RestService restService = new RestService(this.sesion);

                AutoCompartidoViajeVO autoCompartido = await restService.GetAutoCompartidoHaciaTorre();

                // Indicator and IsBusy are cleared before the page is built and pushed, so the
                // menu works again once the user comes back.
                this.aWaiting.Hide();
                this.IsBusy = false;

                #region codigo para redirigir a detalle de autocompartido segun disponibilidad
                var detallePage = new AutoCompartidoPage(this.sesion);

                // A non-null result is the existing trip in this direction and opens in edit mode;
                // null starts a new trip of type Ida.
                if (autoCompartido != null)
                {
                    detallePage.activaModoEdicion(autoCompartido);
                }
                else
                {
                    detallePage.activaModoNuevo(AutoCompartidoTipo.Ida);
                }

                await Navigation.PushAsync(detallePage);
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, including one from building or pushing the page, clears the
                // indicator and busy flag and shows the exception's message.
                this.aWaiting.Hide();
                this.IsBusy = false;

                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Same flow as OnCompartirHaciaDrataTia, but it queries GetAutoCompartidoDesdeTorre and
        /// starts new trips as Regreso.
        /// </summary>
        async void OnCompartirDesdeDrataTia()
        {
			if (IsBusy)
				return;

            try
            {
                this.IsBusy = true;

                this.aWaiting.Show();

                RestService restService = new RestService(this.sesion);

                AutoCompartidoViajeVO autoCompartido = await restService.GetAutoCompartidoDesdeTorre();

                this.aWaiting.Hide();
                this.IsBusy = false;


                #region codigo para redirigir a detalle de autocompartido segun disponibilidad

                var detallePage = new AutoCompartidoPage(this.sesion);

                if (autoCompartido != null)
                {
                    detallePage.activaModoEdicion(autoCompartido);
                }
                else
                {
                    detallePage.activaModoNuevo(AutoCompartidoTipo.Regreso);
                }

                await Navigation.PushAsync(detallePage);
                #endregion
            }
            catch (Exception ex)
            {
                this.aWaiting.Hide();
                this.IsBusy = false;

                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }

        }

        /// <summary>
        /// Opens the trip search list for Ida; the next method does the same for Regreso. Neither
        /// checks IsBusy nor calls the service itself.
        /// </summary>
        async void OnBuscarViajesHaciaDrataTia()
        {
			var listPage = new AutoCompartidoBuscarViajeListPage(this.sesion, AutoCompartidoTipo.Ida);

			await Navigation.PushAsync(listPage);
        }

        async void OnBuscarViajesDesdeDrataTia()
        {
			var listPage = new AutoCompartidoBuscarViajeListPage(this.sesion, AutoCompartidoTipo.Regreso);

			await Navigation.PushAsync(listPage);
        }

        /// <summary>
        /// Opens the user's trip list, and OnMisViajesConductor opens the driver list; both just
        /// push a new page built with the session.
        /// </summary>
        async void OnMisViajes()
        {
            var listPage = new AutoCompartidoMisViajesListPage(this.sesion);

            await Navigation.PushAsync(listPage);
        }

		async void OnMisViajesConductor()
		{
			var listPage = new AutoCompartidoConductorListPage(this.sesion);

			await Navigation.PushAsync(listPage);
		}





	}
}
