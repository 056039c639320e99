/*
 * Shows a searchable, paged list of active content items for one points-of-interest category, and
 * opens a detail page for a tapped item. One ContenidoFiltroVO is shared by every load. FillList
 * sends it, appends the results to the bound Items collection and advances SkipCount. The search
 * handler resets it to the first page with the new text, and reaching the last row asks for the
 * next page. The running state of the two activity indicators is what stops loads from
 * overlapping. Tapping a row fetches its full record by Id before pushing LugarInteresPage.
 */
using ZenlaTix.Util;
using ZenlaTix.ViewModel;
using ZenlaTix.VO;
using ZenlaTix.VO.Base;
using ZenlaTix.VO.Contenido;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.LugarInteres
{
    /// <summary>
    /// Muestra la lista de lugares de interes
    /// </summary>
    public partial class LugarInteresListPage : ContentPage
    {
        private SesionVO sesion;
        /// <summary>
        /// Bound through the anonymous object set as BindingContext; because it is observable, rows
        /// added by FillList appear without rebinding.
        /// </summary>
        private ObservableCollection<ListViewItem> Items { get; set; }
        /// <summary>
        /// Time of the last successful load, which OnItemAppearing uses to throttle page requests.
        /// </summary>
        private DateTime UltBusqueda;
        private ContenidoFiltroVO filtroVO;
        private WaitViewModel aWaiting;
        private CategoriaContenidoVO categoriaContenidoVO;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sesionVO"></param>
        public LugarInteresListPage(SesionVO sesionVO, CategoriaContenidoVO categoriaContenidoVO)
        {
            InitializeComponent();

            this.sesion = sesionVO;
            this.categoriaContenidoVO = categoriaContenidoVO;

            Items = new ObservableCollection<ListViewItem>();
            BindingContext = new { Items };

            sBar.TextChanged += OnSearchTextChanged;
            lstView.ItemAppearing += OnItemAppearing;

            UltBusqueda = DateTime.Now;

            // Page size 20 starting at offset 0. SkipCount grows by MaxResultCount after each
            // non-empty page, so the first scroll load asks for offsets 20 to 39.
            filtroVO = new ContenidoFiltroVO()
            {
                Filter = "",
                MaxResultCount = 20,
                SkipCount = 0,
                TipoEstatus = 1, //Estatus: Activo
                TipoCategoria = (int)CategoriaContenidoTipo.LugaresDeInteres,
                CategoriaId = categoriaContenidoVO.Id,
                Sorting = "Orden"
            };

            // Keeps the label text from the XAML when the category has no legend.
            lblLeyenda.Text = (!categoriaContenidoVO.Leyenda.IsNullOrEmpty()) ? categoriaContenidoVO.Leyenda : lblLeyenda.Text;

            customNavBar.Title = categoriaContenidoVO.Descripcion;
            customNavBar.Sesion = sesion;

            aWaiting = new WaitViewModel();

            //Nunca se debe cargar el listview dentro el OnAppearing, pues al hacerlo, dicho metodo no regresara hasta que la lista se cargue y
            //el motivo del load es solo para visualizacion y su motivo no es critico, por este motivo es mejor mostrar la pantalla de una vez y mostrar un progressbar hasta que se haya cargado la info
            FillList();
        }

        /// <summary>
        /// Carga la lista
        /// </summary>
        /// <param name="onScroll"></param>
        private async void FillList(bool onScroll = false)
        {
            // Returns while any load is marked as running. The indicator is switched on before the
            // first await below, so a call arriving during a fetch sees it and returns.
            if (lstView.IsRefreshing || aIndicatorTop.IsRunning || aIndicatorBottom.IsRunning)
                return;

            try
            {
                if (onScroll)
                {
                    layoutIndicatorBottom.IsVisible = true;
                    aIndicatorBottom.IsRunning = layoutIndicatorBottom.IsVisible;
                }
                else
                {
                    layoutIndicatorTop.IsVisible = true;
                    aIndicatorTop.IsRunning = layoutIndicatorTop.IsVisible;
                }
                await Task.Delay(500);
                // The search bar stays disabled during the fetch and is re-enabled in finally,
                // whether or not the request failed.
                sBar.IsEnabled = false;

                RestService restService = new RestService(sesion);

                List<ContenidoVO> itemVOList;
                itemVOList = await restService.GetLugarInteresList(filtroVO);

                // An empty page leaves SkipCount unchanged, so a later scroll repeats the request
                // at the same offset.
                if (itemVOList.Count > 0)
                    filtroVO.SkipCount += filtroVO.MaxResultCount; //siguiente pag

                foreach (ContenidoVO itemVO in itemVOList)
                {
                    Items.Add(new ListViewItem(itemVO)
                    {
                        Encabezado = itemVO.Titulo, //Titulo
                        Detalle = itemVO.Resumen //Resumen
                    });
                }
                // Set only on success; after a failure the 2-second throttle still measures from
                // the previous good load.
                UltBusqueda = DateTime.Now;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
            finally
            {
                sBar.IsEnabled = true;
                if (onScroll)
                {
                    layoutIndicatorBottom.IsVisible = false;
                    aIndicatorBottom.IsRunning = layoutIndicatorBottom.IsVisible;
                }
                else
                {
                    layoutIndicatorTop.IsVisible = false;
                    aIndicatorTop.IsRunning = layoutIndicatorTop.IsVisible;
                }
            }
        }

        /// <summary>
        /// Evento OnTextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke waits one second and then continues only if the text is still the
            // same, so typing "abc" quickly triggers a single search for "abc".
            await System.Threading.Tasks.Task.Delay(1000);
            if (e.NewTextValue != sBar.Text)
                return;

            // If a load is running, this text change is not applied.
            if (lstView.IsRefreshing || aIndicatorTop.IsRunning || aIndicatorBottom.IsRunning)
                return;

            // Restarts paging at offset 0 and clears the old rows before loading the filtered
            // first page.
            filtroVO.SkipCount = 0;
            filtroVO.Filter = sBar.Text;
            Items.Clear();
            FillList();
        }

        /// <summary>
        /// Evento OnItemAppearing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (lstView.IsRefreshing || Items.Count == 0 || aIndicatorTop.IsRunning || aIndicatorBottom.IsRunning)
                return;

            ListViewItem itemTail = Items.LastOrDefault();

            if (e.Item == itemTail)
            {
                // If the last page arrived 1.5 seconds ago, reaching the end does nothing; at 2.1
                // seconds the next page is requested.
                if ((DateTime.Now - UltBusqueda).TotalSeconds <= 2)
                    return; //muy pocos segundos desde la ultima consulta

                FillList(true);
            }
        }

        /// <summary>
        /// Evento OnItemTapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The row's Entidad holds the ContenidoVO it was built from in FillList, and the cast
            // relies on that.
            ContenidoVO itemVO = (ContenidoVO)((ListViewItem)((ListView)sender).SelectedItem).Entidad;

            OnGetContenido(itemVO);
        }

        /// <summary>
        /// Obtiene la informacion para mostrar los detalles de un contenido
        /// </summary>
        private async void OnGetContenido(ContenidoVO contenidoVO)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                aWaiting.Show();

                RestService restService = new RestService(sesion);
                // List rows carry only summary data, so the full record is fetched by Id. A null
                // Id throws inside the try and ends in the alert.
                ContenidoVO contenidoDetVO = await restService.GetContenido(new EntidadVO<long>() { Id = contenidoVO.Id.Value });

                // Turns a missing record into an exception so it shares the alert path below.
                if (contenidoDetVO == null)
                    throw new TelvirexException("No se encuentra el Lugar de interes.");

                // Busy state is cleared before pushing, so on returning to this page another row
                // can be opened.
                aWaiting.Hide();
                IsBusy = false;

                LugarInteresPage lugarInteresPage = new LugarInteresPage(sesion, categoriaContenidoVO, contenidoDetVO);
                await Navigation.PushAsync(lugarInteresPage);
            }
            catch (Exception ex)
            {
                aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }
    }
}
