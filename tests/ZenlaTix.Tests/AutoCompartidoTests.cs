/*
 * Drives the shared-car screens on a simulated device through text commands, while other seed
 * users act over REST with the app's own client. Each test starts a Servidor and signs one user in
 * with Entorno.Sesion. It seeds trips with Compartir and requests with Solicitar, then checks the
 * printed screen that Ejecutar returns, the toasts and the current page. Linea and Num read
 * element numbers from that screen, so a list row is addressed as list.row.element; for example,
 * tap 2.0.1 taps element 1 of row 0 in list 2.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Xamarin.Forms;
using Xunit;
using ZenlaTix.Pages.AutoCompartido;
using ZenlaTix.Pages.Chat;
using ZenlaTix.Util;
using ZenlaTix.VO;
using ZenlaTix.VO.AutoCompartido;
using ZenlaTix.VO.Base;

namespace ZenlaTix.Tests
{
    public class AutoCompartidoTests
    {
        // Another user of the seed through the app's own REST client (it signs in on the first 401).
        static RestService Rest(string usuario) => new RestService(new SesionVO { Usuario = Entorno.Usuario(usuario) });

        /// <summary>
        /// Runs the async call on the thread pool and blocks until it ends;
        /// GetAwaiter().GetResult() rethrows the call's own exception rather than an
        /// AggregateException.
        /// </summary>
        static T Run<T>(Func<Task<T>> f) => Task.Run(f).GetAwaiter().GetResult();

        /// <summary>
        /// Creates a new trip (Id 0) and returns the response Value, which the tests use as the
        /// trip id. Every trip made here is Monday only, with 3 seats, leaving at 07:00 today, so
        /// any two of them fall on the same days.
        /// </summary>
        static long Compartir(string usuario, AutoCompartidoTipo tipo, string ruta = "Ruta Norte") => Run(() => Rest(usuario).SaveAutoCompartido(new AutoCompartidoViajeVO
        {
            Id = 0, Tipo = tipo, Espacios = 3, Hora = DateTime.Today.AddHours(7), Dias = new DiasCompartirAutoVO { Lunes = true }, LlegadaUbi = 1, Llegada = 11,
            PartidaUbi = 2, Partida = 21, PuntoPartida = "Metro", PuntoLlegada = "Metro", NombreRuta = ruta, Ruta = "Reforma", Municipio = "Cuauhtémoc", Colonia = "Roma", CodigoPostal = "06700"
        })).Value;

        /// <summary>
        /// The returned Value is the request id that RechazarAutoCompartidoPasajero and
        /// AutorizarAutoCompartidoPasajero take.
        /// </summary>
        static long Solicitar(string usuario, long viaje) => Run(() => Rest(usuario).SolicitarCompartirPasajero(new EntidadVO<long> { Id = viaje })).Value;

        // The printed line holding the text, or the line mas below it, and the number of its element.
        static string Linea(string pantalla, string texto, int mas = 0)
        {
            var lineas = pantalla.Split('\n').ToList();
            // Only the first matching line counts, and mas moves from it: -1 goes up a line and 1
            // goes down. With no match FindIndex gives -1, so with mas 0 the index is out of range
            // and the test throws.
            return lineas[lineas.FindIndex(l => l.Contains(texto)) + mas];
        }

        /// <summary>
        /// A line "  12 ListView" gives "12"; appending ".0.1" then addresses element 1 of row 0 in
        /// that list.
        /// </summary>
        static string Num(string pantalla, string texto, int mas = 0) => Linea(pantalla, texto, mas).Trim().Split(' ')[0];

        /// <summary>
        /// ToList makes every command run, in order, before Last takes the final screen; an empty
        /// command list makes Last throw.
        /// </summary>
        static string Ejecutar(Dispositivo d, params string[] comandos) => comandos.Select(d.Ejecutar).ToList().Last();

        static string Dias(Dispositivo d, string pantalla, params string[] dias)
        {
            // The picker opens from the element printed just below the "Días" label; each later
            // tap reads its number from the screen the previous tap returned.
            var s = d.Ejecutar("tap " + Num(pantalla, "Label \"Días\"", 1));
            foreach (var dia in dias)
                s = d.Ejecutar("tap " + Num(s, "\"" + dia + "\"", -1));
            return d.Ejecutar("tap \"Aceptar\"");
        }

        [Fact]
        public void J12_CompartirMiAuto()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            // Seat picker index 1 is later shown as "2" and index 3 is saved as 4 seats, so seats
            // are the index plus one; 7:30 shows as 07:30 AM.
            var s = Ejecutar(d, "tap \"Comparte auto\"", "tap \"Compartir mi auto hacia\"", "pick \"[Lugares disponibles]\" 1", "time \"TimePicker\" 7:30");
            Dias(d, s, "Lunes", "Miércoles");
            s = Ejecutar(d, "pick \"[Marca]\" 0", "pick \"[Modelo]\" 1", "pick \"[Color]\" 2", "type \"[Placa\" AB1", "type \"[Punto de partida]\" Metro Insurgentes",
                "pick \"[Ubicación de llegada]\" 0", "pick \"[Punto de llegada]\" 1", "type \"[Nombre de la ruta]\" Ruta Norte", "type \"[Ruta]\" Reforma",
                "type \"[Municipio]\" Cuauhtémoc", "type \"[Colonia]\" Roma", "type \"[Código postal]\" 06700", "tap \"COMPARTIR VIAJE\"");
            Assert.Contains("¿Confirmas que deseas compartir tu auto?", s);
            // accept answers the confirmation; the trip is then saved, with one toast, and the
            // menu page returns.
            d.Ejecutar("accept");
            Assert.Equal(new[] { "¡Tus viajes se compartieron con éxito!" }, d.Toasts);
            Assert.IsType<AutoCompartidoMenuPage>(d.PaginaActual);

            // The saved trip is read back over REST to get its id.
            var viaje = Run(() => Rest("conductor").GetAutoCompartidoHaciaTorre());
            Solicitar("pasajero", viaje.Id.Value);
            // Reopening the trip shows the saved values and the passenger list with the new
            // request.
            s = d.Ejecutar("tap \"Compartir mi auto hacia\"");
            foreach (var valor in new[] { "MODIFICAR VIAJE", "DEJAR DE COMPARTIR", "\"2\" (tap)", "07:30 AM", "\"Lunes, Miércoles\"", "\"Sentra\"", "\"Gris\"", "\"AB1\"", "\"Metro Insurgentes\"", "\"Estacionamiento N1\"", "\"06700\"", "\"Paula Pasajera\" | [1] Label \"Acciones\" (tap) | \"Solicitado\"" })
                Assert.Contains(valor, s);
            // For a pending request, element 1 of row 0 offers chat, authorize and reject;
            // authorizing gives place 1.
            Assert.Contains("choose: \"Iniciar Chat\" | \"Autorizar\" | \"Rechazar\"", d.Ejecutar("tap " + Num(s, " ListView") + ".0.1"));
            Assert.Contains("\"1\" | \"Paula Pasajera\" | [1] Label \"Acciones\" (tap) | \"Autorizado\"", d.Ejecutar("choose Autorizar"));

            // MODIFICAR VIAJE saves the same trip with 4 seats and adds a second toast.
            Ejecutar(d, "pick \"[Lugares disponibles]\" 3", "tap \"MODIFICAR VIAJE\"", "accept");
            Assert.Equal(2, d.Toasts.Count);
            Assert.Equal(4, Run(() => Rest("conductor").GetAutoCompartidoHaciaTorre()).Espacios);

            Ejecutar(d, "tap \"Compartir mi auto hacia\"", "tap \"DEJAR DE COMPARTIR\"", "accept");
            Assert.IsType<AutoCompartidoMenuPage>(d.PaginaActual);
            // After DEJAR DE COMPARTIR the REST read finds no trip.
            Assert.Null(Run(() => Rest("conductor").GetAutoCompartidoHaciaTorre()));
        }

        [Fact]
        public void J13_BuscarViajeYApartarLugar()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "pasajero");
            var viaje = Compartir("conductor", AutoCompartidoTipo.Ida);
            // Elements 2 and 4 are pickers set to their first entries; the results are list 7.
            var s = Ejecutar(d, "tap \"Menú\"", "row 1 2", "tap \"Buscar viajes hacia\"", "pick 2 0", "pick 4 0");
            Assert.Contains("\"Acceso principal\" (tap)", s);
            Assert.Contains("7.0 \"Ruta Norte\" | \"Carlos Conductor\"", s);
            // Text in element 6 filters the list after a wait: "zzz" finds nothing, and "roma"
            // finds the trip, whose Colonia set by Compartir is "Roma".
            Assert.Contains("No se encontraron viajes.", Ejecutar(d, "type 6 zzz", "wait 2"));
            Assert.Contains("7.0 \"Ruta Norte\"", Ejecutar(d, "type 6 roma", "wait 2"));
            // Another office picked while the list loads: the list is of the new office only.
            var oficina = d.PaginaActual.FindByName<Picker>("cmbOficina");
            var busqueda = d.PaginaActual.FindByName<SearchBar>("sBar");
            oficina.SelectedIndex = 1;
            // The disabled search bar shows the office 1 load is still under way when office 0 is
            // picked again.
            Assert.True(d.Esperar(() => !busqueda.IsEnabled));
            oficina.SelectedIndex = 0;
            Assert.Contains("7.0 \"Ruta Norte\"", d.Ejecutar("wait 1"));
            Assert.Contains("¿Confirma que desea apartar el viaje?", d.Ejecutar("tap 7.0.1"));
            // The first accept sends the request; the second dismisses the success message.
            Assert.Contains("¡Tu solicitud fue enviada al responsable del viaje", d.Ejecutar("accept"));
            d.Ejecutar("accept");
            Assert.IsType<AutoCompartidoMenuPage>(d.PaginaActual);
            var pasajeros = Run(() => Rest("conductor").GetAutoCompartidoPasajeroList(new EntidadVO<long> { Id = viaje }));
            Assert.Equal(AutoCompartidoPasajeroEstatus.Solicitado, pasajeros.Single(p => p.PasajeroDesc == "Paula Pasajera").Estatus);
        }

        [Fact]
        public void J14_MisViajes()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "pasajero");
            Solicitar("pasajero", Compartir("conductor", AutoCompartidoTipo.Ida));
            // Its owner rejects it, so the list holds one active request and one rejected request.
            var rechazada = Solicitar("pasajero", Compartir("tercero", AutoCompartidoTipo.Regreso, "Ruta Sur"));
            Run(() => Rest("tercero").RechazarAutoCompartidoPasajero(new EntidadVO<long> { Id = rechazada }));
            var s = Ejecutar(d, "tap \"Comparte auto\"", "tap \"Mis viajes\"");
            Assert.Contains("2.0 \"Ruta Norte\" | \"Carlos Conductor\" | [1] Button \"Chat\" | [2] Button \"Cancelar\"", s);
            Assert.Contains("2.1 \"Ruta Sur\" | \"Tomás Tercero\"", s);
            Assert.Contains("\"Carlos Conductor\"", d.Ejecutar("tap 2.0.1"));
            Assert.IsType<ChatMensajeListPage>(d.PaginaActual);
            d.Ejecutar("back");
            // Cancelling the rejected request is refused with a message. After that message is
            // dismissed, cancelling the active request removes it, and the return trip moves to
            // row 0.
            Assert.Contains("No tienes una solicitud activa en este viaje.", Ejecutar(d, "tap 2.1.2", "accept"));
            s = Ejecutar(d, "accept", "tap 2.0.2", "accept");
            Assert.DoesNotContain("Ruta Norte", s);
            Assert.Contains("2.0 \"Ruta Sur\"", s);
        }

        [Fact]
        public void J15_MisPasajeros()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            Solicitar("pasajero", Compartir("conductor", AutoCompartidoTipo.Ida));
            Compartir("conductor", AutoCompartidoTipo.Regreso, "Ruta Sur");
            var s = Ejecutar(d, "tap \"Comparte auto\"", "tap \"Mis pasajeros\"");
            Assert.Contains("\"Viaje hacia DrataTia\"", s);
            Assert.Contains("\"Ruta Sur\"", s);
            // A pending request has no place. Element 1 authorizes it with place 1, element 4
            // opens the chat, and element 3 then removes the passenger.
            Assert.Contains("5.0 \"\" | \"Paula Pasajera\" | \"Solicitado\"", s);
            Assert.Contains("5.0 \"1\" | \"Paula Pasajera\" | \"Autorizado\"", d.Ejecutar("tap 5.0.1"));
            Assert.Contains("\"Paula Pasajera\"", d.Ejecutar("tap 5.0.4"));
            Assert.IsType<ChatMensajeListPage>(d.PaginaActual);
            d.Ejecutar("back");
            Assert.DoesNotContain("Paula Pasajera", d.Ejecutar("tap 5.0.3"));
        }

        [Fact]
        public void J20_PushRecargaPasajeros()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            var viaje = Compartir("conductor", AutoCompartidoTipo.Ida);
            Assert.DoesNotContain("ListView", Ejecutar(d, "tap \"Comparte auto\"", "tap \"Compartir mi auto hacia\""));
            Solicitar("pasajero", viaje);
            // A push with event 1 for this trip reloads the open page, which then shows the
            // request. After the passenger cancels, event 5 reloads it again without the row.
            Assert.Contains("\"Paula Pasajera\" | [1] Label \"Acciones\" (tap) | \"Solicitado\"", d.Ejecutar($"push evento=1 autocompartidotipo=1 autocompartidoid={viaje}"));
            Run(() => Rest("pasajero").CancelarAutoCompartidoPasajeroSolicitud(new EntidadVO<long> { Id = viaje }));
            Assert.DoesNotContain("Paula Pasajera", d.Ejecutar($"push evento=5 autocompartidotipo=1 autocompartidoid={viaje}"));
        }
        [Fact]
        public void Formulario_ObligatoriosSegunLoVisibleOtrosPlacaYDias()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            // Return trip: departure location, office and meeting point required; the hidden typed departure point is not.
            Assert.Equal(11, InicioTests.Veces(Ejecutar(d, "tap \"Comparte auto\"", "tap \"Compartir mi auto desde\"", "tap \"COMPARTIR VIAJE\""), "\"El campo es obligatorio.\""));
            // Outbound trip: arrival location and office required; the hidden typed arrival point is not.
            var s = Ejecutar(d, "back", "tap \"Compartir mi auto hacia\"", "tap \"COMPARTIR VIAJE\"");
            Assert.Equal(10, InicioTests.Veces(s, "\"El campo es obligatorio.\""));
            // "Otros": the typed arrival point takes the office's place.
            Assert.Contains("obligatorio", Linea(s = Ejecutar(d, "pick \"[Ubicación de llegada]\" 2", "tap \"COMPARTIR VIAJE\""), "Entry \"\" [Punto de llegada]", 1));
            Assert.Equal(9, InicioTests.Veces(s, "\"El campo es obligatorio.\""));
            Assert.Contains("El campo solo acepta letras y números.", Ejecutar(d, "type \"[Placa\" A-1", "tap \"COMPARTIR VIAJE\""));
            // AB12 passes the letters-and-digits rule but has 4 characters, one over the limit, so
            // only the length message shows.
            s = Ejecutar(d, "type \"[Placa\" AB12", "tap \"COMPARTIR VIAJE\"");
            Assert.Contains("La longitud del campo no debe pasar de 3 caracteres.", s);
            Assert.DoesNotContain("letras y números", s);
            Dias(d, s, "Viernes");
            Assert.Equal(8, InicioTests.Veces(d.Ejecutar("tap \"COMPARTIR VIAJE\""), "\"El campo es obligatorio.\""));
            // The picked day reaches the page's bound AutoCompartidoViajeVO.
            Assert.True(((AutoCompartidoViajeVO)d.PaginaActual.BindingContext).Dias.Viernes);
        }

        /// <summary>
        /// The rows are the third user's authorized request at place 1, then the passenger's
        /// rejected and pending requests, both with no place.
        /// </summary>
        [Fact]
        public void Pasajeros_LugarPorIdYAccionSegunEstatus()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            var viaje = Compartir("conductor", AutoCompartidoTipo.Ida);
            var conductor = Rest("conductor");
            var rechazada = Solicitar("pasajero", viaje);
            Run(() => conductor.RechazarAutoCompartidoPasajero(new EntidadVO<long> { Id = rechazada }));
            Solicitar("pasajero", viaje);
            var tomas = Solicitar("tercero", viaje);
            Run(() => conductor.AutorizarAutoCompartidoPasajero(new EntidadVO<long> { Id = tomas }));
            var s = Ejecutar(d, "tap \"Comparte auto\"", "tap \"Compartir mi auto hacia\"");
            var n = Num(s, " ListView");
            Assert.Contains($"{n}.0 \"1\" | \"Tomás Tercero\" | [1] Label \"Acciones\" (tap) | \"Autorizado\"", s);
            Assert.EndsWith("\"Paula Pasajera\" | [1] Label \"Acciones\" (tap) | \"Rechazado\"", Linea(s, $"{n}.1 \"\""));
            Assert.Contains($"{n}.2 \"\" | \"Paula Pasajera\" | [1] Label \"Acciones\" (tap) | \"Solicitado\"", s);
            // A rejected row opens no action sheet, and an authorized row offers only chat.
            Assert.DoesNotContain("[action sheet]", d.Ejecutar($"tap {n}.1.1"));
            Assert.Contains("choose: \"Iniciar Chat\" | \"Cancelar\" cancel", d.Ejecutar($"tap {n}.0.1"));
            d.Ejecutar("cancel");
            // The row buttons act only for their status: cancel a pending request, reject an authorized one.
            Assert.Equal(s.Split('·')[0], Ejecutar(d, $"tap {n}.2.4", $"tap {n}.0.3").Split('·')[0]);
            Assert.Contains("choose: \"Iniciar Chat\" | \"Autorizar\" | \"Rechazar\" cancel", d.Ejecutar($"tap {n}.2.1"));
            // Authorizing renumbers the places: the passenger gets 1 in row 0, the third user
            // moves to 2 in row 1, and the rejected row stays last.
            s = d.Ejecutar("choose Autorizar");
            Assert.Contains($"{n}.0 \"1\" | \"Paula Pasajera\"", s);
            Assert.Contains($"{n}.1 \"2\" | \"Tomás Tercero\"", s);
            Assert.Contains($"{n}.2 \"\" | \"Paula Pasajera\"", s);
            Ejecutar(d, $"tap {n}.0.1", "choose Iniciar Chat");
            Assert.IsType<ChatMensajeListPage>(d.PaginaActual);
        }

        [Fact]
        public void BuscarViaje_AvisoDeViajeEnLaMismaDireccion()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "pasajero");
            Solicitar("pasajero", Compartir("conductor", AutoCompartidoTipo.Ida));
            Compartir("tercero", AutoCompartidoTipo.Ida, "Ruta Tercero");
            Compartir("tercero", AutoCompartidoTipo.Regreso, "Ruta Sur");
            var s = Ejecutar(d, "tap \"Comparte auto\"", "tap \"Buscar viajes hacia\"", "pick 2 2");
            // The third user's outbound trip falls on the same Monday as the trip already
            // requested, so a warning appears. Requesting that already-requested trip again is
            // refused as a duplicate. In the return direction, where the passenger has no trip
            // yet, the tap goes straight to confirmation.
            Assert.Contains("Ya tienes un viaje programado con Carlos Conductor los mismos días.\\n¿Deseas solicitar otro viaje?", d.Ejecutar($"tap {Num(s, "\"Ruta Tercero\"")}.1"));
            d.Ejecutar("cancel");
            Assert.Contains("\"¿Confirma que desea apartar el viaje?\"", d.Ejecutar($"tap {Num(s, "\"Ruta Norte\"")}.1"));
            Assert.Contains("Ya solicitaste un lugar en este viaje.", d.Ejecutar("accept"));
            Ejecutar(d, "accept", "back", "tap \"Buscar viajes desde\"", "pick 2 2");
            Assert.Contains("\"¿Confirma que desea apartar el viaje?\"", d.Ejecutar("tap 7.0.1"));
        }

        [Fact]
        public void Push_SoloEventos1y5DelViajeAbierto()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            var viaje = Compartir("conductor", AutoCompartidoTipo.Ida);
            Ejecutar(d, "tap \"Comparte auto\"", "tap \"Compartir mi auto hacia\"");
            Solicitar("pasajero", viaje);
            // Each push differs from the valid one in one point: another trip id, event 2, type 3
            // or no type. None of them reloads the page.
            foreach (var datos in new[] { $"evento=1 autocompartidotipo=1 autocompartidoid={viaje + 1}", $"evento=2 autocompartidotipo=1 autocompartidoid={viaje}",
                $"evento=5 autocompartidotipo=3 autocompartidoid={viaje}", $"evento=1 autocompartidoid={viaje}" })
                Assert.DoesNotContain("Paula Pasajera", d.Ejecutar("push " + datos));
            // With the trip page closed, a valid push leaves the menu in place and records no
            // Fallo.
            Assert.Contains("Mis pasajeros", Ejecutar(d, "back", $"push evento=1 autocompartidotipo=1 autocompartidoid={viaje}"));
            Assert.Null(d.Fallo);
        }
    }
}
