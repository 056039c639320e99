/*
 * Tests the chat screens with the device signed in as one seed user, while other users connect
 * in-process through SignalRCliente and queue what their hub connection receives as strings.
 * Conectar signs in over REST and starts a hub client with the token. Enviar sends a message
 * through that client to a user id, here 1, the device's user. Correr runs such work on the thread
 * pool while the device waits for it, and Ver waits for text on the printed screen.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Xamarin.Forms;
using Xunit;
using ZenlaTix.Pages.Chat;
using ZenlaTix.Util;
using ZenlaTix.VO.Chat;

namespace ZenlaTix.Tests
{
    public class ChatTests
    {
        // The other user, driven in-process through the app's own classes; what its hub connection receives goes to eventos.
        internal static SignalRCliente Conectar(Dispositivo d, string usuario, ConcurrentQueue<string> eventos)
        {
            return Correr(d, async () =>
            {
                // The token from CheckLoginAsync authenticates the hub client.
                var token = await new RestService().CheckLoginAsync(Entorno.Usuario(usuario));
                var cliente = new SignalRCliente { Token = token };
                // A message is queued as side and text, e.g. "Receiver Hola Paula" when the device
                // user sends "Hola Paula". Presence is queued as the user id plus "en línea" or
                // "desconectado", e.g. "1 en línea".
                cliente.OnMessageReceived += (s, m) => eventos.Enqueue(m.Side + " " + m.Message);
                cliente.OnUserConnectNotification += (s, u) => eventos.Enqueue(u.UserId + (u.IsConnected ? " en línea" : " desconectado"));
                await cliente.Start();
                return cliente;
            });
        }

        internal static void Enviar(Dispositivo d, SignalRCliente cliente, long destino, string texto)
        {
            // TenantId is fixed at 1; the lambda returns true only because Correr needs a result.
            Correr(d, async () => { await cliente.SendMessage(new ChatMensajeInputVO { TenantId = 1, UserId = destino, Message = texto }); return true; });
        }

        static T Correr<T>(Dispositivo d, Func<Task<T>> trabajo)
        {
            var tarea = Task.Run(trabajo);
            // Fails the test when the work is not done within Esperar's limit of 20; Result then
            // rethrows any fault wrapped in an AggregateException.
            Assert.True(d.Esperar(() => tarea.IsCompleted, 20));
            return tarea.Result;
        }

        /// <summary>
        /// Polls the printed screen until it holds the text, with a limit of 10.
        /// </summary>
        static bool Ver(Dispositivo d, string texto) => d.Esperar(() => d.Pantalla().Contains(texto), 10);

        [Fact]
        public void J18_ContactosDeChat()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            var pantalla = d.Ejecutar("tap \"Chat\"");
            Assert.IsType<ChatContactoListPage>(d.PaginaActual);
            // Before the passenger connects, her row shows her offline with no unread messages.
            // Her connecting and then her message update that same row live to online and 1
            // unread.
            Assert.Contains("5.0 \"Paula Pasajera\" | \"0 sin leer\" | \"Desconectado\"", pantalla);
            Assert.Contains("Label \"En línea\"", pantalla);
            var eventos = new ConcurrentQueue<string>();
            var paula = Conectar(d, "pasajero", eventos);
            Assert.True(Ver(d, "\"Paula Pasajera\" | \"0 sin leer\" | \"En línea\""), d.Pantalla());
            Enviar(d, paula, 1, "Hola Carlos");
            Assert.True(Ver(d, "\"Paula Pasajera\" | \"1 sin leer\" | \"En línea\""), d.Pantalla());
            d.Ejecutar("type \"Buscar usuario\" Tomás");
            // A user found by name is offered in an action sheet; choosing that user opens a
            // conversation and adds the contact to the list.
            Assert.Contains("[action sheet] \"Agregar contacto\" choose: \"Tomás Tercero\"", d.Ejecutar("tap \"Agregar\""));
            d.Ejecutar("choose Tomás Tercero");
            Assert.True(d.Esperar(() => d.PaginaActual is ChatMensajeListPage));
            Assert.Contains("Label \"Tomás Tercero\"", d.Pantalla());
            pantalla = d.Ejecutar("back");
            Assert.Contains("\"Tomás Tercero\" | \"0 sin leer\" | \"Desconectado\"", pantalla);
            pantalla = d.Ejecutar("row 5 0");
            Assert.Contains("Label \"Paula Pasajera\"", pantalla);
            // Opening the passenger's row shows her earlier message as row 0 of list 3.
            Assert.Contains("3.0 \"Hola Carlos\"", pantalla);
            paula.CloseConnection();
        }

        [Fact]
        public void J19_ConversacionDeChat()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            var eventos = new ConcurrentQueue<string>();
            var paula = Conectar(d, "pasajero", eventos);
            paula.OnGetAllUnreadMessagesOfUserRead += (s, u) => eventos.Enqueue(u.UserId + " leyó");
            Enviar(d, paula, 1, "Buenos días");
            d.Ejecutar("tap \"Menú\"");
            d.Ejecutar("tap \"Chat\"");
            var pantalla = d.Ejecutar("row 5 0");
            Assert.Contains("3.0 \"Buenos días\"", pantalla);
            // Opening the conversation marks it read, and the passenger's client receives the read
            // event for user 1.
            Assert.True(d.Esperar(() => eventos.Contains("1 leyó")));
            d.Ejecutar("type 5 Hola Paula");
            // Tapping element 6 sends the editor text: it becomes row 3.1, the editor empties, and
            // the passenger receives it as Receiver.
            pantalla = d.Ejecutar("tap 6");
            Assert.Contains("3.1 \"Hola Paula\"", pantalla);
            Assert.Contains("5 Editor \"\"", pantalla);
            Assert.True(d.Esperar(() => eventos.Contains("Receiver Hola Paula")));
            Enviar(d, paula, 1, "¿A qué hora?");
            // An incoming message is appended as row 3.2 while the page is open.
            Assert.True(Ver(d, "3.2 \"¿A qué hora?\""), d.Pantalla());
            paula.CloseConnection();
            // With the server gone the send fails: the user is told and the text stays.
            servidor.Dispose();
            d.Ejecutar("type 5 ¿Me lees?");
            pantalla = d.Ejecutar("tap 6");
            Assert.Contains("[alert] \"Aviso\"", pantalla);
            Assert.Contains("5 Editor \"¿Me lees?\"", pantalla);
        }

        [Fact]
        public void J21_AbrirUnaNotificacion()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            var eventos = new ConcurrentQueue<string>();
            var paula = Conectar(d, "pasajero", eventos);
            d.Ejecutar("tap \"Chat\"");
            Assert.True(d.Esperar(() => eventos.Contains("1 en línea")));
            d.Ejecutar("open evento=7 chatcontacto=2");
            // Opening a notification with event 7 and contact 2 reconnects the device's hub
            // client, so the passenger sees online, offline, online. The chat page then sits above
            // one other page.
            Assert.True(d.Esperar(() => d.PaginaActual is ChatMensajeListPage && eventos.Count(e => e == "1 en línea") == 2, 15), d.Pantalla());
            Assert.Equal(new[] { "1 en línea", "1 desconectado", "1 en línea" }, eventos);
            Assert.Equal(2, d.PaginaActual.Navigation.NavigationStack.Count);
            d.Ejecutar("type 5 Voy en camino");
            Assert.Contains("3.0 \"Voy en camino\"", d.Ejecutar("tap 6"));
            Assert.True(d.Esperar(() => eventos.Contains("Receiver Voy en camino")));
            d.Ejecutar("back");
            // Leaving the chat page disconnects again, which gives the second "1 desconectado".
            Assert.True(d.Esperar(() => eventos.Count(e => e == "1 desconectado") == 2), string.Join(",", eventos));
            Assert.IsType<Pages.PrincipalPage>(d.PaginaActual);
            paula.CloseConnection();
        }

        [Fact]
        public void J21_ArrancarDesdeUnaNotificacion()
        {
            using var servidor = new Servidor();
            // The session is kept in a new folder, so Arrancar restarts the app from it with the
            // notification data. The app shows WaitPage first and then the chat above
            // PrincipalPage.
            var carpeta = Entorno.NuevaCarpeta();
            var d = Entorno.Sesion(servidor, "conductor", carpeta);
            d = Entorno.Arrancar(carpeta, new Dictionary<string, object> { ["evento"] = "7", ["chatcontacto"] = "2" });
            Assert.Contains("main page: NavigationPage(WaitPage)", d.Pantalla());
            Assert.True(d.Esperar(() => d.PaginaActual is ChatMensajeListPage, 15), d.Pantalla());
            Assert.True(Ver(d, "Label \"Paula Pasajera\""));
            Assert.IsType<Pages.PrincipalPage>(d.PaginaActual.Navigation.NavigationStack[0]);
        }

        [Fact]
        public void MensajesEnLaConversacion()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            var eventos = new ConcurrentQueue<string>();
            var paula = Conectar(d, "pasajero", eventos);
            var tomas = Conectar(d, "tercero", new ConcurrentQueue<string>());
            d.Ejecutar("tap \"Chat\"");
            d.Ejecutar("row 5 0");
            d.PaginaActual.FindByName<Editor>("MensajeEntry").Text = "  \n ";
            var pantalla = d.Ejecutar("tap 6");
            // Text made only of spaces and a line break is not sent: it stays in the editor and no
            // row appears.
            Assert.Contains("5 Editor \"  \\n \"", pantalla);
            Assert.DoesNotContain("3.0", pantalla);
            Enviar(d, tomas, 1, "Hola, soy Tomás");
            // A message from a contact other than the open one shows only as a notification, not
            // in the list.
            Assert.True(Ver(d, "[notification] \"Tomás Tercero\" \"Hola, soy Tomás\""), d.Pantalla());
            Enviar(d, paula, 1, "Aquí Paula");
            Assert.True(Ver(d, "3.0 \"Aquí Paula\""), d.Pantalla());
            Assert.DoesNotContain("Hola, soy Tomás", d.Pantalla().Split("[notification]")[0]);
            // open with no data opens the notification shown, the chat with user 3.
            d.Ejecutar("open");
            Assert.True(d.Esperar(() => d.PaginaActual is ChatMensajeListPage p && p.chatContactoVO.FriendUserId == 3, 15), d.Pantalla());
            Assert.True(Ver(d, "3.0 \"Hola, soy Tomás\""), d.Pantalla());
            // The page's own hub connection (direct mode) changes the list on the main thread only.
            var hilos = new ConcurrentQueue<int>();
            ((ChatMensajeListPage)d.PaginaActual).Items.CollectionChanged += (s, e) => hilos.Enqueue(Environment.CurrentManagedThreadId);
            Enviar(d, paula, 1, "¿Sigues ahí?");
            Assert.True(Ver(d, "[notification] \"Paula Pasajera\" \"¿Sigues ahí?\""), d.Pantalla());
            Enviar(d, tomas, 1, "Otra cosa");
            Assert.True(Ver(d, "3.1 \"Otra cosa\""), d.Pantalla());
            // Exactly one change reached the list, the message from the open contact, and it ran
            // on this thread; the passenger's message, shown as a notification, changed nothing.
            Assert.Equal(new[] { Environment.CurrentManagedThreadId }, hilos);
            // The device user sent nothing, so the passenger received nothing.
            Assert.Empty(eventos.Where(e => e.StartsWith("Receiver")));
            paula.CloseConnection();
            tomas.CloseConnection();
        }

        [Fact]
        public void RuteoDeNotificacionesAbiertas()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            var casos = new (string Push, Type Pagina, string Texto)[]
            {
                ("evento=1 autocompartidotipo=1 autocompartidoid=1", typeof(Pages.AutoCompartido.AutoCompartidoPage), "dirección a DrataTia"),
                ("evento=5 autocompartidotipo=2 autocompartidoid=1", typeof(Pages.AutoCompartido.AutoCompartidoPage), "desde DrataTia"),
                ("evento=2", typeof(Pages.AutoCompartido.AutoCompartidoMisViajesListPage), "Mis viajes"),
                ("evento=3", typeof(Pages.AutoCompartido.AutoCompartidoMisViajesListPage), "Mis viajes"),
                ("evento=4", typeof(Pages.AutoCompartido.AutoCompartidoMisViajesListPage), "Mis viajes"),
                ("evento=6", typeof(Pages.AutoCompartido.AutoCompartidoMisViajesListPage), "Mis viajes"),
                ("evento=8", typeof(Pages.AutoCompartido.AutoCompartidoMisViajesListPage), "Mis viajes"),
                ("evento=7 chatcontacto=3", typeof(ChatMensajeListPage), "Tomás Tercero"),
                ("evento=7", typeof(Pages.PrincipalPage), "Chat"),
                ("evento=1 autocompartidotipo=3 autocompartidoid=1", typeof(Pages.PrincipalPage), "Chat"),
            };
            // The cases run on one device one after another, and each open starts from wherever
            // the previous case left off. Event 7 without a contact, and type 3, both end on
            // PrincipalPage.
            foreach (var (push, pagina, texto) in casos)
            {
                d.Ejecutar("open " + push);
                Assert.True(d.Esperar(() => d.PaginaActual.GetType() == pagina && d.Pantalla().Contains(texto), 15), push + Environment.NewLine + d.Pantalla());
            }
        }
    }
}
