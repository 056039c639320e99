/*
 * Shows the active "Mi primer día" contents of one category as a paged, searchable list, and opens
 * a tapped entry in PrimerDiaPage. The constructor builds the filter and starts the first load.
 * FillList fetches one page through RestService, appends it to Items and advances
 * filtroVO.SkipCount. Changing the search text resets the offset and the list before reloading,
 * and reaching the last item asks for the next page. The running activity indicators serve as the
 * shared busy flag: every loader and scroll or search handler returns early while either one runs,
 * so only one load is in flight.
 */
using ZenlaTix.Util;
using ZenlaTix.VO;
using ZenlaTix.VO.Contenido;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.PrimerDia
{
    public partial class PrimerDiaListPage : ContentPage
    {
        /// <summary>
        /// Bound through the anonymous BindingContext; new pages are appended to it, and only a new
        /// search clears it.
        /// </summary>
        private ObservableCollection<ListViewItem> Items { get; set; }
        private SesionVO sesion;
        /// <summary>
        /// Time of the last successful load; OnItemAppearing ignores end-of-list hits that come
        /// within two seconds of it.
        /// </summary>
        private DateTime UltBusqueda;
        /// <summary>
        /// Holds both the search text and the paging offset, and is changed between calls rather
        /// than rebuilt.
        /// </summary>
        private ContenidoFiltroVO filtroVO;

        public PrimerDiaListPage(SesionVO sesionVO, CategoriaContenidoVO categoriaContenidoVO)
        {
            InitializeComponent();
            sesion = sesionVO;
            Items = new ObservableCollection<ListViewItem>();
            BindingContext = new
            {
                Items = Items
            };

            sBar.TextChanged += OnSearchTextChanged;
            lstView.ItemAppearing += OnItemAppearing;

            UltBusqueda = DateTime.Now;
            filtroVO = new ContenidoFiltroVO
            {
                Filter = "",
                MaxResultCount = 20,
                SkipCount = 0,
                TipoEstatus = 1, //ACTIVO
                TipoCategoria = (int)CategoriaContenidoTipo.MiPrimerDia,
                CategoriaId = categoriaContenidoVO.Id,
                Sorting = "Orden"
            };

            lblCategoria.Text = categoriaContenidoVO.Descripcion;
            // Keeps the label's existing text when the category has no legend.
            lblLeyenda.Text = !categoriaContenidoVO.Leyenda.IsNullOrEmpty() ? categoriaContenidoVO.Leyenda : lblLeyenda.Text;
            customNavBar.Sesion = sesion;
            FillList();
        }

        private async void FillList(bool onScroll = false)
        {
            // Returns while another load or a refresh is running, so two pages are never requested
            // at once.
            if ((lstView.IsRefreshing) ||
              (aIndicatorTop.IsRunning) ||
              (aIndicatorBottom.IsRunning))
                return;

            try
            {
                // The indicator starts before the first await, which is what lets the guard above
                // see this load as running.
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
                var rest = new RestService(sesion);
                var lista = await rest.GetPrimerDiaList(filtroVO);
                // The offset advances by one page only when rows came back: with MaxResultCount 20
                // it goes 0, 20, 40. An empty page leaves it unchanged, so a later scroll asks for
                // the same offset again.
                if (lista.Count>0)
                    filtroVO.SkipCount = filtroVO.SkipCount + filtroVO.MaxResultCount;
                foreach (var item in lista)
                {
                    Items.Add(new ListViewItem(item) { Encabezado = item.Titulo, Detalle = item.Resumen });
                }
                UltBusqueda = DateTime.Now;
            }
            catch (Exception ex)
            {
                // If the request throws, the offset is not advanced and the error text is shown in
                // a dialog.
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

        private async void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Debounce: after a one-second wait the event is dropped if the bar's text has changed
            // since, so only the last keystroke of a burst reloads.
            await Task.Delay(1000);
            if ((e.NewTextValue != sBar.Text) ||
                (lstView.IsRefreshing) ||
                (aIndicatorTop.IsRunning) ||
                (aIndicatorBottom.IsRunning))
                return;

            // A new search restarts paging from the first row and discards earlier results.
            filtroVO.SkipCount = 0;
            filtroVO.Filter = sBar.Text;
            Items.Clear();
            FillList();
        }


        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if ((lstView.IsRefreshing) ||
             (Items.Count == 0) ||
             (aIndicatorTop.IsRunning) ||
             (aIndicatorBottom.IsRunning))
                return;

            var last = Items.LastOrDefault();
            // Only the last item triggers paging; the two-second window keeps a freshly appended
            // page from triggering another load right away.
            if (e.Item == last)
            {
                if ((DateTime.Now - UltBusqueda).TotalSeconds <= 2)
                    return;

                FillList(true);
            }
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var lstView = (ListView)sender;
                // Reads SelectedItem rather than e.Item; a null or a failed cast lands in the
                // catch and is shown as a dialog.
                var item = (ListViewItem)lstView.SelectedItem;
                var contenido = (ContenidoVO)item.Entidad;

                var page = new PrimerDiaPage(sesion, contenido);
                await Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }
    }
}
