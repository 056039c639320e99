/*
 * Shows a driver the two shared trips loaded from the REST service, an outbound ("Ida") and a
 * return ("Venida"), each with its route name, its days and its passengers, and lets the driver
 * accept, reject or cancel a passenger or open a chat with them. The constructor binds one
 * observable collection to each list view, hides every section and starts Fill. Fill fetches both
 * trips and rebuilds each list through cargarPasajeros. The tap handlers check the row and the
 * passenger status, then call onPasajeroAccion, which posts the change and calls Fill again, or
 * onPasajeroChat, which opens a chat page. IsBusy and the shared wait indicator guard every
 * service call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZenlaTix.Util;
using ZenlaTix.ViewModel;
using ZenlaTix.VO;
using ZenlaTix.VO.AutoCompartido;
using Xamarin.Forms;
using ZenlaTix.VO.Base;
using ZenlaTix.VO.Catalogo;
using ZenlaTix.Pages.Chat;
using ZenlaTix.VO.Chat;

namespace ZenlaTix.Pages.AutoCompartido
{
	public partial class AutoCompartidoConductorListPage : ContentPage
    {
        /// <summary>
        /// The session passed in is handed to the nav bar, to every RestService and to the chat
        /// page.
        /// </summary>
        private SesionVO sesion;

		/// <summary>
		/// Bound once as an ItemsSource; cargarPasajeros casts ItemsSource back to this type, so
		/// binding any other collection would make that cast throw.
		/// </summary>
		private ObservableCollection<AutoCompartidoPasajeroViewItem> PasajerosVenida { get; set; }
		private ObservableCollection<AutoCompartidoPasajeroViewItem> PasajerosIda { get; set; }

        /// <summary>
        /// Shown around every service call and hidden again on both the success path and the catch
        /// path.
        /// </summary>
        private WaitViewModel aWaiting;

		public AutoCompartidoConductorListPage (SesionVO sesion)
		{
			InitializeComponent ();

            this.sesion = sesion;
            this.aWaiting = new WaitViewModel();

            this.customNavBar.Sesion = this.sesion;

			PasajerosIda  = new ObservableCollection<AutoCompartidoPasajeroViewItem>();

			lstViewIda.ItemsSource = PasajerosIda;
			// Clearing the selection at once keeps rows from staying highlighted; the actions come
			// from the tap handlers, not from selection.
			lstViewIda.ItemSelected += (sender, args) =>
			{
				lstViewIda.SelectedItem = null;
			};

			PasajerosVenida = new ObservableCollection<AutoCompartidoPasajeroViewItem>();

			lstViewVenida.ItemsSource = PasajerosVenida;
			lstViewVenida.ItemSelected += (sender, args) =>
			{
				lstViewVenida.SelectedItem = null;
			};

			// Each section stays hidden unless Fill gets a non-null trip for it.
			layoutIda.IsVisible             = false;
			layoutPasajerosIda.IsVisible    = false;
			layoutVenida.IsVisible          = false;
			layoutPasajerosVenida.IsVisible = false;

            // Fill is async void, so the constructor returns before any data arrives.
            this.Fill();
		}

        void OnAccionAceptarTapped(object sender, EventArgs e)
        {
			// The sender is the tapped StackLayout, whose BindingContext is the row item; Entidad
			// holds the passenger VO behind it.
			AutoCompartidoPasajeroViewItem b = (AutoCompartidoPasajeroViewItem)((StackLayout)sender).BindingContext;
			AutoCompartidoPasajeroVO       p = (AutoCompartidoPasajeroVO)(b.Entidad);

			// Only a passenger still in Solicitado can be accepted; a tap on any other row does
			// nothing.
			if(!b.IsAccion || p.Estatus != AutoCompartidoPasajeroEstatus.Solicitado)
				return;

            this.onPasajeroAccion(p.Id.Value, AutoCompartidoPasajeroEstatus.Autorizado);
        }

        void OnAccionRechazarTapped(object sender, EventArgs e)
        {
			AutoCompartidoPasajeroViewItem b = (AutoCompartidoPasajeroViewItem)((StackLayout)sender).BindingContext;
			AutoCompartidoPasajeroVO       p = (AutoCompartidoPasajeroVO)(b.Entidad);

			if(!b.IsAccion || p.Estatus != AutoCompartidoPasajeroEstatus.Solicitado)
				return;

			this.onPasajeroAccion(p.Id.Value, AutoCompartidoPasajeroEstatus.Rechazado);
        }

        void OnAccionCancelarTapped(object sender, EventArgs e)
        {
            AutoCompartidoPasajeroViewItem b = (AutoCompartidoPasajeroViewItem)((StackLayout)sender).BindingContext;
            AutoCompartidoPasajeroVO       p = (AutoCompartidoPasajeroVO)(b.Entidad);

            // Cancelling applies only to passengers already authorized.
            if(!b.IsAccion || p.Estatus != AutoCompartidoPasajeroEstatus.Autorizado)
                return;

            this.onPasajeroAccion(p.Id.Value, AutoCompartidoPasajeroEstatus.Cancelado);
        }

        async void OnAccionChatTapped(object sender, System.EventArgs e)
        {
			AutoCompartidoPasajeroViewItem m = (AutoCompartidoPasajeroViewItem)((StackLayout)sender).BindingContext;
			AutoCompartidoPasajeroVO       p = (AutoCompartidoPasajeroVO)(m.Entidad);

            // Chat checks IsAccion but not the passenger status.
            if(!m.IsAccion)
                return;

            await this.onPasajeroChat(p);
        }

        private async void Fill()
        {
            try
            {
				this.IsBusy = true;
               	this.aWaiting.Show();

				RestService restService = new RestService(this.sesion);

                // The two requests run one after the other; if either throws, neither section is
                // updated and the catch shows the message.
                AutoCompartidoViajeVO respIda    = await restService.GetAutoCompartidoHaciaTorre();
                AutoCompartidoViajeVO respVenida = await restService.GetAutoCompartidoDesdeTorre();

                if(respIda != null)
                {
                    lblTituloViajeIda.Text = respIda.NombreRuta ?? string.Empty;
                    lblDiasIda.Text = this.calcularDiasDesc(respIda.Dias);

                    this.cargarPasajeros(lstViewIda, respIda.PasajerosList);

                    layoutIda.IsVisible          = true;
                    layoutPasajerosIda.IsVisible = respIda.PasajerosList.Count > 0;
                }

                if(respVenida != null)
                {
                    lblTituloViajeVenida.Text = respVenida.NombreRuta ?? string.Empty;
                    lblDiasVenida.Text        = this.calcularDiasDesc(respVenida.Dias);

					this.cargarPasajeros(lstViewVenida, respVenida.PasajerosList);

                    layoutVenida.IsVisible          = true;
                    layoutPasajerosVenida.IsVisible = respVenida.PasajerosList.Count > 0;
                }

                this.aWaiting.Hide();
                this.IsBusy = false;
            }
            catch (Exception ex)
            {
                this.aWaiting.Hide();
                this.IsBusy = false;

                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Joins the names of the set days in weekday order, adding ", " only once s is non-empty;
        /// for example, Lunes, Miercoles and Viernes give "Lunes, Miércoles, Viernes", and no days
        /// gives an empty string.
        /// </summary>
        private string calcularDiasDesc(DiasCompartirAutoVO dias)
        {
            String s = "";

            s += dias.Lunes     ? (s.Length > 0 ? ", " : "") + "Lunes"   : "";
			s += dias.Martes    ? (s.Length > 0 ? ", " : "") + "Martes"  : "";
			s += dias.Miercoles ? (s.Length > 0 ? ", " : "") + "Miércoles"  : "";
			s += dias.Jueves    ? (s.Length > 0 ? ", " : "") + "Jueves"  : "";
			s += dias.Viernes   ? (s.Length > 0 ? ", " : "") + "Viernes" : "";
			s += dias.Sabado    ? (s.Length > 0 ? ", " : "") + "Sábado"  : "";
			s += dias.Domingo   ? (s.Length > 0 ? ", " : "") + "Domingo" : "";

            return s;
        }

		/// <summary>
		/// Rebuilds the bound collection in place: authorized passengers come first, ordered by Id
		/// and numbered from 1, and all others follow, ordered by Id with a blank seat number. For
		/// example, Ids 7 (Autorizado), 3 (Solicitado) and 5 (Autorizado) give 5 → "1", 7 → "2", 3
		/// → "".
		/// </summary>
		private void cargarPasajeros(ListView lstView, List<AutoCompartidoPasajeroVO> lista)
		{
			Int32 i = 0;

			ObservableCollection<AutoCompartidoPasajeroViewItem> items = (ObservableCollection<AutoCompartidoPasajeroViewItem>)lstView.ItemsSource;

			items.Clear();

			foreach (AutoCompartidoPasajeroVO pasajeroVO in  lista.Where(m => m.Estatus == AutoCompartidoPasajeroEstatus.Autorizado).OrderBy(m => m.Id.Value).ToList())
			{
				++i;

				AutoCompartidoPasajeroViewItem b = new AutoCompartidoPasajeroViewItem(pasajeroVO);
                b.NoLugar = i.ToString();

				items.Add(b);
			}

			foreach(AutoCompartidoPasajeroVO pasajeroVO in lista.Where(m => m.Estatus != AutoCompartidoPasajeroEstatus.Autorizado).OrderBy(m => m.Id.Value).ToList())
			{
				items.Add(new AutoCompartidoPasajeroViewItem(pasajeroVO) { NoLugar = string.Empty });
			}

			// An empty list is hidden rather than shown as an empty view.
			lstView.IsVisible = items.Count > 0;
		}

        private async void onPasajeroAccion(Int64 id, AutoCompartidoPasajeroEstatus accion)
        {
            // Ignores the tap while another request is running, so two status changes can't
            // overlap.
            if (this.IsBusy)
                return;

            try
            {
                this.IsBusy = true;
                this.aWaiting.Show();

                RestService restService = new RestService(this.sesion);

                EntidadVO<Int64> resParam = new EntidadVO<Int64> { Id = id };

				// A status other than these three sends no request but still leads to the reload
				// below.
				if(accion == AutoCompartidoPasajeroEstatus.Autorizado)
					await restService.AutorizarAutoCompartidoPasajero(resParam);
				else if(accion == AutoCompartidoPasajeroEstatus.Rechazado)
					await restService.RechazarAutoCompartidoPasajero(resParam);
				else if(accion == AutoCompartidoPasajeroEstatus.Cancelado)
					await restService.CancelarAutoCompartidoPasajero(resParam);

                // The busy state is cleared before the reload because Fill sets and clears it on
                // its own.
                this.aWaiting.Hide();
                this.IsBusy = false;

				// After the 500 ms pause, Fill is started without being awaited, so this method
				// returns while the reload is still running; errors from the reload appear in
				// Fill's own alert.
				await Task.Delay(500);

                this.Fill();
            }
            catch (Exception ex)
            {
                this.aWaiting.Hide();
                this.IsBusy = false;

                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Returns a Task so OnAccionChatTapped can await it.
        /// </summary>
        private async Task onPasajeroChat(AutoCompartidoPasajeroVO pasajeroVO)
        {
            if (this.IsBusy)
                return;

            try
            {
                this.IsBusy = true;
                this.aWaiting.Show();

                RestService restService = new RestService(this.sesion);

                EmpleadoVO empleadoVO = await restService.GetEmpleado(new EntidadVO<Int64>
                {
                    Id = pasajeroVO.PasajeroId.Value
                });

                // A chat contact needs the passenger's user id; throwing here sends the message to
                // the alert in the catch.
                if(!empleadoVO.Usuario.HasValue)
                    throw new TelvirexException("El Pasajero no tiene usuario asignado.");

                // Requests a chat contact for the passenger's user within the tenant of the
                // logged-in session.
                ChatContactoVO chatContactoVO = await restService.CreateChatRelacionAmistad(new ChatRelacionAmistadVO
                {
                    UserId   = empleadoVO.Usuario.Value,
                    TenantId = this.sesion.LoginInfo.Tenant.Id,
                });

                // The passenger description is used as the display name on the chat page.
                chatContactoVO.FriendFullName = pasajeroVO.PasajeroDesc;

                // The busy state is cleared before navigating, so the guard doesn't block actions
                // when the user comes back to this page.
                this.aWaiting.Hide();
                this.IsBusy = false;

                ChatMensajeListPage page = new ChatMensajeListPage(this.sesion, chatContactoVO, null);
                await Navigation.PushAsync(page);

                // Called only after PushAsync completes, once the page is on the navigation stack.
                page.ActivaModoDirecto();
            }
            catch (Exception ex)
            {
                this.aWaiting.Hide();
                this.IsBusy = false;

                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }
    }
}
