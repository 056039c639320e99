/*
 * Starts the app and routes push notifications into its pages. The constructor picks the first
 * screen: a WaitPage when launch data is present, otherwise a LoginPage that signs in
 * automatically if a user is stored. OnStart subscribes the push handlers. Each received or opened
 * payload is turned into a PushActionRouter by LoadActionPush, then either handed to an open
 * AutoCompartidoPage or sent through RedirectTo on a PrincipalPage. Every handler treats MainPage
 * as a NavigationPage, which holds because each place that assigns MainPage here wraps the page in
 * one.
 */
using ZenlaTix.BD.Facade;
using ZenlaTix.Pages;
using ZenlaTix.Pages.AutoCompartido;
using ZenlaTix.Pages.Login;
using ZenlaTix.Util;
using ZenlaTix.VO;
using ZenlaTix.VO.AutoCompartido;
using ZenlaTix.VO.Usuario;
using Newtonsoft.Json;
using Plugin.PushNotification;
using Plugin.PushNotification.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix
{
    public partial class App : Application
    {
        /// <summary>
        /// Passes null launch data, so Init takes the login branch.
        /// </summary>
        public App() : this(null) { }
        /// <summary>
        /// Init
        /// </summary>
        public App(IDictionary<string, object> data)
        {
            InitializeComponent();
            // Init is async void, so the constructor returns before its awaited steps finish; Init
            // catches its own exceptions because none could reach a caller.
            this.Init(data);
        }

        protected override void OnStart()
        {
            WriteLine("App.OnStart");
            // The push handlers are attached here rather than in the constructor, so the first
            // screen is already set when they run.
            LoadPushNotification();
        }

        protected override void OnSleep()
        {
            WriteLine("App.OnSleep");
        }

        protected override void OnResume()
        {
            WriteLine("App.OnResume");
        }

        private async void Init(IDictionary<string, object> data)
        {
            try
            {
                // A non-empty dictionary shows a WaitPage. OnNotificationOpened checks for
                // WaitPage as the root and swaps in a PrincipalPage.
                if (data != null && data.Keys.Count > 0)
                {
                    WriteLine("App.Init data!=null");
                    MainPage = new NavigationPage(new WaitPage());
                }
                else
                {
                    WriteLine("App.Init data==null");
                    // A null result means no stored user or a failed read. The LoginPage is still
                    // shown, but OnLogin is not called.
                    UsuarioVO oUsuario = this.GetUsuario();

                    LoginPage loginPage = new LoginPage(oUsuario);
                    MainPage = new NavigationPage(loginPage);

                    // Waits 100 ms after the NavigationPage is assigned, so OnLogin runs after the
                    // login page has been installed as MainPage.
                    await Task.Delay(100);
                    if (oUsuario != null)
                    {
                        WriteLine("App.Init.OnLogin");
                        loginPage.OnLogin();
                    }
                }

            }
            catch (Exception e)
            {
                WriteLine("App.Init Error: " + e.Message);
            }
        }

        private void LoadPushNotification()
        {
            WriteLine("App.LoadPushNotification");
            #region PushPlugin

            // The token is cleared on every start and filled again only when OnTokenRefresh
            // reports a token.
            SNSUtils.RegistrationId = String.Empty;
            // Any platform string other than "Android" is treated as iOS.
            SNSUtils.PlatformDevice = Device.RuntimePlatform == "Android" ? SNSUtils.Platform.Android : SNSUtils.Platform.IOS;

            CrossPushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                WriteLine("NEW TOKEN: " + p.Token);
                SNSUtils.RegistrationId = p.Token;
                // Only reads the current page for logging. A refreshed token does not change the
                // UI.
                var page = MainPage != null ? ((NavigationPage)MainPage).CurrentPage : null;
                WriteLine("CurrentPage: " + (page != null ? page.GetType().ToString() : String.Empty));
            };
            CrossPushNotification.Current.OnNotificationReceived += OnNotificationReceived;
            CrossPushNotification.Current.OnNotificationOpened += OnNotificationOpened;
            CrossPushNotification.Current.OnNotificationDeleted += (s, p) =>
            {
                WriteLine("Dismissed");
            };
            CrossPushNotification.Current.OnNotificationError += (s, p) =>
            {
                WriteLine("App.OnNotificationError: " + p.Message);
            };

            #endregion
        }

        private void OnNotificationReceived(object source, PushNotificationDataEventArgs p)
        {
            WriteLine("App.OnNotificationReceived");
            // On Android a missing "priority" key is added as "high" before parsing. The key is
            // put into p.Data itself, and LoadActionPush does not read it.
            if (Device.RuntimePlatform == "Android" && !p.Data.ContainsKey("priority"))
            {
                p.Data.Add("priority", "high");
            }

            var pushActionRouter = LoadActionPush(p.Data);

            // Received notifications act only for the two auto-share events, and only when a page
            // is showing. All other events wait until the user opens the notification.
            if (MainPage != null && pushActionRouter != null)
            {
                if (pushActionRouter.Evento == PushActionRouterEvento.SolicitudAuto ||
                    pushActionRouter.Evento == PushActionRouterEvento.PasajeroCancelaSolicitud)
                {
                    // The page lookup and call are marshalled to the main thread, because the
                    // event may arrive on another thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var page = ((NavigationPage)MainPage).CurrentPage;
                        // This is an exact type match, so a subclass of AutoCompartidoPage would
                        // not receive the push. A missing id is passed as 0.
                        if (page.GetType() == typeof(AutoCompartidoPage))
                        {
                            ((AutoCompartidoPage)page).OnReceivePush(pushActionRouter.AutoCompartidoId ?? 0);
                        }
                    });
                }
            }
        }

        private async void OnNotificationOpened(object source, PushNotificationResponseEventArgs p)
        {
            WriteLine("App.OnNotificationOpened");
            try
            {
                // Opened notifications are ignored when no stored user is found, since building a
                // PrincipalPage needs the user.
                UsuarioVO oUsuario = this.GetUsuario();
                if (oUsuario == null)
                {
                    return;
                }
                var pushActionRouter = LoadActionPush(p.Data);
                if (pushActionRouter != null)
                {
                    WriteLine("App.OnNotificationOpened pushActionRouter");
                    PrincipalPage principalPage = null;
                    if (MainPage != null)
                    {
                        // The root page decides the path. PrincipalPage reuses the running stack,
                        // WaitPage builds a new session, and any other root, such as the login
                        // page, drops the notification.
                        if (((NavigationPage)MainPage).RootPage.GetType() == typeof(PrincipalPage))
                        {
                            WriteLine("App.OnNotificationOpened MainPage.PrincipalPage");
                            principalPage = ((PrincipalPage)((NavigationPage)MainPage).RootPage);
                            // PushRouter.Principal is shared state that points at whichever
                            // PrincipalPage will handle the redirect.
                            PushRouter.Principal = principalPage;
                            // Chat pages still on the stack have their SignalR connections closed
                            // before they are popped. The contact list also has its timer flag
                            // cleared.
                            foreach (Page p1 in principalPage.Navigation.NavigationStack)
                            {
                                if (p1.GetType() == typeof(Pages.Chat.ChatContactoListPage))
                                {
                                    ((Pages.Chat.ChatContactoListPage)p1).isTimer = false;
                                    ((Pages.Chat.ChatContactoListPage)p1).CloseSignalR();
                                }
                                else if (p1.GetType() == typeof(Pages.Chat.ChatMensajeListPage))
                                {
                                    ((Pages.Chat.ChatMensajeListPage)p1).CloseSignalR();
                                }
                            }
                            // Pops back to the PrincipalPage, so RedirectTo pushes the target page
                            // on top of the root instead of on top of an old chat or detail page.
                            await principalPage.Navigation.PopToRootAsync();
                        }
                        else if (((NavigationPage)MainPage).RootPage.GetType() == typeof(WaitPage))
                        {
                            WriteLine("App.OnNotificationOpened MainPage.WaitPage");
                            // The session is built from the stored user because the app was
                            // started with push data and never went through the login page.
                            principalPage = new PrincipalPage(new SesionVO() { Usuario = oUsuario });
                            PushRouter.Principal = principalPage;
                            MainPage = new NavigationPage(principalPage);
                            WriteLine("App.OnNotificationOpened MainPage.WaitPage Delay");
                            // Waits a fixed 3000 ms after replacing MainPage, then awaits
                            // OnProcesoRegistro. The redirect below runs only after both finish.
                            await Task.Delay(3000);
                            WriteLine("App.OnNotificationOpened MainPage.WaitPage OnProcesoRegistro1");
                            await principalPage.OnProcesoRegistro(oUsuario);
                            WriteLine("App.OnNotificationOpened MainPage.WaitPage OnProcesoRegistro2");
                        }
                        else
                        {
                            WriteLine("App.OnNotificationOpened MainPage.Other");
                            return;
                        }
                    }
                    // principalPage is still null here only when MainPage was null.
                    if (principalPage == null)
                    {
                        WriteLine("App.OnNotificationOpened page=null");
                        return;
                    }
                    // Reached only when a PrincipalPage was found or created above.
                    this.RedirectTo(pushActionRouter, principalPage);
                }
            }
            catch (Exception e)
            {
                WriteLine("App.OnNotificationOpened Error: " + e.Message);
            }
        }

        /// <summary>
        /// Returns null for null data, a missing or unknown "evento", failed required fields, or
        /// any exception. Callers treat null as "do nothing".
        /// </summary>
        private PushActionRouter LoadActionPush(IDictionary<string, object> data)
        {
            PushActionRouter pushActionRouter = null;

            try
            {
                if (data != null)
                {
                    // The payload is serialized to JSON and read back as Dictionary<string,
                    // string>, so every value is reached as a string. A value that cannot be read
                    // as a string makes deserialization throw, and the catch below then returns
                    // null.
                    var json = JsonConvert.SerializeObject(data);
                    WriteLine(string.Concat("App.LoadActionPush SerializeObject: ", json));
                    Dictionary<string, string> oJsonObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

                    string idEvento = oJsonObject.GetDictionaryValue("evento");
                    if (!idEvento.IsNullOrEmpty())
                    {

                        if (idEvento == "1")
                        {
                            string autoCompartidoTipo = oJsonObject.GetDictionaryValue("autocompartidotipo");
                            string autoCompartidoId = oJsonObject.GetDictionaryValue("autocompartidoid");
                            // Event "1" needs a type of "1" or "2" and a non-empty id. For
                            // example,
                            // {"evento":"1","autocompartidotipo":"2","autocompartidoid":"45"}
                            // gives SolicitudAuto, Regreso, id 45, while a type of "3" leaves the
                            // result null.
                            if ((autoCompartidoTipo == "1" || autoCompartidoTipo == "2") && !autoCompartidoId.IsNullOrEmpty())
                            {
                                pushActionRouter = new PushActionRouter()
                                {
                                    Evento = PushActionRouterEvento.SolicitudAuto,
                                    AutoCompartidoTipo = autoCompartidoTipo == "1" ? AutoCompartidoTipo.Ida : AutoCompartidoTipo.Regreso,
                                    AutoCompartidoId = long.Parse(autoCompartidoId)
                                };
                            }
                        }
                        else if (idEvento == "2")
                        {
                            // Events "2", "3", "4", "6" and "8" carry no extra fields, so only the
                            // event is set.
                            pushActionRouter = new PushActionRouter()
                            { Evento = PushActionRouterEvento.AutorizaSolicitud };
                        }
                        else if (idEvento == "3")
                        {
                            pushActionRouter = new PushActionRouter()
                            { Evento = PushActionRouterEvento.RechazaSolicitud };
                        }
                        else if (idEvento == "4")
                        {
                            pushActionRouter = new PushActionRouter()
                            { Evento = PushActionRouterEvento.CancelaSolicitud };
                        }
                        else if (idEvento == "5")
                        {
                            string autoCompartidoTipo = oJsonObject.GetDictionaryValue("autocompartidotipo");
                            string autoCompartidoId = oJsonObject.GetDictionaryValue("autocompartidoid");
                            // Event "5" applies the same type and id rules as event "1", but
                            // yields PasajeroCancelaSolicitud.
                            if ((autoCompartidoTipo == "1" || autoCompartidoTipo == "2") && !autoCompartidoId.IsNullOrEmpty())
                            {
                                pushActionRouter = new PushActionRouter()
                                {
                                    Evento = PushActionRouterEvento.PasajeroCancelaSolicitud,
                                    AutoCompartidoTipo = autoCompartidoTipo == "1" ? AutoCompartidoTipo.Ida : AutoCompartidoTipo.Regreso,
                                    AutoCompartidoId = long.Parse(autoCompartidoId)
                                };
                            }
                        }
                        else if (idEvento == "6")
                        {
                            pushActionRouter = new PushActionRouter()
                            { Evento = PushActionRouterEvento.DejarCompartir };
                        }
                        else if (idEvento == "7")
                        {
                            // For event "7" the chat contact is optional. When it is empty, a
                            // MensajeChat router with a null ChatContacto is still returned.
                            string idContactoChat = oJsonObject.GetDictionaryValue("chatcontacto");
                            long? idContact = null;
                            if (!idContactoChat.IsNullOrEmpty())
                            {
                                idContact = long.Parse(idContactoChat);
                            }
                            pushActionRouter = new PushActionRouter()
                            {
                                Evento = PushActionRouterEvento.MensajeChat,
                                ChatContacto = idContact
                            };
                        }
                        else if (idEvento == "8")
                        {
                            pushActionRouter = new PushActionRouter()
                            { Evento = PushActionRouterEvento.ModificaViaje };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged with its stack trace, and the method falls through to return
                // null.
                WriteLine(string.Concat("App.LoadActionPush Error: ", e.Message, " ", e.StackTrace));
            }

            return pushActionRouter;
        }
        /// <summary>
        /// Ida opens OnCompartirHaciaDrataTia and Regreso opens OnCompartirDesdeDrataTia. Events 2,
        /// 3, 4, 6 and 8 all open OnMisViajes.
        /// </summary>
        private void RedirectTo(PushActionRouter pushActionRouter, PrincipalPage page)
        {
            WriteLine("App.RedirectTo");
            try
            {
                // An AutoCompartidoTipo other than Ida or Regreso opens nothing. LoadActionPush
                // only ever sets those two values for the events that carry a type.
                if (pushActionRouter.Evento == PushActionRouterEvento.SolicitudAuto)
                {
                    if (pushActionRouter.AutoCompartidoTipo == AutoCompartidoTipo.Ida)
                    {
                        page.OnCompartirHaciaDrataTia();
                    }
                    else if (pushActionRouter.AutoCompartidoTipo == AutoCompartidoTipo.Regreso)
                    {
                        page.OnCompartirDesdeDrataTia();
                    }
                }
                else if (pushActionRouter.Evento == PushActionRouterEvento.AutorizaSolicitud)
                {
                    page.OnMisViajes();
                }
                else if (pushActionRouter.Evento == PushActionRouterEvento.RechazaSolicitud)
                {
                    page.OnMisViajes();
                }
                else if (pushActionRouter.Evento == PushActionRouterEvento.CancelaSolicitud)
                {
                    page.OnMisViajes();
                }
                else if (pushActionRouter.Evento == PushActionRouterEvento.PasajeroCancelaSolicitud)
                {
                    if (pushActionRouter.AutoCompartidoTipo == AutoCompartidoTipo.Ida)
                    {
                        page.OnCompartirHaciaDrataTia();
                    }
                    else if (pushActionRouter.AutoCompartidoTipo == AutoCompartidoTipo.Regreso)
                    {
                        page.OnCompartirDesdeDrataTia();
                    }
                }
                else if (pushActionRouter.Evento == PushActionRouterEvento.DejarCompartir)
                {
                    page.OnMisViajes();
                }
                else if (pushActionRouter.Evento == PushActionRouterEvento.MensajeChat)
                {
                    // A chat event without a contact id opens no page.
                    if (pushActionRouter.ChatContacto != null)
                    {
                        page.OnContactoChat(pushActionRouter.ChatContacto.Value);
                    }
                }
                else if (pushActionRouter.Evento == PushActionRouterEvento.ModificaViaje)
                {
                    page.OnMisViajes();
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown by the page navigation methods are swallowed here, so a failed
                // redirect leaves the user on the PrincipalPage.
                WriteLine("App.RedirectTo Error: " + e.Message);
            }
        }

        /// <summary>
        /// Both Init and OnNotificationOpened get null back when the facade throws, and they treat
        /// it the same as having no stored user.
        /// </summary>
        private UsuarioVO GetUsuario()
        {
            UsuarioVO oUsuario = null;
            try
            {
                UsuarioFacade oUsuarioFacade = new UsuarioFacade();
                oUsuario = oUsuarioFacade.GetUsuario();
            }
            catch (Exception e)
            {
                WriteLine("App.GetUsuario Error: " + e.Message);
            }
            return oUsuario;
        }

        /// <summary>
        /// The body is empty, so every diagnostic message passed through this method is discarded.
        /// </summary>
        private void WriteLine(string message)
        {
        }
    }
}
