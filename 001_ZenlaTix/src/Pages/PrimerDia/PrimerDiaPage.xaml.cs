/*
 * Displays one content entry, with its title in a label and its HTML body in a web view, and
 * passes the session to the navigation bar.
 */
using ZenlaTix.VO;
using ZenlaTix.VO.Contenido;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.PrimerDia
{
    public partial class PrimerDiaPage : ContentPage
    {
        private SesionVO sesion;

        public PrimerDiaPage(SesionVO sesionVO, ContenidoVO contenidoVO)
        {
            InitializeComponent();
            sesion = sesionVO;
            lblTitulo.Text = contenidoVO.Titulo;
            customNavBar.Sesion = sesion;
            var lHtml = new HtmlWebViewSource();
            // The stored content is inserted unchanged between body tags, so it renders as the
            // page body.
            lHtml.Html = string.Format("<html><body>{0}</body></html>", contenidoVO.Contenido);
            vwContenido.Source = lHtml;
        }
    }
}
