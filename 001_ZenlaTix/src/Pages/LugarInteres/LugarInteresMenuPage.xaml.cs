/*
 * Presents a menu of points-of-interest categories and opens the list page for the one the user
 * taps. The constructor starts cargarCategorias without waiting for it. That method fetches the
 * active content categories, keeps those of the points-of-interest type, and stores each in one of
 * eight fields according to its Llave key. Every tap handler passes its field to OnCategoria,
 * which does nothing while that field is null. Taps made before the load finishes, after a failed
 * load, or on a category the server did not return are therefore ignored.
 */
using ZenlaTix.Util;
using ZenlaTix.ViewModel;
using ZenlaTix.VO;
using ZenlaTix.VO.Contenido;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.LugarInteres
{
    /// <summary>
    /// Menu de LugarInteres
    /// </summary>
    public partial class LugarInteresMenuPage : ContentPage
    {
        private SesionVO sesion;
        /// <summary>
        /// Each of these eight fields stays null until cargarCategorias finds a category with the
        /// matching key.
        /// </summary>
        private CategoriaContenidoVO catAlimentos;
        private CategoriaContenidoVO catEducacion;
        private CategoriaContenidoVO catEntretenimiento;
        private CategoriaContenidoVO catMascotas;
        private CategoriaContenidoVO catModa;
        private CategoriaContenidoVO catBienestar;
        private CategoriaContenidoVO catSupermercados;
        private CategoriaContenidoVO catServicios;
        /// <summary>
        /// Overlay shown while the categories load.
        /// </summary>
        private WaitViewModel aWaiting;

        // Note: redirige a LugarInteresListPage

        /// <summary>
        /// Constructor
        /// </summary>
        public LugarInteresMenuPage(SesionVO sesionVO)
        {
            InitializeComponent();

            this.sesion = sesionVO;

            aWaiting = new WaitViewModel();

            customNavBar.Sesion = sesion;

            // Async void: the constructor returns and the page appears before the categories
            // arrive.
            cargarCategorias();
        }

        /// <summary>
        /// Evento OnAlimentosTapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAlimentosTapped(object sender, EventArgs e)
        {
            // Passes the field as it is at tap time, which is null until loading completes.
            OnCategoria(catAlimentos);
        }

        /// <summary>
        /// Evento OnEducacionTapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEducacionTapped(object sender, EventArgs e)
        {
            OnCategoria(catEducacion);
        }

        /// <summary>
        /// Evento OnEntretenimientoTapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEntretenimientoTapped(object sender, EventArgs e)
        {
            OnCategoria(catEntretenimiento);
        }

        /// <summary>
        /// Evento OnMascotasTapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMascotasTapped(object sender, EventArgs e)
        {
            OnCategoria(catMascotas);
        }

        /// <summary>
        /// Evento OnModaTapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnModaTapped(object sender, EventArgs e)
        {
            OnCategoria(catModa);
        }

        /// <summary>
        /// Evento OnBienestarTapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBienestarTapped(object sender, EventArgs e)
        {
            OnCategoria(catBienestar);
        }

        /// <summary>
        /// Evento OnSupermercadosTapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSupermercadosTapped(object sender, EventArgs e)
        {
            OnCategoria(catSupermercados);
        }

        /// <summary>
        /// Evento OnServiciosTapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnServiciosTapped(object sender, EventArgs e)
        {
            OnCategoria(catServicios);
        }

        /// <summary>
        /// Carga las categorias de lugares de interes
        /// </summary>
        private async void cargarCategorias()
        {
            try
            {
                IsBusy = true;
                aWaiting.Show();

                RestService restService = new RestService(sesion);

                // Only categories whose Tipo is LugaresDeInteres are kept; LugarInteresListPage
                // uses the same type value in its filter.
                var categoriaList = (await restService.GetCategoriaContenidoActivoList()).Where(m => m.Tipo == CategoriaContenidoTipo.LugaresDeInteres).ToList();

                foreach (CategoriaContenidoVO categoriaContenidoVO in categoriaList)
                {
                    // Keys outside the eight cases are skipped. If two categories share a key, the
                    // later one in the list overwrites the earlier one.
                    switch (categoriaContenidoVO.Llave)
                    {
                        case "LUGINT01":
                            catAlimentos = categoriaContenidoVO;
                            break;
                        case "LUGINT02":
                            catEducacion = categoriaContenidoVO;
                            break;
                        case "LUGINT03":
                            catEntretenimiento = categoriaContenidoVO;
                            break;
                        case "LUGINT04":
                            catMascotas = categoriaContenidoVO;
                            break;
                        case "LUGINT05":
                            catModa = categoriaContenidoVO;
                            break;
                        case "LUGINT06":
                            catBienestar = categoriaContenidoVO;
                            break;
                        case "LUGINT07":
                            catSupermercados = categoriaContenidoVO;
                            break;
                        case "LUGINT08":
                            catServicios = categoriaContenidoVO;
                            break;
                    }
                }

                // Cleared only after every matching field has been assigned.
                aWaiting.Hide();
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // The fetch and filter run before any field is set, so after an error every
                // category stays null and the menu taps do nothing.
                aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Muestra la lista de lugares de interes de la categoria
        /// </summary>
        /// <param name="categoriaContenidoVO"></param>
        private async void OnCategoria(CategoriaContenidoVO categoriaContenidoVO)
        {
            // Null means the category was not loaded, and the tap is then ignored without a
            // message.
            if (categoriaContenidoVO != null)
            {
                // The list page receives the whole category: it uses its Id in the filter, its
                // Descripcion as the title and its Leyenda as the header text.
                LugarInteresListPage lugarInteresListPage = new LugarInteresListPage(sesion, categoriaContenidoVO);
                await Navigation.PushAsync(lugarInteresListPage);
            }
        }
    }
}
