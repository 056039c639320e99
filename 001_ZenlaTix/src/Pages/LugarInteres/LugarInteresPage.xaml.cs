/*
 * Shows one point-of-interest record: its title, its address and contact fields, its HTML body in
 * a web view, and a map button that opens LugarInteresMapaPage for the same record. The map
 * section appears only when the record has coordinates.
 */
using ZenlaTix.VO;
using ZenlaTix.VO.Contenido;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.LugarInteres
{
    /// <summary>
    /// Pagina que muestra el lugar de interes
    /// </summary>
    public partial class LugarInteresPage : ContentPage
    {
        private SesionVO sesion;
        private ContenidoVO contenidoVO;
        private CategoriaContenidoVO categoriaContenidoVO;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sesionVO"></param>
        /// <param name="contenidoVO"></param>
        public LugarInteresPage(SesionVO sesionVO, CategoriaContenidoVO categoriaContenidoVO, ContenidoVO contenidoVO)
        {
            InitializeComponent();

            this.sesion = sesionVO;

            this.contenidoVO = contenidoVO;

            this.categoriaContenidoVO = categoriaContenidoVO;

            customNavBar.Title = categoriaContenidoVO.Descripcion;
            customNavBar.Sesion = sesion;

            // Hidden by default; Fill shows it again only when coordinates are present.
            layoutMapa.IsVisible = false;

            Fill();
        }

        private async void OnMostrarMapaButtonClicked(object sender, EventArgs e)
        {
            // Redireccion a LugarInteresMapaPage
            LugarInteresMapaPage lugarInteresMapaPage = new LugarInteresMapaPage(sesion, categoriaContenidoVO, contenidoVO);
            await Navigation.PushAsync(lugarInteresMapaPage);
        }

        /// <summary>
        /// Llena el formulario
        /// </summary>
        private void Fill()
        {
            lblTitulo.Text = contenidoVO.Titulo;

            // Looks up extra fields by their Variable name; a missing field leaves the label empty
            // instead of failing.
            ContenidoCampoVO campoVO = contenidoVO.Campos.FirstOrDefault(m => m.Variable == "direccion");
            lblCampo1.Text = (campoVO != null) ? campoVO.Valor : string.Empty;

            campoVO = contenidoVO.Campos.FirstOrDefault(m => m.Variable == "contacto");
            lblCampo2.Text = (campoVO != null) ? campoVO.Valor : string.Empty;

            // Both coordinates must be non-zero. For example, latitude 19.4 with longitude 0 hides
            // the map button.
            layoutMapa.IsVisible = contenidoVO.Latitud != 0 && contenidoVO.Longitud != 0;

            HtmlWebViewSource source = new HtmlWebViewSource();

            // The stored content is inserted as it is into a minimal HTML body, so it is rendered
            // as markup, not as plain text.
            source.Html = string.Format("<html><body>{0}</body></html>", contenidoVO.Contenido);
            vwContenido.Source = source;
        }

        /// <summary>
        /// Descarta el mensaje de depuracion
        /// </summary>
        /// <param name="message">Mensaje a escribir</param>
        private void WriteLine(string message)
        {
        }
    }
}
