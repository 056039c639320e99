/*
 * Tests the content screens on a signed-in device: the first-day guide, area locations, points of
 * interest and classified ads. Filas counts list rows in the printed screen, and Salto reads the
 * page's private paging filter by reflection. Imagen reads the bytes behind the page's image, and
 * EnCultura runs steps under a given culture so that number and map formatting can be checked.
 * Paging is checked by comparing the row count and SkipCount after each scroll and search.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android;
using Xamarin.Forms;
using Xunit;
using ZenlaTix.Pages.AvisoOportuno;
using ZenlaTix.Pages.Chat;
using ZenlaTix.Pages.Foto;
using ZenlaTix.Pages.LugarInteres;
using ZenlaTix.Pages.PrimerDia;
using ZenlaTix.Pages.UbicacionArea;
using ZenlaTix.VO.Contenido;

namespace ZenlaTix.Tests
{
    public class ContenidoTests
    {
        // The seed's 2x2 PNG as it stands after "base64,".
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEklEQVR42mP438DA0PAfhIEsACnyBf3JRlLGAAAAAElFTkSuQmCC";

        /// <summary>
        /// Counts lines that start with spaces followed by list.row numbers: "  5.0 ..." counts and
        /// "  4 Label ..." does not.
        /// </summary>
        static int Filas(string pantalla) => Regex.Matches(pantalla, @"^ +\d+\.\d+ ", RegexOptions.Multiline).Count;

        /// <summary>
        /// SkipCount of the private filtroVO field, e.g. 20 after a first page of 20 and 40 after
        /// the second. If the field is not found, GetField gives null and the call throws.
        /// </summary>
        static int Salto(Page pagina) => ((ContenidoFiltroVO)pagina.GetType().GetField("filtroVO", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pagina)).SkipCount;

        static byte[] Imagen(Page pagina)
        {
            // Copies the whole stream of the image named img; if its Source is not a
            // StreamImageSource, the cast throws.
            using var datos = new MemoryStream();
            ((StreamImageSource)pagina.FindByName<Image>("img").Source).Stream(CancellationToken.None).Result.CopyTo(datos);
            return datos.ToArray();
        }

        // Runs the steps under the given culture (the page code runs on this thread, the device's main thread).
        static void EnCultura(string nombre, Action pasos)
        {
            var anterior = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(nombre);
            try
            {
                pasos();
            }
            finally
            {
                // Restored in finally, so a failed assertion does not leave later code in the
                // changed culture.
                CultureInfo.CurrentCulture = anterior;
            }
        }

        [Fact]
        public void J10_MiPrimerDia()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            var p = d.Ejecutar("tap \"Primer Día Torre DrataTia\"");
            Assert.IsType<PrimerDiaMenuPage>(d.PaginaActual);
            Assert.Contains("\"Bienvenida\"", p);
            Assert.DoesNotContain("Próximamente", p);
            p = d.Ejecutar("type \"Buscar\" consultorio");
            Assert.Contains("\"Médico de planta\" | \"Consultorio en el piso 2\"", p);
            // "consultorio" leaves one row. After the search is cleared, row 0 opens a list paged
            // by 20; a scroll after a wait adds 2 rows, and row 21 opens a page whose WebView
            // shows its text.
            Assert.Equal(1, Filas(p));
            d.Ejecutar("type \"Buscar\" ");
            p = d.Ejecutar("row \"ListView\" 0");
            Assert.Contains("Label \"Todo lo que necesitas en tu primer día\"", p);
            Assert.Equal(20, Filas(p));
            d.Ejecutar("wait 2.1");
            Assert.Equal(22, Filas(d.Ejecutar("scroll \"ListView\"")));
            p = d.Ejecutar("row \"ListView\" 21");
            Assert.IsType<PrimerDiaPage>(d.PaginaActual);
            Assert.Contains("WebView \"Directorio Primer día: directorio.\"", p);
        }

        [Fact]
        public void J11_UbicacionPorArea()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            d.Ejecutar("tap \"Ubicación por área\"");
            d.Ejecutar("pick \"Seleccione Departamento\" 1");
            var p = d.Ejecutar("pick \"Seleccione Piso\" 1");
            Assert.Contains("Label \"Mesa de ayuda y desarrollo.\"", p);
            // Tapping the stream image opens a modal preview, which Cerrar closes.
            p = d.Ejecutar("tap \"StreamImageSource\"");
            Assert.IsType<FotoPreviewPage>(d.PaginaActual);
            Assert.Contains("== FotoPreviewPage (modal)", p);
            d.Ejecutar("tap \"Cerrar\"");
            Assert.IsType<UbicacionAreaPage>(d.PaginaActual);
        }

        [Fact]
        public void J16_LugaresDeInteres()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            d.Ejecutar("tap \"Menú\"");
            d.Ejecutar("tap \"Beneficios por la zona\"");
            // Alimentos lists 20 rows, then 22 after a waited scroll, and "pizz" narrows the list
            // to one place.
            var p = d.Ejecutar("tap \"Alimentos\"");
            Assert.IsType<LugarInteresListPage>(d.PaginaActual);
            Assert.Equal(20, Filas(p));
            d.Ejecutar("wait 2.1");
            Assert.Equal(22, Filas(d.Ejecutar("scroll \"ListView\"")));
            p = d.Ejecutar("type \"Buscar\" pizz");
            Assert.Equal(1, Filas(p));
            p = d.Ejecutar("row \"ListView\" 0");
            Assert.IsType<LugarInteresPage>(d.PaginaActual);
            Assert.Contains("Label \"Pizzería Roma\"\n  4 Label \"Av. Reforma 104\"\n  5 Label \"55 5555 1004\"", p.Replace("\r", ""));
            // The map opens a WebView whose URL is built from the place's coordinates.
            Assert.Contains("WebView \"https://maps.google.com/maps?q=19.424,-99.164\"", d.Ejecutar("tap \"Ver mapa\""));
        }

        [Fact]
        public void J17_AvisoOportuno()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            d.Ejecutar("tap \"Menú\"");
            Assert.Equal(20, Filas(d.Ejecutar("tap \"Aviso oportuno\"")));
            d.Ejecutar("type \"Buscar\" bicicleta fija");
            Assert.Contains("Label \"Sofía Sinusuario\"", d.Ejecutar("row \"ListView\" 0"));
            // An ad whose employee has no user gives an alert instead of a chat, while another
            // ad's message button opens the chat with its owner.
            Assert.Contains("[alert] \"Aviso\" \"El Empleado no tiene usuario asignado.\"", d.Ejecutar("tap \"Enviar mensaje\""));
            d.Ejecutar("accept");
            Assert.IsType<AvisoOportunoPage>(d.PaginaActual);
            d.Ejecutar("back");
            d.Ejecutar("type \"Buscar\" laptop");
            EnCultura("es-MX", () =>
            {
                var p = d.Ejecutar("row \"ListView\" 0");
                // Under es-MX the price prints with a comma for thousands and a dot for decimals.
                Assert.Contains("Label \"Laptop usada\"\n  4 Label \"8,000.50\"\n  5 Label \"Electrónica\"\n  6 Image (none)", p.Replace("\r", ""));
                Assert.Contains("Label \"Paula Pasajera\"", p);
            });
            var chat = d.Ejecutar("tap \"Enviar mensaje\"");
            Assert.IsType<ChatMensajeListPage>(d.PaginaActual);
            Assert.Contains("Label \"Paula Pasajera\"", chat);
        }

        [Fact]
        public void Paginado_AvanzaSoloConPaginaNoVacia_LaBusquedaLoReinicia()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            d.Ejecutar("tap \"Aviso oportuno\"");
            // The first page sets SkipCount to 20. A scroll that adds 3 rows moves it to 40, and a
            // second scroll that adds none leaves it at 40 with 23 rows. A search restarts paging
            // at 20.
            Assert.Equal(20, Salto(d.PaginaActual));
            d.Ejecutar("wait 2.1");
            Assert.Equal(23, Filas(d.Ejecutar("scroll \"ListView\"")));
            Assert.Equal(40, Salto(d.PaginaActual));
            d.Ejecutar("wait 2.1");
            Assert.Equal(23, Filas(d.Ejecutar("scroll \"ListView\"")));
            Assert.Equal(40, Salto(d.PaginaActual));
            var p = d.Ejecutar("type \"Buscar\" bicicleta");
            Assert.Contains("\"Bicicleta de montaña\"", p);
            Assert.Contains("\"Bicicleta fija\"", p);
            Assert.Equal(2, Filas(p));
            Assert.Equal(20, Salto(d.PaginaActual));
        }

        [Fact]
        public void MiPrimerDia_ProximamenteCuandoEstaApagado()
        {
            Servidor servidor;
            // The variable is set only while the Servidor is built and is cleared in finally, so
            // servers built later don't see it. With it set, the guide shows Próximamente and no
            // search bar or sections.
            Environment.SetEnvironmentVariable("habilitados__1", "false");
            try
            {
                servidor = new Servidor();
            }
            finally
            {
                Environment.SetEnvironmentVariable("habilitados__1", null);
            }
            using (servidor)
            {
                var p = Entorno.Sesion(servidor, "conductor").Ejecutar("tap \"Primer Día Torre DrataTia\"");
                Assert.Contains("Label \"Próximamente\"", p);
                Assert.DoesNotContain("SearchBar", p);
                Assert.DoesNotContain("Bienvenida", p);
            }
        }

        [Fact]
        public void Pisos_ActivosConDescripcion_UnoSeEligeSolo_ImagenTrasBase64()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            d.Ejecutar("tap \"Ubicación por área\"");
            var p = d.Ejecutar("pick \"Seleccione Departamento\" 1");
            // A department with three floors leaves no floor chosen, while one with a single floor
            // selects it and shows its description.
            Assert.Contains("Picker [Seleccione Piso] = \"\" {0:Piso 5 | 1:Piso 7 | 2:Piso 8}", p);
            p = d.Ejecutar("pick \"Seleccione Departamento\" 0");
            Assert.Contains("Picker [Seleccione Piso] = \"Piso 3\" {0:Piso 3}", p);
            Assert.Contains("Label \"Recursos Humanos está en el piso 3, ala norte.\"", p);
            // The image bytes match the seed PNG converted from the base64 text after its prefix.
            Assert.Equal(Convert.FromBase64String(Png), Imagen(d.PaginaActual));
            p = d.Ejecutar("pick \"Seleccione Departamento\" 2");
            Assert.Contains("Label \"Tesorería y contabilidad.\"", p);
            // A file image such as cuadro_principal.png opens no preview, so the page stays.
            d.Ejecutar("tap \"cuadro_principal.png\"");
            Assert.IsType<UbicacionAreaPage>(d.PaginaActual);
        }

        [Fact]
        public void AvisoOportuno_PrecioVacioEnBlanco_ImagenTrasBase64()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            d.Ejecutar("tap \"Aviso oportuno\"");
            d.Ejecutar("type \"Buscar\" perrito");
            var p = d.Ejecutar("row \"ListView\" 0");
            // An empty price prints as a blank label.
            Assert.Contains("Label \"Perrito en adopción\"\n  4 Label \"\"\n  5 Label \"Mascotas\"", p.Replace("\r", ""));
            Assert.Equal(Convert.FromBase64String(Png), Imagen(d.PaginaActual));
        }

        [Fact]
        public void LugaresDeInteres_LlavesLUGINT01a08_MapaConCulturaInvariante()
        {
            using var servidor = new Servidor();
            var d = Entorno.Sesion(servidor, "conductor");
            d.Ejecutar("tap \"Beneficios por la zona\"");
            // Each of the eight categories opens its own list, and back returns to the menu before
            // the next one.
            foreach (var nombre in new[] { "Alimentos", "Educación", "Entretenimiento", "Mascotas", "Moda", "Bienestar", "Supermercados", "Servicios" })
            {
                var p = d.Ejecutar($"tap \"{nombre}\"");
                Assert.Contains("5.0 \"" + (nombre == "Alimentos" ? "Tacos El Güero" : nombre + " cercano") + "\"", p);
                d.Ejecutar("back");
            }
            d.Ejecutar("tap \"Moda\"");
            d.Ejecutar("row \"ListView\" 0");
            // Under es-ES, which writes decimals with a comma, the map URL still uses dots, so the
            // coordinates are formatted independently of the current culture.
            EnCultura("es-ES", () => Assert.Contains("WebView \"https://maps.google.com/maps?q=19.43,-99.17\"", d.Ejecutar("tap \"Ver mapa\"")));
        }
    }
}
