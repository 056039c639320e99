using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android;
using Xunit;

namespace ZenlaTix.Tests
{
    /// <summary>
    /// Every test that starts a Servidor disposes it through its using declaration, which kills the
    /// stub process when the test ends.
    /// </summary>
    public class InicioTests
    {
        [Fact]
        public void J1_IniciarLaApp()
        {
            // The server is started here even though only the login page and its version label are
            // checked.
            using var servidor = new Servidor();
            var d = Entorno.Arrancar();
            Assert.True(d.Esperar(() => d.PaginaActual is Pages.Login.LoginPage));
            Assert.Contains("1.0.0.0", d.Pantalla());
        }

        [Fact]
        public void J2_ConfigurarServicio()
        {
            using var servidor = new Servidor();
            var d = Entorno.Arrancar();
            Assert.True(d.Esperar(() => d.PaginaActual is Pages.Login.LoginPage));
            d.Ejecutar("tap \"1.0.0.0\"");
            // Port 1 on loopback has no listener, so saving this address fails the reachability
            // check and shows the error alert.
            d.Ejecutar("type \"[URL]\" http://127.0.0.1:1/");
            Assert.Contains("No hay acceso a la nueva URL de los servicios, valide que sea la correcta.", d.Ejecutar("tap \"Guardar\""));
            d.Ejecutar("accept");
            d.Ejecutar("type \"[URL]\" " + servidor.Url);
            Assert.Contains("La Configuración se actualizó de forma exitosa.", d.Ejecutar("tap \"Guardar\""));
            d.Ejecutar("accept");
            // Reopening the settings shows the saved address in the URL entry, which proves the
            // save reached storage.
            Assert.Contains("Entry \"" + servidor.Url + "\" [URL]", d.Ejecutar("tap \"1.0.0.0\""));
            d.Ejecutar("type \"Tenant\" otro");
            // Restablecer puts the defaults back into the form: the tenant becomes "default" and
            // the saved server address no longer appears.
            var pantalla = d.Ejecutar("tap \"Restablecer\"");
            Assert.Contains("Entry \"default\" [Tenant]", pantalla);
            Assert.DoesNotContain(servidor.Url, pantalla);
            d.Ejecutar("back");
            // One facade serves a second call after the first one closed its connection.
            var facade = new BD.Facade.ConfiguracionFacade();
            // The first call's result is discarded; only the second call on the same facade is
            // checked.
            facade.GetConfiguracionPorCodigo(BD.IConfiguracion.URL_REST);
            Assert.Equal(servidor.Url, facade.GetConfiguracionPorCodigo(BD.IConfiguracion.URL_REST).Valor);
            // A commit that fails (another connection still reads the file) is reported, not shown as saved.
            using var lector = new SQLite.SQLiteConnection(Path.Combine(Dispositivo.CarpetaDatos, "ZenlaTix.db3"));
            lector.BeginTransaction();
            lector.ExecuteScalar<int>("select count(*) from Configuracion");
            d.Ejecutar("tap \"1.0.0.0\"");
            d.Ejecutar("type \"Tenant\" otro");
            pantalla = d.Ejecutar("tap \"Guardar\"");
            Assert.Contains("[alert]", pantalla);
            Assert.DoesNotContain("se actualizó de forma exitosa", pantalla);
            // The rollback releases the reader's lock, and the tenant still reads "default"
            // because the failed save wrote nothing.
            lector.Rollback();
            Assert.Equal("default", facade.GetConfiguracionPorCodigo(BD.IConfiguracion.TENANCY_NAME).Valor);
        }

        [Fact]
        public void J3_IniciarSesion()
        {
            // The folder is kept in a variable so the app can be booted again on the same data
            // further down.
            using var servidor = new Servidor();
            var carpeta = Entorno.NuevaCarpeta();
            var d = Entorno.Arrancar(carpeta);
            // A server that answers 500 with an empty body and no content type.
            using var falla = new HttpListener();
            falla.Prefixes.Add($"http://127.0.0.1:{Entorno.PuertoLibre()}/");
            falla.Start();
            // The loop never ends and its task is never awaited; it answers every request with
            // status 500 and closes the response without a body until the listener is disposed.
            Task.Run(async () => { while (true) { var c = await falla.GetContextAsync(); c.Response.StatusCode = 500; c.Response.Close(); } });
            // The single registered prefix is used as the service address.
            Entorno.Configurar(d, falla.Prefixes.Single());
            d.Ejecutar("type \"Usuario\" conductor");
            d.Ejecutar("type \"Contraseña\" 123qwe");
            Assert.Contains("No fue posible obtener una respuesta del servidor.", d.Ejecutar("tap \"Iniciar sesión\""));
            d.Ejecutar("accept");
            // The user field still holds "conductor" from before, so only the password is typed
            // again.
            Entorno.Configurar(d, servidor.Url);
            d.Ejecutar("type \"Contraseña\" mala");
            Assert.Contains("Usuario o contraseña incorrectos.", d.Ejecutar("tap \"Iniciar sesión\""));
            d.Ejecutar("accept");
            d.Ejecutar("type \"Contraseña\" 123qwe");
            var aviso = d.Ejecutar("tap \"Iniciar sesión\"");
            // The first successful sign-in stops on the privacy notice, which can only be accepted
            // here because it has no Cerrar button.
            Assert.IsType<Pages.Login.AvisoPrivacidadPage>(d.PaginaActual);
            Assert.DoesNotContain("Button \"Cerrar\"", aviso);
            d.Ejecutar("tap \"Aceptar\"");
            Assert.True(d.Esperar(() => d.PaginaActual is Pages.PrincipalPage, 15));
            // Booting again on the same folder goes straight to the main page, so the session was
            // stored on disk.
            d = Entorno.Arrancar(carpeta);
            Assert.True(d.Esperar(() => d.PaginaActual is Pages.PrincipalPage, 15));
        }

        [Fact]
        public void J4_PedirLigaDeRestablecimiento()
        {
            using var servidor = new Servidor();
            var d = Entorno.Arrancar();
            Entorno.Configurar(d, servidor.Url);
            d.Ejecutar("tap \"Olvidaste\"");
            d.Ejecutar("type \"Usuario\" nadie");
            // "nadie" is a user the server reports as not found.
            Assert.Contains("No se encontró el usuario.", d.Ejecutar("tap \"Restablecer\""));
            d.Ejecutar("accept");
            d.Ejecutar("type \"Usuario\" pasajero");
            Assert.Contains("Se envió a tu correo una liga para el reset de tu contraseña.", d.Ejecutar("tap \"Restablecer\""));
            d.Ejecutar("accept");
            Assert.IsType<Pages.Login.LoginPage>(d.PaginaActual);
            // The link is asked for in the tenant that the configuration holds.
            d.Ejecutar("tap \"1.0.0.0\"");
            // Saving tenant "norte" changes the configuration that the next reset request for
            // "visitante" runs under.
            d.Ejecutar("type \"Tenant\" norte");
            d.Ejecutar("tap \"Guardar\"");
            d.Ejecutar("accept");
            d.Ejecutar("tap \"Olvidaste\"");
            d.Ejecutar("type \"Usuario\" visitante");
            Assert.Contains("Se envió a tu correo una liga para el reset de tu contraseña.", d.Ejecutar("tap \"Restablecer\""));
        }

        [Fact]
        public void J5_CambiarContrasenia()
        {
            using var servidor = new Servidor();
            var carpeta = Entorno.NuevaCarpeta();
            var d = Entorno.Sesion(servidor, "conductor", carpeta);
            d.Ejecutar("tap \"Menú\"");
            d.Ejecutar("tap \"Cambiar contraseña\"");
            // The first tap is made with empty fields, so the form shows the required-field label.
            Assert.Contains("Label \"El campo es requerido\"", d.Ejecutar("tap \"Cambiar contraseña\""));
            d.Ejecutar("type \"actual\" 123qwe");
            d.Ejecutar("type \"Nueva\" nueva1");
            Assert.Contains("Tu contraseña se cambió correctamente.", d.Ejecutar("tap \"Cambiar contraseña\""));
            d.Ejecutar("accept");
            Assert.IsType<Pages.PrincipalPage>(d.PaginaActual);
            // After the password change, the session on disk still opens the main page.
            d = Entorno.Arrancar(carpeta);
            Assert.True(d.Esperar(() => d.PaginaActual is Pages.PrincipalPage, 15));
        }

        [Fact]
        public void J6_LeerAvisoDePrivacidad()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            var pantalla = d.Ejecutar("tap \"Aviso de privacidad\"");
            Assert.Contains("Tus datos personales", pantalla);
            // When the notice is opened from the main page it has no Aceptar button; this is the
            // reverse of the notice shown at sign-in.
            Assert.DoesNotContain("Button \"Aceptar\"", pantalla);
            d.Ejecutar("tap \"Cerrar\"");
            Assert.IsType<Pages.PrincipalPage>(d.PaginaActual);
        }

        [Fact]
        public void J7_CerrarSesion()
        {
            using var servidor = new Servidor();
            var carpeta = Entorno.NuevaCarpeta();
            var d = Entorno.Sesion(servidor, "conductor", carpeta);
            Assert.Contains("¿Confirma que desea cerrar sesión?", d.Ejecutar("tap \"Cerrar sesión\""));
            // Cancelling the confirmation keeps the user on the main page.
            d.Ejecutar("cancel");
            Assert.IsType<Pages.PrincipalPage>(d.PaginaActual);
            d.Ejecutar("tap \"Cerrar sesión\"");
            d.Ejecutar("accept");
            Assert.IsType<Pages.Login.LoginPage>(d.PaginaActual);
            d = Entorno.Arrancar(carpeta);
            Assert.True(d.Esperar(() => d.PaginaActual is Pages.Login.LoginPage));
            // After logging out, a reboot on the same folder lands on login with an empty user
            // field, so nothing of the session was kept.
            Assert.Contains("Entry \"\" [Usuario o correo]", d.Pantalla());
        }

        [Fact]
        public void J8_Menu()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "pasajero");
            // Each entry at index i is the page expected from row i of section 1 of the menu:
            // eight rows in all, numbered 0 to 7.
            var paginas = new[] { typeof(Pages.PrimerDia.PrimerDiaMenuPage), typeof(Pages.UbicacionArea.UbicacionAreaPage),
                typeof(Pages.AutoCompartido.AutoCompartidoMenuPage), typeof(Pages.LugarInteres.LugarInteresMenuPage), typeof(Pages.AvisoOportuno.AvisoOportunoListPage),
                typeof(Pages.Chat.ChatContactoListPage), typeof(Pages.Login.AvisoPrivacidadPage), typeof(Pages.Login.ChangePasswordPage) };
            var pantalla = d.Pantalla();
            for (int i = 0; i < paginas.Length; i++)
            {
                // Except on the first pass, the last page opened is still showing, so back returns
                // to the main page before the menu is opened.
                if (!pantalla.Contains("Label \"Menú\" (tap)"))
                    d.Ejecutar("back");
                d.Ejecutar("tap \"Menú\"");
                pantalla = d.Ejecutar("row 1 " + i);
                Assert.IsType(paginas[i], d.PaginaActual);
                // Each page is pushed directly onto PrincipalPage, so the stack holds exactly
                // those two pages.
                Assert.IsType<Pages.PrincipalPage>(d.PaginaActual.Navigation.NavigationStack[0]);
                Assert.Equal(2, d.PaginaActual.Navigation.NavigationStack.Count);
            }
        }

        [Fact]
        public void J9_RegistrarDispositivo()
        {
            using var servidor = new Servidor();
            using var red = new Peticiones();
            var d = Entorno.Sesion(servidor, "conductor");
            // The empty command is run only to read the screen and check that no registration
            // error was shown.
            Assert.DoesNotContain("No fue posible registrar el dispositivo.", d.Ejecutar(""));
            Assert.False(string.IsNullOrEmpty(Util.SNSUtils.RegistrationId));
            // The RegisterDevice POST must have returned 200 and carried the same id that the app
            // holds.
            Assert.Contains(red.Respuestas, r => r.StartsWith("200 /api/services/app/UsuarioARN/RegisterDevice ") && r.Contains("\"RegistrationId\":\"" + Util.SNSUtils.RegistrationId + "\""));
        }

        [Fact]
        public void J22_ServiciosAndroid()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            // The database file is created in the data folder that Arrancar set.
            Assert.True(File.Exists(Path.Combine(Dispositivo.CarpetaDatos, "ZenlaTix.db3")));
            d.Ejecutar("tap \"Comparte auto\"");
            var pantalla = d.Ejecutar("tap \"Compartir mi auto hacia\"");
            // The screen history records that the wait dialog was shown, while the current screen
            // no longer has it open.
            Assert.Contains("· wait dialog shown", pantalla);
            Assert.DoesNotContain("[wait dialog]", pantalla);
            d.Ejecutar("pick \"[Lugares disponibles]\" 1");
            d.Ejecutar("tap 16");
            Assert.Contains("{FontAwesome.ttf}", d.Ejecutar("tap 2"));
            // The remaining fields of the shared-ride form are filled in order, then the trip is
            // sent and the confirmation is accepted.
            foreach (var orden in new[] { "tap \"Aceptar\"", "type \"Punto de partida\" Casa", "pick \"[Ubicación de llegada]\" 0", "pick \"[Punto de llegada]\" 0",
                "type \"Nombre de la ruta\" Norte", "type \"[Ruta]\" Reforma", "type \"Municipio\" Centro", "type \"Colonia\" Roma", "type \"Código postal\" 06700", "tap \"COMPARTIR VIAJE\"", "accept" })
                d.Ejecutar(orden);
            Assert.Contains("¡Tus viajes se compartieron con éxito!", d.Toasts);
            d.Ejecutar("back");
            d.Ejecutar("tap \"Chat\"");
            d.Ejecutar("tap \"Paula Pasajera\"");
            // A third chat participant is connected and sends a message, which must show up as a
            // notification line on the device.
            var tercero = ChatTests.Conectar(d, "tercero", new System.Collections.Concurrent.ConcurrentQueue<string>());
            ChatTests.Enviar(d, tercero, 1, "Hola desde la torre");
            Assert.True(d.Esperar(() => d.Pantalla().Split('\n').Any(l => l.StartsWith("[notification]") && l.Contains("\"Hola desde la torre\""))), d.Pantalla());
            tercero.CloseConnection();
        }

        [Fact]
        public void Configuracion_Requeridos_FormatoUrl_64Caracteres()
        {
            // No server is started here; only the client-side validation of the settings form is
            // exercised.
            var d = Entorno.Arrancar();
            Assert.True(d.Esperar(() => d.PaginaActual is Pages.Login.LoginPage));
            d.Ejecutar("tap \"1.0.0.0\"");
            d.Ejecutar("type \"Tenant\" ");
            d.Ejecutar("type \"[URL]\" servidor");
            var pantalla = d.Ejecutar("tap \"Guardar\"");
            Assert.Contains("Label \"El campo es requerido.\"", pantalla);
            Assert.Contains("Label \"El campo no cuenta con formato válido.\"", pantalla);
            // 65 characters is one more than the limit; the ftp scheme is still rejected by the
            // URL format check.
            d.Ejecutar("type \"Tenant\" " + new string('t', 65));
            d.Ejecutar("type \"[URL]\" ftp://127.0.0.1/");
            pantalla = d.Ejecutar("tap \"Guardar\"");
            Assert.Contains("La longitud del campo es máximo 64 caracteres.", pantalla);
            Assert.Contains("El campo no cuenta con formato válido.", pantalla);
            // Exactly 64 characters passes the length rule, while the URL error remains.
            d.Ejecutar("type \"Tenant\" " + new string('t', 64));
            pantalla = d.Ejecutar("tap \"Guardar\"");
            Assert.DoesNotContain("máximo 64", pantalla);
            Assert.Contains("El campo no cuenta con formato válido.", pantalla);
        }

        [Fact]
        public void Login_Y_Restablecer_CamposRequeridos()
        {
            var d = Entorno.Arrancar();
            Assert.True(d.Esperar(() => d.PaginaActual is Pages.Login.LoginPage));
            // Tapping with both fields empty shows the required label twice, once for each field.
            Assert.Equal(2, Veces(d.Ejecutar("tap \"Iniciar sesión\""), "Label \"El campo es requerido\""));
            d.Ejecutar("tap \"Olvidaste\"");
            Assert.Contains("Label \"El campo es requerido.\"", d.Ejecutar("tap \"Restablecer\""));
        }

        [Fact]
        public void Sesion_401_IniciaSesionDeNuevo()
        {
            using var servidor = new Servidor();
            using var nuevo = new Servidor();
            using var red = new Peticiones();
            var d = Entorno.Sesion(servidor, "conductor");
            // The address is changed underneath the app to a second server, so the next
            // authenticated call goes to a server that answers 401.
            new BD.Facade.ConfiguracionFacade().SaveConfiguracion(new VO.Configuracion.ConfiguracionVO { Codigo = BD.IConfiguracion.URL_REST, Valor = nuevo.Url });
            // The notice text still loads after the 401, which the test takes as the app having
            // signed in again.
            Assert.Contains("Tus datos personales", d.Ejecutar("tap \"Aviso de privacidad\""));
            Assert.Contains(red.Respuestas, r => r.StartsWith("401 /api/services/app/AvisoPrivacidad/GetAvisoPrivacidadUsuario"));
        }

        /// <summary>
        /// Counts the occurrences of a substring. For example, "a-b-c" split on "-" gives three
        /// pieces, which yields 2.
        /// </summary>
        internal static int Veces(string texto, string parte) => texto.Split(parte).Length - 1;
    }

    /// <summary>
    /// The app's HTTP answers as "status path request-body", seen through the HTTP diagnostics.
    /// </summary>
    sealed class Peticiones : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
    {
        /// <summary>
        /// This list holds the subscription to all listeners plus one subscription per matching
        /// HTTP listener; Dispose releases them all.
        /// </summary>
        readonly List<IDisposable> suscripciones = new List<IDisposable>();
        /// <summary>
        /// Callbacks can arrive on other threads, so every access goes through a lock.
        /// </summary>
        readonly List<string> respuestas = new List<string>();

        /// <summary>
        /// Only listeners created while this object exists, or already existing when it subscribes,
        /// are seen.
        /// </summary>
        public Peticiones() => suscripciones.Add(DiagnosticListener.AllListeners.Subscribe(this));

        public List<string> Respuestas
        {
            // A copy is returned so that callers can enumerate it while new responses are still
            // being added.
            get { lock (respuestas) return respuestas.ToList(); }
        }

        public void OnNext(DiagnosticListener listener)
        {
            // Only the HTTP handler listener is followed; the events of any other listener are
            // ignored.
            if (listener.Name == "HttpHandlerDiagnosticListener")
                lock (suscripciones) suscripciones.Add(listener.Subscribe(this));
        }

        public void OnNext(KeyValuePair<string, object> evento)
        {
            // The Response property of the event payload is read by reflection. Only POST requests
            // are recorded, and the request body is read synchronously into the entry.
            if (evento.Key == "System.Net.Http.Response" && evento.Value?.GetType().GetProperty("Response")?.GetValue(evento.Value) is HttpResponseMessage r && r.RequestMessage.Method == HttpMethod.Post)
                lock (respuestas) respuestas.Add($"{(int)r.StatusCode} {r.RequestMessage.RequestUri.AbsolutePath} {r.RequestMessage.Content?.ReadAsStringAsync().Result}");
        }

        public void OnError(Exception error) { }

        public void OnCompleted() { }

        public void Dispose()
        {
            // Disposing the subscriptions stops both listener discovery and response recording.
            lock (suscripciones) suscripciones.ForEach(s => s.Dispose());
        }
    }
}
