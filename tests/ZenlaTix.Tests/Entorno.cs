using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Android;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenlaTix.Tests
{
    /// <summary>
    /// A fresh stubs/Server on a free 127.0.0.1 port, seeded anew, for one test.
    /// </summary>
    public sealed class Servidor : IDisposable
    {
        readonly Process proceso;
        public string Url { get; }

        public Servidor()
        {
            Url = "http://127.0.0.1:" + Entorno.PuertoLibre() + "/";
            var raiz = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(raiz.FullName, "ZenlaTix.sln")))
                raiz = raiz.Parent;
            var configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var dll = Path.Combine(raiz.FullName, "stubs", "Server", "bin", configuracion, "net10.0", "Server.dll");
            proceso = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url.TrimEnd('/')}") { RedirectStandardOutput = true, RedirectStandardError = true });
            proceso.OutputDataReceived += (s, e) => { };
            proceso.ErrorDataReceived += (s, e) => { };
            proceso.BeginOutputReadLine();
            proceso.BeginErrorReadLine();
            using var cliente = new HttpClient();
            for (int i = 0; i < 150; i++)
            {
                try
                {
                    if (cliente.GetAsync(Url).Result.IsSuccessStatusCode)
                        return;
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(200);
            }
            throw new InvalidOperationException("stubs/Server did not start");
        }

        public void Dispose()
        {
            try
            {
                proceso.Kill(true);
                proceso.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    /// <summary>
    /// Boots the app on the device stand-in with its own data folder and walks the common steps
    /// through the app's own screens.
    /// </summary>
    public static class Entorno
    {
        public static Dispositivo Arrancar(string carpeta = null, System.Collections.Generic.IDictionary<string, object> extras = null)
        {
            Dispositivo.CarpetaDatos = carpeta ?? NuevaCarpeta();
            return Dispositivo.Iniciar(extras);
        }

        public static int PuertoLibre()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        public static string NuevaCarpeta()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zenlatix-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Sets the service address on ConfiguracionPage, opened from the login page's version label.
        /// </summary>
        public static void Configurar(Dispositivo d, string url)
        {
            Assert.True(d.Esperar(() => d.PaginaActual is Pages.Login.LoginPage));
            d.Ejecutar("tap \"1.0.0.0\"");
            d.Ejecutar("type \"[URL]\" " + url);
            Assert.Contains("La Configuración se actualizó de forma exitosa.", d.Ejecutar("tap \"Guardar\""));
            d.Ejecutar("accept");
        }

        /// <summary>
        /// Signs in from LoginPage, accepting the privacy notice when the server asks for it, and
        /// waits for PrincipalPage.
        /// </summary>
        public static void IniciarSesion(Dispositivo d, string usuario, string contrasenia = "123qwe")
        {
            d.Ejecutar("type \"Usuario\" " + usuario);
            d.Ejecutar("type \"Contraseña\" " + contrasenia);
            d.Ejecutar("tap \"Iniciar sesión\"");
            if (d.PaginaActual is Pages.Login.AvisoPrivacidadPage)
                d.Ejecutar("tap \"Aceptar\"");
            Assert.True(d.Esperar(() => d.PaginaActual is Pages.PrincipalPage, 15), d.Pantalla());
        }

        /// <summary>
        /// A device configured for the server and signed in as the given user, on the main page.
        /// </summary>
        public static Dispositivo Sesion(Servidor servidor, string usuario, string carpeta = null)
        {
            var d = Arrancar(carpeta);
            Configurar(d, servidor.Url);
            IniciarSesion(d, usuario);
            return d;
        }

        public static VO.Usuario.UsuarioVO Usuario(string usuario) => new VO.Usuario.UsuarioVO { TenancyName = "default", UsernameOrEmailAddress = usuario, Password = "123qwe" };
    }
}
