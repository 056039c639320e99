/*
 * Lists the session's chat contacts, keeps a SignalR hub connection for live presence and
 * messages, and opens a conversation page for each contact. The constructor binds the view model
 * and calls Init. Init loads the list through RestService, starts the hub, then runs a 30-second
 * timer that reconnects and reloads until isTimer is cleared or the page has no Parent. Hub events
 * are marshalled to the main thread and either patch rows in place or reload the whole list. The
 * open conversation page, held in mensajePage with the same hub client, takes its contact's
 * messages; other incoming messages raise a row's unread count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Xamarin.Forms;
using ZenlaTix.Util;
using ZenlaTix.VO;
using ZenlaTix.VO.Base;
using ZenlaTix.VO.Chat;
using ZenlaTix.ViewModel;

namespace ZenlaTix.Pages.Chat
{
    public partial class ChatContactoListPage : ContentPage
    {
        /// <summary>
        /// Its Token authorizes REST calls and the hub, and its tenant id goes into friendship
        /// requests.
        /// </summary>
        private SesionVO sesion;
        /// <summary>
        /// Shared hub client, created lazily by InitSignalR; CloseSignalR nulls it so the next
        /// InitSignalR builds and subscribes a new one.
        /// </summary>
        private SignalRCliente signalRCliente;
        private ChatContactoListViewModel viewModel;
        /// <summary>
        /// The pushed conversation page, or null; OnAppearing clears it when this page is shown
        /// again.
        /// </summary>
        private ChatMensajeListPage mensajePage;
        private NotificationViewModel notifications;
        private WaitViewModel aWaiting;

        /// <summary>
        /// Cleared by the back button; the timer stops on its next tick and InitSignalR becomes a
        /// no-op.
        /// </summary>
        public bool isTimer = true;

        public ChatContactoListPage(SesionVO sesion)
        {
            InitializeComponent();

            this.sesion = sesion;
            viewModel = new ChatContactoListViewModel();
            BindingContext = viewModel;
            // Shows the disconnected state until the hub reports a change.
            SetConexion(ConnectionState.Disconnected);

            aWaiting = new WaitViewModel();
            notifications = new NotificationViewModel();

            // Clears the highlight after each selection.
            lstView.ItemSelected += (sender, args) => ((ListView)sender).SelectedItem = null;

            customNavBar.Sesion = sesion;

            // Init is async void, so the constructor returns before the list and the hub are
            // ready.
            Init();
        }

        private async void Init()
        {
            IsBusy = true;
            aWaiting.Show();
            await FillList();
            await InitSignalR();
            aWaiting.Hide();
            IsBusy = false;

            // Periodic refresh: reconnects the hub and reloads the contacts while the page is in the stack.
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                // Returning false stops the timer; with Parent null the hub is closed even when
                // the back button was not used.
                if (!isTimer || Parent == null)
                {
                    CloseSignalR();
                    return false;
                }
                // Not awaited, so a tick never waits for the previous refresh; FillList returns at
                // once while a load is still running.
                Refrescar();
                return true;
            });
        }

        private async void Refrescar()
        {
            // Reconnects first, which does nothing when already connected or connecting, then
            // reloads the contacts.
            await InitSignalR();
            await FillList();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Being shown again means no conversation is open, so later incoming messages raise
            // the unread counts here.
            mensajePage = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // The timer flag is cleared before closing the hub, so no later tick reopens it.
            isTimer = false;
            CloseSignalR();
            return base.OnBackButtonPressed();
        }

        private async Task FillList()
        {
            // IsRefreshing acts as a guard: overlapping calls from the timer and hub events return
            // without loading.
            if (lstView.IsRefreshing)
                return;

            try
            {
                lstView.IsRefreshing = true;
                RestService restService = new RestService(sesion);
                var contactos = await restService.GetChatContactoList();

                // The rows are rebuilt from the server's list, not merged, so local counts and
                // online flags are replaced.
                viewModel.Items.Clear();
                foreach (var contacto in contactos)
                {
                    viewModel.Items.Add(new ChatContactoViewItem(contacto));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
            finally
            {
                lstView.IsRefreshing = false;
            }
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (ChatContactoViewItem)e.Item;
            // Clears the badge locally; the setter writes the zero through to the contact object.
            item.UnreadMessageCount = 0;
            await AbrirChat((ChatContactoVO)item.Entidad);
        }

        private async Task AbrirChat(ChatContactoVO contacto)
        {
            // The conversation gets the session, the contact and this page's hub client.
            mensajePage = new ChatMensajeListPage(sesion, contacto, signalRCliente);
            await Navigation.PushAsync(mensajePage);
            // Messages load after the push, so the page appears before its list fills.
            await mensajePage.FillList();
        }

        private async void OnBuscarButtonClicked(object sender, EventArgs e)
        {
            // Ignores an empty search and clicks while a search is running.
            if (IsBusy || sBar.Text.IsNullOrEmpty())
                return;

            try
            {
                IsBusy = true;
                aWaiting.Show();
                RestService restService = new RestService(sesion);
                // Asks for at most 20 users matching the search text.
                var usuarios = await restService.GetChatUsuarioList(new BaseGridVO() { Filter = sBar.Text, MaxResultCount = 20, SkipCount = 0 });
                aWaiting.Hide();

                // Thrown so the catch shows this text in the same alert as other failures.
                if (usuarios.Count == 0)
                    throw new TelvirexException("No se encontraron usuarios.");

                // The sheet returns the chosen name; users are matched back by name, so with two
                // equal names the first wins, and a choice matching no name ends the search.
                var nombre = await DisplayActionSheet("Agregar contacto", "Cancelar", null, usuarios.Select(m => m.Name).ToArray());
                var usuario = usuarios.FirstOrDefault(m => m.Name == nombre);
                if (usuario == null)
                {
                    IsBusy = false;
                    return;
                }

                aWaiting.Show();
                // UserId is parsed from the user's string Value; a non-numeric value throws and
                // reaches the alert.
                var contacto = await restService.CreateChatRelacionAmistad(new ChatRelacionAmistadVO()
                {
                    UserId = long.Parse(usuario.Value),
                    TenantId = sesion.LoginInfo.Tenant.Id
                });
                aWaiting.Hide();
                IsBusy = false;

                sBar.Text = "";
                // Adds the row only if that friend id is not listed yet, then opens the chat
                // either way.
                if (GetItem(contacto.FriendUserId) == null)
                    viewModel.Items.Add(new ChatContactoViewItem(contacto));

                await AbrirChat(contacto);
            }
            catch (Exception ex)
            {
                // Resets the busy state whichever step failed.
                aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        private ChatContactoViewItem GetItem(long userId)
        {
            // Matches by friend user id; null when no row has it.
            return viewModel.Items.FirstOrDefault(m => ((ChatContactoVO)m.Entidad).FriendUserId == userId);
        }

        private void SetConexion(ConnectionState estado)
        {
            // Connected maps to green, Disconnected to red, and any other state to orange, each
            // with its own text.
            viewModel.ConexionTexto = estado == ConnectionState.Connected ? "En línea" : estado == ConnectionState.Disconnected ? "Desconectado" : "Conectando...";
            viewModel.ConexionColor = estado == ConnectionState.Connected ? Color.Green : estado == ConnectionState.Disconnected ? Color.Red : Color.Orange;
        }

        #region SignalR
        private async Task InitSignalR()
        {
            // No reconnect once the page is leaving.
            if (!isTimer)
                return;
            // Handlers are attached only to a new client, so a kept client never gets them twice.
            if (signalRCliente == null)
            {
                signalRCliente = new SignalRCliente();
                // Hub callbacks arrive off the UI thread; each is marshalled to the main thread
                // before touching bound items.
                signalRCliente.OnStateChange += (sender, state) => Device.BeginInvokeOnMainThread(() => SetConexion(state.NewState));
                signalRCliente.OnMessageReceived += (sender, message) => Device.BeginInvokeOnMainThread(() => OnMensajeRecibido(message));
                signalRCliente.OnUserConnectNotification += (sender, user) => Device.BeginInvokeOnMainThread(() =>
                {
                    var item = GetItem(user.UserId);
                    if (item != null)
                        item.IsOnline = user.IsConnected;
                });
                // Read notices and state changes reload the whole list rather than patching one
                // row.
                signalRCliente.OnGetAllUnreadMessagesOfUserRead += (sender, user) => Device.BeginInvokeOnMainThread(async () => await FillList());
                signalRCliente.OnGetUserStateChange += (sender, user) => Device.BeginInvokeOnMainThread(async () => await FillList());
                signalRCliente.OnGetFriendshipRequest += (sender, contacto) => Device.BeginInvokeOnMainThread(() =>
                {
                    if (GetItem(contacto.FriendUserId) == null)
                        viewModel.Items.Add(new ChatContactoViewItem(contacto));
                });
            }

            // Keeps a live or pending connection; only a dropped one is restarted.
            if (signalRCliente.IsConnectedOrConnecting)
                return;

            try
            {
                // The token is set before every start, so each reconnect uses the session's
                // current token.
                signalRCliente.Token = sesion.Token;
                await signalRCliente.Start();
            }
            catch (TelvirexException ex)
            {
                // Only this exception type is shown in the status line; other start errors
                // propagate to the caller.
                viewModel.ConexionTexto = "Sin conexión: " + ex.Message;
                viewModel.ConexionColor = Color.Red;
            }
        }

        private async void OnMensajeRecibido(ChatMensajeVO message)
        {
            // The open conversation receives the messages of its contact, both sides.
            if (mensajePage != null && mensajePage.chatContactoVO.FriendUserId == message.TargetUserId)
            {
                await mensajePage.AddMensaje(message);
                return;
            }
            // Otherwise only messages whose Side is Receiver are counted.
            if (message.Side != ChatSide.Receiver)
                return;

            var item = GetItem(message.TargetUserId);
            if (item != null)
                item.UnreadMessageCount++;
            else
            {
                // An unknown sender triggers a full reload; the row is then looked up again and
                // may still be null.
                await FillList();
                item = GetItem(message.TargetUserId);
            }

            // A system notification is raised only while a conversation is open; with mensajePage
            // null the badge alone shows the message.
            if (mensajePage != null)
            {
                var dict = new Dictionary<string, object>();
                // The payload carries the event code and the contact's user id, both as strings.
                dict.Add("evento", "7");
                dict.Add("chatcontacto", message.TargetUserId.ToString());
                // Falls back to a fixed title when the sender is still not listed after the
                // reload.
                notifications.ShowNotification(item != null ? item.Encabezado : "Nuevo Contacto", message.Message, dict);
            }
        }

        public void CloseSignalR()
        {
            // Does nothing without a client; nulling it makes the next InitSignalR create and
            // subscribe a new one.
            if (signalRCliente != null)
            {
                signalRCliente.CloseConnection();
                signalRCliente = null;
            }
        }
        #endregion
    }
}
