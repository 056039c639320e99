/*
 * Wraps one ASP.NET SignalR hub connection that carries chat traffic and turns server pushes into
 * .NET events for the rest of the app. The constructor builds the connection from a configured
 * URL, wires its lifecycle callbacks and registers handlers on the ChatHub and AbpCommonHub
 * proxies. Start must then be called with Token already set; it attaches the bearer header, opens
 * the connection and invokes register. SendMessage invokes the server once connected, and
 * CloseConnection stops and disposes the connection. IsConnected is kept in step by the lifecycle
 * callbacks and raises PropertyChanged so bound views can follow it.
 */
using ZenlaTix.VO.Chat;
using ZenlaTix.VO.Usuario;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ZenlaTix.Util
{
    public class SignalRCliente : INotifyPropertyChanged
    {
        private HubConnection _connection;
        private IHubProxy _chatHubProxy;
        private IHubProxy _abpCommonHub;
        
        /// <summary>
        /// Resolved by a configuration lookup while the object is being built, before the
        /// constructor body runs, so a failure here is not caught by the constructor's try block.
        /// </summary>
        private readonly string _url = new BD.Facade.ConfiguracionFacade().GetConfiguracionPorCodigo(BD.IConfiguracion.URL_REST).Valor;

        //*************************************
        // -> Event to receive server command
        public event EventHandler<ChatMensajeVO> OnMessageReceived;

        //*************************************
        // -> Change state event
        public event EventHandler<StateChange> OnStateChange;

        public event EventHandler<UsuarioIdentificadorVO> OnUserConnectNotification;

        //*************************************
        // -> -> Event to get messages that are read by friend
        public event EventHandler<UsuarioIdentificadorVO> OnGetAllUnreadMessagesOfUserRead;

        //*************************************
        // -> -> Event to change state of user
        public event EventHandler<UsuarioIdentificadorVO> OnGetUserStateChange;

        //*************************************
        // -> -> Event to add contacts
        public event EventHandler<ChatContactoVO> OnGetFriendshipRequest;

        public string Token { get; set; }

        /// <summary>
        /// Proxies and their On handlers are all set up here because the hub proxies must exist
        /// before the connection starts; none of this opens the connection.
        /// </summary>
        public SignalRCliente()
        {
            try
            {
                _connection = new HubConnection(_url);
                _connection.Error += (ex) =>
                {
                    WriteLine("*******************SignalR.Error: {0}", ex.Message);
                };

                // Closed and Reconnecting clear IsConnected and Reconnected sets it, so the flag
                // tracks the connection even between StateChanged notifications.
                _connection.Closed += () =>
                {
                    WriteLine("*******************SignalR.Closed");
                    IsConnected = false;
                };

                _connection.Reconnected += () =>
                {
                    WriteLine("*******************SignalR.Reconnected");
                    IsConnected = true;
                };

                _connection.Received += (payload) => WriteLine("*******************SignalR.Received {0}", payload);

                _connection.Reconnecting += () =>
                {
                    WriteLine("*******************SignalR.Reconnecting");
                    IsConnected = false;
                };

                // IsConnected becomes true only when the new state is Connected; Connecting,
                // Reconnecting and Disconnected all set it false before the raw StateChange is
                // forwarded to subscribers.
                _connection.StateChanged += (state) =>
                {
                    WriteLine("*******************SignalR.StateChanged " + state.OldState.ToString() + " to " + state.NewState.ToString());
                    IsConnected = (state.NewState == ConnectionState.Connected);
                    if (OnStateChange != null) { OnStateChange(this, state); }
                };

                _chatHubProxy = _connection.CreateHubProxy("ChatHub");
                _abpCommonHub = _connection.CreateHubProxy("AbpCommonHub");

                ////*************************************
                //// -> Event to receive server command
                _chatHubProxy.On<ChatMensajeVO>("getChatMessage", (message) =>
                {
                    WriteLine("*******************SignalR.getChatMessage: " + message.Message);
                    if (OnMessageReceived != null) { OnMessageReceived(this, message); }
                });

                //*************************************
                // -> -> Event to notify connection status changes
                _chatHubProxy.On<UsuarioIdentificadorVO, bool>("getUserConnectNotification", (user, isConnected) =>
                {
                    // The server sends the flag as a separate argument, so it is stamped onto the
                    // user object before subscribers receive it.
                    user.IsConnected = isConnected;
                    WriteLine("*******************SignalR.getUserConnectNotification: TenantId {0} UserId {1} isConnected {2}", user.TenantId, user.UserId, isConnected);
                    OnUserConnectNotification?.Invoke(this, user);
                });


                //*************************************
                // -> -> Event to notify messages are read
                _chatHubProxy.On<UsuarioIdentificadorVO>("getallUnreadMessagesOfUserRead", (user) =>
                {
                    WriteLine("*******************SignalR.getallUnreadMessagesOfUserRead: TenantId {0} UserId {1}", user.TenantId, user.UserId);

                    OnGetAllUnreadMessagesOfUserRead?.Invoke(this, user);
                });

                //*************************************
                // -> -> Event to notify change of state
                _chatHubProxy.On<UsuarioIdentificadorVO, FriendshipState>("getUserStateChange", (user, newState) =>
                {
                    WriteLine("*******************SignalR.getUserStateChange: TenantId {0} UserId {1} NewState {2}", user.TenantId, user.UserId, newState);

                    // Subscribers receive only the user; newState is written to the log but is not
                    // passed on.
                    OnGetUserStateChange?.Invoke(this, user);
                });

                //*************************************
                // -> -> Event to get a Friendship request
                _chatHubProxy.On<ChatContactoVO, bool>("getFriendshipRequest", (friendshipRequest, isOwnRequest) =>
                {
                    // As with connection notifications, the separate isOwnRequest argument is
                    // copied onto the contact object so subscribers get a single value.
                    friendshipRequest.IsOwnRequest = isOwnRequest;

                    WriteLine("*******************SignalR.getFriendshipRequest: FriendUserId {0} FriendTenantId {1} UnreadMessageCount {2} IsOnline {3} State {4} IsOwnRequest {5}", friendshipRequest.FriendUserId, friendshipRequest.FriendTenantId, friendshipRequest.UnreadMessageCount, friendshipRequest.IsOnline, friendshipRequest.State, friendshipRequest.IsOwnRequest);
                    OnGetFriendshipRequest?.Invoke(this, friendshipRequest);
                });

            }
            catch (Exception ex)
            {
                WriteLine("*******************Error SignalR: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles send chat message event.
        /// </summary>
        /// <param name="sendChatMessageInput"></param>
        public async Task SendMessage(ChatMensajeInputVO sendChatMessageInput)
        {
            // Failures are wrapped in TelvirexException and rethrown, as in Start, so the caller
            // can tell that a send failed.
            try
            {
                // Logs the current connection id before the server call.
                WriteLine(_connection.ConnectionId);
                // Invoke method on server.
                await _chatHubProxy.Invoke("SendMessage", sendChatMessageInput);

            }
            catch (Exception e)
            {
                WriteLine("*******************Error SignalR.SendMessage: " + e.Message);
                throw new Util.TelvirexException(e);
            }
        }

        /// <summary>
        /// Starts the connection
        /// </summary>
        public async Task Start()
        {
            try
            {
                // Clearing first means a repeated Start replaces the Authorization header instead
                // of adding a second one; Token must be set before this call.
                _connection.Headers.Clear();
                _connection.Headers.Add("Authorization", "Bearer " + Token);
                // Each Start gets a fresh, empty cookie container.
                _connection.CookieContainer = new CookieContainer();


               
                // Read before the connection starts.
                WriteLine("*******************SignalR.Start.ConnectionId: "+_connection.ConnectionId);
                await _connection.Start();
                // register can only be invoked once the connection is up, so it must follow Start.
                // A failure in either step is wrapped in TelvirexException and rethrown.
                await _abpCommonHub.Invoke("register");

            }
            catch (Exception e)
            {
                WriteLine("*******************Error SignalR.Start: " + e.Message);
                throw new Util.TelvirexException(e);
            }
        }

        /// <summary>
        /// Checks if connection is opened or is opening.
        /// </summary>
        /// <returns>
        /// Returns true if connection is opened or is opening, else returns false.
        /// </returns>
        public bool IsConnectedOrConnecting
        {
            // Reads the live connection state, whereas IsConnected is the flag maintained by the
            // lifecycle callbacks; Connecting counts as true here but leaves IsConnected false.
            get { return (_connection.State == ConnectionState.Connected || _connection.State == ConnectionState.Connecting); }
        }

        private bool _IsConnected { get; set; }

        /// <summary>
        /// Each assignment raises PropertyChanged named IsConnected through CallerMemberName, even
        /// when the value is unchanged.
        /// </summary>
        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                _IsConnected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// events implementing INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Exceptions thrown by PropertyChanged handlers are swallowed so that a faulty subscriber
        /// cannot break the SignalR callback that set the property.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            try
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes opened connection.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                if (_connection != null)
                {
                    // Stop is sent only while IsConnected is true; Dispose runs in every case.
                    if (IsConnected)
                    {
                        _connection.Stop();                                     // Ends the active SignalR connection by sending a stop message to the server.
                    }
                    _connection.Dispose();                                      // Release any resources used by the current SignalR connection.
                    // Clearing the field makes a second CloseConnection a no-op.
                    _connection = null;
                }
            }
            catch (Exception e)
            {
                WriteLine("*******************Error SignalR.CloseConnection: " + e.Message);
            }
        }

        private static void WriteLine(string format, params object[] args) { }

    }
}
