/*
 * Shows a searchable, paged list of AvisoOportuno content, loaded from the REST service into an
 * observable collection that the list view binds to. The constructor builds the shared filter and
 * loads the first page. A search text change, after a one-second pause, resets paging and reloads.
 * Reaching the last item appends the next page. FillList shares filtroVO and UltBusqueda with
 * these handlers, and the running indicators serve as its busy flag. Tapping an item fetches the
 * full content and opens the detail page.
 */
using ZenlaTix.Util;
using ZenlaTix.VO;
using ZenlaTix.VO.Base;
using ZenlaTix.VO.Contenido;
using ZenlaTix.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.AvisoOportuno
{
    public partial class AvisoOportunoListPage : ContentPage
    {
        /// <summary>
        /// Exposed to bindings as Contenidos; each entry wraps its ContenidoVO in Entidad, which
        /// OnItemTapped casts back.
        /// </summary>
        private ObservableCollection<ListViewItem> Items { get; set; }
        private SesionVO sesion;
        /// <summary>
        /// Time of the last successful load; OnItemAppearing will not page again within 2 seconds
        /// of it.
        /// </summary>
        private DateTime UltBusqueda;
        /// <summary>
        /// Filter shared by every load: SkipCount is the paging cursor, advanced by FillList and
        /// reset to 0 by a new search.
        /// </summary>
        private ContenidoFiltroVO filtroVO;
        private WaitViewModel aWaiting;

        public AvisoOportunoListPage(SesionVO sesionVO)
        {
            InitializeComponent();

            sesion = sesionVO;
            Items = new ObservableCollection<ListViewItem>();
            BindingContext = new { Contenidos = Items };
            sBar.TextChanged += OnSearchTextChanged;
            lstView.ItemAppearing += OnItemAppearing;
            UltBusqueda = DateTime.Now;
            filtroVO = new ContenidoFiltroVO
            {
                Filter = "",
                MaxResultCount = 20,
                SkipCount = 0,
                TipoEstatus = 1,
                TipoCategoria = (int)CategoriaContenidoTipo.AvisoOportuno,
                Sorting = "Orden"
            };
            aWaiting = new WaitViewModel();

            customNavBar.Sesion = sesion;
            FillList();
        }

        private async void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Debounce: the search only proceeds if the text is unchanged after the delay. For
            // example, when typing "ab" quickly, the handler for "a" sees "ab" and returns.
            await Task.Delay(1000);
            if (e.NewTextValue != sBar.Text || lstView.IsRefreshing || aIndicatorTop.IsRunning || aIndicatorBottom.IsRunning)
                return;

            // A new search starts again from the first page and empties the list before reloading.
            filtroVO.SkipCount = 0;
            filtroVO.Filter = sBar.Text;
            Items.Clear();
            FillList();
        }

        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // seguridades para asegurar consistencia
            if (lstView.IsRefreshing || Items.Count == 0 || aIndicatorTop.IsRunning || aIndicatorBottom.IsRunning)
                return;

            //obten el ultimo item de la lista
            var itemLast = Items.LastOrDefault();

            //veriricar que el item aparecido sea realmente el ultimo, si no lo es retornar
            if (e.Item != itemLast)
                return;

            if ((DateTime.Now - UltBusqueda).TotalSeconds <= 2)
                return;

            // Appends the next page using the bottom indicator instead of the top one.
            FillList(true);
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Assumes the sender is the ListView and the selected item is a ListViewItem whose
            // Entidad is a ContenidoVO.
            ContenidoVO contenidoVO = (ContenidoVO)((ListViewItem)((ListView)sender).SelectedItem).Entidad;
            OnGetContenido(contenidoVO);
        }

        private async void FillList(bool onScroll = false)
        {
            // A running indicator means a load is in progress; returning here keeps two loads from
            // reading and advancing the same SkipCount.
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
                sBar.IsEnabled = false;

                RestService restService = new RestService(sesion);
                var response = await restService.GetAvisoOportunoList(filtroVO);
                // The cursor advances by the page size only when results arrive, e.g. 0 → 20 → 40;
                // an empty page leaves it unchanged.
                if (response.Count > 0)
                {
                    filtroVO.SkipCount += filtroVO.MaxResultCount;
                }

                foreach (var item in response)
                {
                    Items.Add(new ListViewItem(item)
                    {
                        Encabezado = item.Titulo,
                        Detalle = item.Resumen
                    });
                }

                UltBusqueda = DateTime.Now;
            }
            catch (Exception ex)
            {
                // Failures show as an alert, and items already added stay in the list.
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
            finally
            {
                // Runs even after an error, re-enabling search and hiding whichever indicator was
                // shown at the start.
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

        private async void OnGetContenido(ContenidoVO contenidoVO)
        {
            // Ignores taps while a fetch is already running.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                aWaiting.Show();

                RestService restService = new RestService(sesion);
                var busquedaVO = new EntidadVO<long> { Id = contenidoVO.Id.Value };
                var contenidoResultVO = await restService.GetContenido(busquedaVO);
                if (contenidoResultVO == null)
                    throw new TelvirexException("No se encuentra el Aviso Oportuno.");

                // The wait indicator is cleared before navigation; the catch clears it on failure.
                aWaiting.Hide();
                IsBusy = false;

                var page = new AvisoOportunoPage(sesion, contenidoResultVO);
                await Navigation.PushAsync(page);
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
