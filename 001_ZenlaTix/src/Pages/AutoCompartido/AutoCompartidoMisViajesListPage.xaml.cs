/*
 * Shows the trips returned by GetMisViajesList in a bound list. Each row has a button to cancel
 * the trip and one to open a chat with the trip's employee. The constructor binds an observable
 * item collection and starts FillList; after a cancel succeeds, the list is cleared and reloaded.
 * The cancel and chat actions share the page's IsBusy flag and a wait overlay, so only one of them
 * runs at a time, while FillList is guarded by its own activity indicators. Opening a chat fetches
 * the employee, requires a user account, creates a chat friendship, then pushes the chat page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ZenlaTix.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenlaTix.VO.Chat;
using ZenlaTix.VO;
using ZenlaTix.VO.AutoCompartido;
using ZenlaTix.ViewModel;
using ZenlaTix.Pages.Chat;

namespace ZenlaTix.Pages.AutoCompartido
{
    public partial class AutoCompartidoMisViajesListPage : ContentPage
    {
        private SesionVO sesion;
        private ObservableCollection<Util.ListViewItem> Items { get; set; }

        private WaitViewModel aWaiting;

        public AutoCompartidoMisViajesListPage(SesionVO sesion)
        {
            InitializeComponent();

            this.sesion = sesion;

            //ListView
            Items = new ObservableCollection<Util.ListViewItem>();
            // The anonymous object exposes Items by name so XAML bindings can resolve it, and
            // additions to the collection appear in the list view.
            this.BindingContext = new { Items };

            aWaiting = new WaitViewModel();

            //Reset ItemSelected
            lstView.ItemSelected += (sender, args) => ((ListView)sender).SelectedItem = null;

            customNavBar.Sesion = sesion;

            // FillList is async void, so the constructor returns before data arrives while the top
            // indicator runs.
            FillList();
        }

        private async void OnChatButtonClicked(object sender, EventArgs e)
        {
            var context = ((Button)sender).BindingContext;
            // The row's BindingContext must be an AutoCompartidoViajeViewItem wrapping an
            // AutoCompartidoViajeVO, otherwise the casts throw.
            AutoCompartidoViajeVO viaje = (AutoCompartidoViajeVO)((AutoCompartidoViajeViewItem)context).Entidad;

            // The trip's employee is passed as the pasajero, so onAbrirChat looks them up by
            // EmpleadoId and labels the chat with EmpleadoDesc.
            await onAbrirChat(
                new VO.AutoCompartido.AutoCompartidoPasajeroVO()
                {
                    PasajeroId = viaje.EmpleadoId,
                    PasajeroDesc = viaje.EmpleadoDesc
                });
        }

        private async void OnCancelarButtonClicked(object sender, EventArgs e)
        {
            // Returns without action while another cancel or chat operation holds the busy flag.
            if (IsBusy)
                return;

            try
            {
                // The dialog is shown before IsBusy is set, so declining leaves the page idle with
                // nothing to undo.
                bool answer = await DisplayAlert("Confirmación", "¿Confirma que desea cancelar el viaje?", "Aceptar", "Cancelar");
                if (!answer)
                    return;

                IsBusy = true;
                aWaiting.Show();

                var context = ((Button)sender).BindingContext;
                AutoCompartidoViajeVO viaje = (AutoCompartidoViajeVO)((AutoCompartidoViajeViewItem)context).Entidad;

                RestService restService = new RestService(sesion);
                // Id.Value throws when the trip has no Id; the catch below hides the overlay,
                // clears the flag and shows the message.
                await restService.CancelarAutoCompartidoPasajeroSolicitud(new VO.Base.EntidadVO<long>() { Id = viaje.Id.Value });

                aWaiting.Hide();
                IsBusy = false;

                // refreshList is not awaited, so the reload continues after this handler returns.
                refreshList();
            }
            catch (Exception exc)
            {
                aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }

        async void FillList(bool onScroll = false)
        {
            // Running indicators double as a reentrancy guard: while a pull refresh or another
            // load is in progress, this call does nothing.
            if (lstView.IsRefreshing || aIndicatorTop.IsRunning || aIndicatorBottom.IsRunning)
                return;

            try
            {
                if (onScroll)
                {
                    layoutIndicatorBottom.IsVisible = true;
                    aIndicatorBottom.IsRunning = layoutIndicatorBottom.IsVisible;
                }
                else
                {
                    layoutIndicatorTop.IsVisible = true;
                    aIndicatorTop.IsRunning = layoutIndicatorTop.IsVisible;
                }

                // Waits 500 ms so the indicator is visible before the request starts.
                await Task.Delay(500);

                // Llamar al WebService
                RestService restService = new RestService(sesion);
                var viajesLst = await restService.GetMisViajesList();

                // Results are appended, not replaced; refreshList clears Items first when a full
                // reload is needed.
                foreach (var viaje in viajesLst)
                {
                    Items.Add(new AutoCompartidoViajeViewItem(viaje));
                }
            }
            catch (Exception exc)
            {
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
            finally
            {
                // Hides the same indicator it showed, even on failure, so later loads are not
                // blocked by the guard.
                if (onScroll)
                {
                    layoutIndicatorBottom.IsVisible = false;
                    aIndicatorBottom.IsRunning = layoutIndicatorBottom.IsVisible;
                }
                else
                {
                    layoutIndicatorTop.IsVisible = false;
                    aIndicatorTop.IsRunning = layoutIndicatorTop.IsVisible;
                }
            }
        }

        void refreshList()
        {
            Items.Clear();
            FillList();
        }

        private async Task onAbrirChat(VO.AutoCompartido.AutoCompartidoPasajeroVO pasajeroVO)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                aWaiting.Show();

                RestService restService = new RestService(sesion);

                var empleado = await restService.GetEmpleado(new VO.Base.EntidadVO<long>() { Id = pasajeroVO.PasajeroId.Value });

                // A throw here reaches the catch, which shows the message as an alert.
                if (!empleado.Usuario.HasValue)
                    throw new TelvirexException("El Empleado que comparte no tiene usuario asignado.");

                ChatRelacionAmistadVO relacion = new ChatRelacionAmistadVO();
                relacion.UserId = empleado.Usuario.Value;
                relacion.TenantId = sesion.LoginInfo.Tenant.Id;

                var chatContacto = await restService.CreateChatRelacionAmistad(relacion);

                // The contact is labelled with the trip's employee description rather than a value
                // from the server.
                chatContacto.FriendFullName = pasajeroVO.PasajeroDesc;

                // The overlay and busy flag are cleared before navigation, so the page is usable
                // again when the user returns.
                aWaiting.Hide();
                IsBusy = false;

                ChatMensajeListPage chatPage = new ChatMensajeListPage(this.sesion, chatContacto, null);
                await this.Navigation.PushAsync(chatPage);
                // ActivaModoDirecto is called only after PushAsync completes.
                chatPage.ActivaModoDirecto();
            }
            catch (Exception exc)
            {
                aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }
    }
}
