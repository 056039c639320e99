/*
 * Shows the conversation with one contact: it loads the messages over REST into an observable list
 * bound to the list view, marks them read, and appends messages pushed through a SignalR hub
 * client. The caller may pass the hub client in. After ActivaModoDirecto the page builds its own
 * client instead: it fetches the contact list first, so that messages for other contacts raise a
 * notification with the sender's name, then starts the hub, then fills the list. Outgoing text
 * goes through the hub client, not REST. The entry and send button start disabled when no client
 * is supplied, and after each send they follow the client's connection state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZenlaTix.VO;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using ZenlaTix.Util;
using ZenlaTix.VO.Chat;
using ZenlaTix.ViewModel;

namespace ZenlaTix.Pages.Chat
{
	public partial class ChatMensajeListPage : ContentPage
	{
        /// <summary>
        /// Session whose token and login info feed every RestService created here and the fields of
        /// each outgoing message.
        /// </summary>
        private SesionVO sesion;
        /// <summary>
        /// May be null: CloseSignalR clears it, and InitSignalR creates a new client when it is
        /// null.
        /// </summary>
        private SignalRCliente SignalRCliente;
        /// <summary>
        /// Set as MensajesListView's ItemsSource in the constructor, so adding to or clearing this
        /// collection updates the view directly.
        /// </summary>
        public ObservableCollection<ListViewItem> Items { get; set; }
        /// <summary>
        /// Built once in the constructor and reused by every FillList, so each fetch asks for the
        /// same friend user and tenant pair.
        /// </summary>
        private ChatMensajeFiltroVO filtroVO;
        public ChatContactoVO chatContactoVO { get; private set; }
        /// <summary>
        /// Filled by GetContactoList and only read by the hub message handler to find a display
        /// name for notifications.
        /// </summary>
        private List<ChatContactoVO> contactoList;
        private NotificationViewModel notifications;
        private WaitViewModel aWaiting;

        /// <summary>
        /// Called after the base back handling; its return value is ignored, and the page returns
        /// the base result.
        /// </summary>
        public Func<object, bool> OnBackButtonPressedEvent { get; set; }

        public ChatMensajeListPage(SesionVO sesionVO, ChatContactoVO chatContactoVO, SignalRCliente SignalRCliente)
		{
			InitializeComponent();
            sesion = sesionVO;
            this.chatContactoVO = chatContactoVO;
            this.SignalRCliente = SignalRCliente;

            lblContacto.Text = chatContactoVO.FriendFullName;

            Items = new ObservableCollection<ListViewItem>();
            MensajesListView.ItemsSource = Items;
            // Selection is cleared at once, so messages act as rows that cannot be selected.
            MensajesListView.ItemSelected += delegate (object sender, SelectedItemChangedEventArgs args)
            {
                MensajesListView.SelectedItem = null;
            };

            filtroVO = new ChatMensajeFiltroVO() {
                UserId=chatContactoVO.FriendUserId,
                TenantId=chatContactoVO.FriendTenantId,
                ConvertirFechas=true,
            };

            customNavBar.Sesion = this.sesion;

            this.notifications = new NotificationViewModel();
            this.contactoList = new List<ChatContactoVO>();
            this.aWaiting = new WaitViewModel();

            // With no hub client the page can show messages but cannot send until InitSignalR
            // connects one.
            if (SignalRCliente == null)
            {
                MensajeEntry.IsEnabled = false;
                EnviaMensajeButton.IsEnabled = false;
            }

        }

        /// <summary>
        /// Replaces Items with the server's messages, scrolls to the newest one and marks the
        /// conversation read; the IsRefreshing check stops a second call from running while one is
        /// still refreshing.
        /// </summary>
        public async Task FillList()
        {
            if (this.MensajesListView.IsRefreshing) return;
            try
            {
                this.MensajesListView.BeginRefresh();
                await Task.Delay(500);

                WriteLine("Buscando mensajes");
                var service = new RestService(sesion);
                var result = await service.GetChatMensajeList(this.filtroVO);
                WriteLine("Mensajes encontrados");

                var width = Application.Current.MainPage.Width;
                
                // With zero results the items already shown stay in place and nothing is marked
                // read.
                if (result.Count > 0)
                {
                    ChatMensajeViewItem last = null;

                    // Clearing happens only after a successful, non-empty response, so a failed
                    // request leaves the previous messages on screen.
                    Items.Clear();

                    WriteLine("Iterando mensajes");
                    foreach (var mensajeVO in result)
                    {
                        last = new ChatMensajeViewItem(mensajeVO);
                        Items.Add(last);

                    }

                    WriteLine("Iterando mensajes completo");
                    // last cannot be null here because the loop ran at least once.
                    MensajesListView.ScrollTo(last, ScrollToPosition.End, false);
                    WriteLine("Arbol scroll");

                    await this.MarcarLeidos();
                }
                
                WriteLine("Buscando mensajes fin");

            }
            catch (Exception ex)
            {
                WriteLine("Error {0}", ex.Message);
                await this.DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
            finally
            {
                // Runs on error too, so IsRefreshing is reset and later calls are not blocked by
                // the guard.
                this.MensajesListView.EndRefresh();
            }
        }

        /// <summary>
        /// Tells the server that the messages from this contact's user and tenant are read;
        /// failures are swallowed and reported only through the false result, which the callers
        /// here do not check.
        /// </summary>
        public async Task<Boolean> MarcarLeidos()
        {
            try
            {
                WriteLine("Marcar leidos");

                var service = new RestService(this.sesion);

                await service.MarkChatMensajes(new ChatMensajeVO
                {
                    UserId = this.chatContactoVO.FriendUserId,
                    TenantId =this.chatContactoVO.FriendTenantId                    
                });

                WriteLine("Marcar leidos OK");
                return true;
            }
            catch (Exception ex)
            {
                WriteLine("Error {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Requires CreationTimeMobile to have a value, since Nullable.Value throws otherwise; the
        /// mobile timestamp becomes the CreationTime used for display.
        /// </summary>
        public async Task AddMensaje(ChatMensajeVO message)
        {
            message.CreationTime = message.CreationTimeMobile.Value;

            // Hub callbacks arrive off the main thread, and the list may only change on it.
            await Device.InvokeOnMainThreadAsync(() => Items.Add(new ChatMensajeViewItem(message)));
            // Each message added this way also triggers one MarkChatMensajes request, so messages
            // that arrive while the page is open are marked read right away.
            await this.ActualizaScroll();

            await this.MarcarLeidos();
        }

        /// <summary>
        /// Waits 100 ms, then scrolls to the last item on the main thread; with an empty list
        /// lastItem is null.
        /// </summary>
        public async Task ActualizaScroll()
        {
            await Task.Delay(100);
            Device.BeginInvokeOnMainThread(() =>
            {
                var lastItem = Items.LastOrDefault();
                MensajesListView.ScrollTo(lastItem, ScrollToPosition.MakeVisible, false);
            });
        }

        async void OnEnviarMensajeButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Blank or whitespace-only input is ignored and the controls are left unchanged.
                if (String.IsNullOrEmpty(MensajeEntry.Text) || String.IsNullOrWhiteSpace(MensajeEntry.Text))
                {
                    return;
                }
                // Disabled during the send so the same text cannot be sent twice while the hub
                // call is pending.
                MensajeEntry.IsEnabled = false;
                EnviaMensajeButton.IsEnabled = false;

                // Without a token nothing is sent, but the finally block still re-enables the
                // controls from the connection state.
                if (!String.IsNullOrEmpty(sesion.Token))
                {
                    // A ProfilePictureId that is not a valid GUID string is sent as a null Guid.
                    var result = Guid.TryParse(sesion.LoginInfo.User.ProfilePictureId, out Guid resultGuid);

                    var dispatch = new ChatMensajeInputVO
                    {
                        TenantId = sesion.LoginInfo.Tenant.Id,
                        UserId = chatContactoVO.FriendUserId,
                        UserName = sesion.LoginInfo.User.UserName,
                        TenancyName = sesion.LoginInfo.Tenant.TenancyName,

                        ProfilePictureId = result ? resultGuid : new Guid?(),
                        Message = MensajeEntry.Text,
                    };

                    // Nothing is added to Items here; with the handler from InitSignalR, the
                    // message appears when the hub reports it back with ChatSide.Sender for this
                    // contact.
                    await this.SignalRCliente.SendMessage(dispatch);
                    this.MensajeEntry.Text = "";
                    await this.ActualizaScroll();
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Aviso", ex.Message, "Ok");
            }
            finally
            {
                MensajeEntry.IsEnabled = this.SignalRCliente.IsConnected;
                EnviaMensajeButton.IsEnabled = this.SignalRCliente.IsConnected;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The base result is what the platform gets; the event is called only for its side
            // effect.
            bool x = base.OnBackButtonPressed();

            if (OnBackButtonPressedEvent != null)
            {
                OnBackButtonPressedEvent(this);
            }

            return x;
        }
        

        /// <summary>
        /// Order matters: contacts load first so that notifications can show names, the hub starts
        /// next, and the messages are fetched last. Both the hardware back button and the custom
        /// nav bar back button close the connection.
        /// </summary>
        public async void ActivaModoDirecto()
        {
            this.OnBackButtonPressedEvent = (object obj) => {
                WriteLine("ChatMensajeListPage.OnBackButtonPressedEvent");
                this.CloseSignalR();
                return true;
            };

            this.customNavBar.OnBackButtonPressed = (object obj) => {
                WriteLine("ChatMensajeListPage.CustomNavBar.OnBackButtonPressed");
                this.CloseSignalR();
                return true;
            };

            this.IsBusy = true;
            this.aWaiting.Show();
            await this.GetContactoList();
            await this.InitSignalR();
            this.IsBusy = false;
            this.aWaiting.Hide();
            await Task.Delay(500);
            await this.FillList();
            
        }

        /// <summary>
        /// Setting the field to null makes repeated calls harmless and lets InitSignalR build a
        /// fresh client later.
        /// </summary>
        public void CloseSignalR()
        {
            if(this.SignalRCliente!=null)
            {
                WriteLine("ChatMensajeListPage.CloseSignalR");
                this.SignalRCliente.CloseConnection();
                this.SignalRCliente = null;
            }
        }

        /// <summary>
        /// Creates a client and attaches its handlers only when none exists, so a client passed to
        /// the constructor gets no handlers from here. It then starts the connection unless the
        /// client is already connected or connecting.
        /// </summary>
        private async Task InitSignalR()
        {
            WriteLine("InitSignalR");
            if (this.SignalRCliente == null)
            {
                this.SignalRCliente = new SignalRCliente();

                this.SignalRCliente.OnMessageReceived += async (object sender, ChatMensajeVO message) =>
                {                    
                    // A received message for a different contact only raises a notification,
                    // titled with that contact's FriendFullName if contactoList has it and "Nuevo
                    // Contacto" otherwise.
                    if (message.Side == ChatSide.Receiver && this.chatContactoVO.FriendUserId != message.TargetUserId)
                    {
                        var dict = new Dictionary<string, object>();
                        dict.Add("evento", "7");
                        dict.Add("chatcontacto", message.TargetUserId.ToString());
                        
                        var contacto = (from m in this.contactoList where m.FriendUserId == message.TargetUserId select m).FirstOrDefault();
                        if(contacto!=null)
                        {
                            WriteLine("Contacto ShowNotification");
                            this.notifications.ShowNotification(contacto.FriendFullName, message.Message, dict);
                        }else
                        {
                            WriteLine("Contacto ShowNotification");
                            this.notifications.ShowNotification("Nuevo Contacto", message.Message, dict);
                        }
                        
                    }

                    // For example, with FriendUserId 5: a message with TargetUserId 5 on either
                    // side is appended, while TargetUserId 8 with Side Receiver only notifies and
                    // Side Sender with TargetUserId 8 is ignored.
                    if ((message.Side == ChatSide.Receiver && this.chatContactoVO.FriendUserId == message.TargetUserId) ||
                       (message.Side == ChatSide.Sender && this.chatContactoVO.FriendUserId == message.TargetUserId))
                    {
                        await this.AddMensaje(message);
                    }

                };

                this.SignalRCliente.OnStateChange += delegate (object sender, StateChange state)
                {
                    // On every state change the session token replaces the one fetched by
                    // CheckLoginAsync before Start.
                    this.SignalRCliente.Token = this.sesion.Token;
                };

            }


            if (!this.SignalRCliente.IsConnectedOrConnecting)
            {
                try
                {
                    this.IsBusy = true;
                    var checkLogin = new RestService();
                    // A fresh token is requested for the session user before each connection
                    // attempt.
                    var token = await checkLogin.CheckLoginAsync(sesion.Usuario);
                    this.SignalRCliente.Token = token;
                    await this.SignalRCliente.Start();
                    // The controls follow the result of Start: they are enabled only if the client
                    // reports being connected.
                    this.MensajeEntry.IsEnabled = this.SignalRCliente.IsConnected;
                    this.EnviaMensajeButton.IsEnabled = this.SignalRCliente.IsConnected;
                }
                catch (System.Net.WebException ex)
                {
                    WriteLine("Error {0} {1}", ex.Message, "");
                }
                catch (Exception ex)
                {
                    WriteLine("Error {0}", ex.Message);
                }
            }

        }

        /// <summary>
        /// Reloads contactoList and, if this contact is in it, takes the server's FriendFullName
        /// for the header label.
        /// </summary>
        private async Task GetContactoList()
        {
            try {
                // Reset first, so a failed request leaves an empty list and notifications fall
                // back to the generic title.
                this.contactoList = new List<ChatContactoVO>();

                var service = new RestService(this.sesion);

                this.contactoList = await service.GetChatContactoList();

                var finded = (from m in this.contactoList where m.FriendUserId == this.chatContactoVO.FriendUserId select m).FirstOrDefault();
                if(finded!=null)
                {
                    this.chatContactoVO.FriendFullName = finded.FriendFullName;
                    lblContacto.Text = this.chatContactoVO.FriendFullName;
                }
                
            }
            catch (Exception ex)
            {
                this.WriteLine(ex.Message);
                await this.DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        #region UTIL
        private void WriteLine(string message)
        {
        }

        private void WriteLine(string format, params object[] args)
        {
        }

        #endregion
    }
}
