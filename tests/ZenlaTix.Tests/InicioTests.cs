using Android;
using Xunit;

namespace ZenlaTix.Tests
{
    public class InicioTests
    {
        [Fact]
        public void J1_IniciarLaApp()
        {
            using var servidor = new Servidor();
            var d = Entorno.Arrancar();
            Assert.True(d.Esperar(() => d.PaginaActual is Pages.Login.LoginPage));
            Assert.Contains("1.0.0.0", d.Pantalla());
        }
    }
}
