using ZenlaTix.VO;
using ZenlaTix.VO.Contenido;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.LugarInteres
{
    /// <summary>
    /// Pagina que muestra el lugar de interes en google maps
    /// </summary>
    public partial class LugarInteresMapaPage : ContentPage
    {
        private SesionVO sesion;
        private ContenidoVO contenidoVO;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sesionVO"></param>
        /// <param name="contenidoVO"></param>
        public LugarInteresMapaPage(SesionVO sesionVO, CategoriaContenidoVO categoriaContenidoVO, ContenidoVO contenidoVO)
        {
            InitializeComponent();

            this.sesion = sesionVO;

            this.contenidoVO = contenidoVO;

            customNavBar.Title = categoriaContenidoVO.Descripcion;
            customNavBar.Sesion = sesion;

            Fill();
        }

        /// <summary>
        /// Llena el formulario
        /// </summary>
        private void Fill()
        {
            try
            {
                // InvariantCulture keeps the decimal point as "." so a culture using "," does not
                // break the coordinate pair, e.g. "q=19.43,-99.13".
                vwContenido.Source = string.Format(CultureInfo.InvariantCulture, "https://maps.google.com/maps?q={0},{1}", contenidoVO.Latitud, contenidoVO.Longitud);
            }
            catch (Exception e)
            {
                WriteLine("LugarInteresMapaPage.Fill: " + e.Message);
            }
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
