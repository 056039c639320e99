/*
 * Entry page for the "Mi primer día" section. It first asks the server whether the section is
 * enabled, then shows either a placeholder or the matching content categories. Two lists share one
 * search bar: lstView1 holds the categories (Items1), lstView2 holds paged content search results
 * (Items2), and the search text decides which list is visible. Tapping a category opens
 * PrimerDiaListPage, and tapping a result opens PrimerDiaPage. The two activity indicators double
 * as the busy flag that every loader and handler checks, and filtroContenidoVO carries the search
 * text and paging offset between calls.
 */
using ZenlaTix.Util;
using ZenlaTix.VO;
using ZenlaTix.VO.Contenido;
using ZenlaTix.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.PrimerDia
{
    public partial class PrimerDiaMenuPage : ContentPage
    {
        /// <summary>
        /// Categories, filled by FillList with no paging.
        /// </summary>
        private ObservableCollection<ListViewItem> Items1 { get; set; }
        /// <summary>
        /// Search results, cleared on each new non-empty search and extended page by page on
        /// scroll.
        /// </summary>
        private ObservableCollection<ListViewItem> Items2 { get; set; }
        private SesionVO sesion;
        /// <summary>
        /// Time of the last successful load; OnItemAppearing uses it to ignore end-of-list hits
        /// within two seconds.
        /// </summary>
        private DateTime UltBusqueda;
        private ContenidoFiltroVO filtroContenidoVO;
        private WaitViewModel aWaiting;

        public PrimerDiaMenuPage(SesionVO sesionVO)
        {
            InitializeComponent();
            sesion = sesionVO;
            Items1 = new ObservableCollection<ListViewItem>();
            Items2 = new ObservableCollection<ListViewItem>();
            BindingContext = new 
            {
                Items1 = Items1,
                Items2 = Items2
            };

            sBar.TextChanged += OnSearchTextChanged;
            lstView1.ItemAppearing += OnItemAppearing;
            lstView2.ItemAppearing += OnItemAppearing;

            UltBusqueda = DateTime.Now;
            // Unlike the list page, no CategoriaId is set here, so the filter narrows only by
            // TipoCategoria, status and text.
            filtroContenidoVO = new ContenidoFiltroVO
            {
                Filter = "",
                MaxResultCount = 20,
                SkipCount = 0,
                TipoEstatus = 1, //ACTIVO
                TipoCategoria = (int)CategoriaContenidoTipo.MiPrimerDia,
                Sorting = "Orden"
            };

            customNavBar.Sesion = sesion;
            aWaiting = new WaitViewModel();
            // Both lists stay hidden until the enabled check answers; FillList is started from
            // there, not from the constructor.
            ValidarHabilitado();
        }

        private async void FillList()
        {
            // Checks both lists and both indicators, because the category load and the search load
            // share them.
            if ((lstView1.IsRefreshing) ||
                (lstView2.IsRefreshing) ||
               (aIndicatorTop.IsRunning) ||
               (aIndicatorBottom.IsRunning))
                return;

            try
            {
                layoutIndicatorTop.IsVisible = true;
                aIndicatorTop.IsRunning = layoutIndicatorTop.IsVisible;
                await Task.Delay(500);
              
                sBar.IsEnabled = false;
                var rest = new RestService(sesion);
                // All active categories are fetched and then filtered locally to the MiPrimerDia
                // type; this list has no offset or paging.
                var lista = (await rest.GetCategoriaContenidoActivoList()).Where(m => m.Tipo == CategoriaContenidoTipo.MiPrimerDia).ToList();
               
                foreach (var item in lista)
                {
                    // Categories get only a heading and no detail line.
                    Items1.Add(new ListViewItem(item) { Encabezado = item.Descripcion });
                }
                UltBusqueda = DateTime.Now;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
            finally
            {
                sBar.IsEnabled = true;
                layoutIndicatorTop.IsVisible = false;
                aIndicatorTop.IsRunning = layoutIndicatorTop.IsVisible;
            }
        }

        private async void FillListContenido(bool onScroll = false)
        {
            // Same guard as FillList, so a category load and a search load never overlap.
            if ((lstView1.IsRefreshing) ||
                (lstView2.IsRefreshing) ||
               (aIndicatorTop.IsRunning) ||
               (aIndicatorBottom.IsRunning))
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
                var rest = new RestService(sesion);
                var lista = await rest.GetPrimerDiaList(filtroContenidoVO);
                // The offset advances only on a non-empty page, going 0, 20, 40 with the default
                // page size. An empty page leaves it unchanged for the next scroll to retry.
                if (lista.Count>0)
                    filtroContenidoVO.SkipCount = filtroContenidoVO.SkipCount + filtroContenidoVO.MaxResultCount;
                foreach (var item in lista)
                {
                    Items2.Add(new ListViewItem(item) { Encabezado = item.Titulo, Detalle = item.Resumen });
                }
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

        private async void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // One-second debounce: an event whose text no longer matches the bar is stale and is
            // dropped.
            await Task.Delay(1000);
            if ((e.NewTextValue != sBar.Text) ||
                (lstView1.IsRefreshing) ||
                (lstView2.IsRefreshing) ||
                (aIndicatorTop.IsRunning) ||
                (aIndicatorBottom.IsRunning))
                return;

            // Clearing the text only switches back to the category list; Items2 and the filter
            // keep the old search until the next non-empty text.
            if (e.NewTextValue == "")
            {
                lstView1.IsVisible = true;
                lstView2.IsVisible = false;
            }
            else
            {
                // A new search restarts paging and empties the old results before loading.
                filtroContenidoVO.SkipCount = 0;
                filtroContenidoVO.Filter = sBar.Text;
                lstView1.IsVisible = false;
                lstView2.IsVisible = true;
                Items2.Clear();
                FillListContenido();
            }
        }

        private void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            ListView lstView = (ListView)sender;
            // One handler serves both lists, but only the search list pages, so appearances in the
            // category list return right away.
            bool esBusqueda = lstView == lstView2;
            var _Items = (lstView == lstView1 ? Items1 : Items2);

            if (!esBusqueda)
                return;

            if ((lstView.IsRefreshing) ||
             (_Items.Count == 0) ||
             (aIndicatorTop.IsRunning) ||
             (aIndicatorBottom.IsRunning))
                return;

            var last = _Items.LastOrDefault();
            if (e.Item == last)
            {
                // Skips end-of-list hits within two seconds of the last load, so a newly appended
                // page does not immediately fetch another.
                if ((DateTime.Now - UltBusqueda).TotalSeconds <= 2)
                    return;

                FillListContenido(true);
            }
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var lstView = (ListView)sender;
                var item = (ListViewItem)lstView.SelectedItem;
                // The sender decides the item type: results hold ContenidoVO, and categories hold
                // CategoriaContenidoVO.
                if (lstView == lstView2)
                {
                    var contenido = (ContenidoVO)item.Entidad;
                    var page = new PrimerDiaPage(sesion, contenido);
                    await Navigation.PushAsync(page);
                }
                else
                {
                    var catCont = (CategoriaContenidoVO)item.Entidad;
                    var page = new PrimerDiaListPage(sesion, catCont);
                    await Navigation.PushAsync(page);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        private async void ValidarHabilitado()
        {
            // The search bar, the category list and the placeholder all start hidden, so nothing
            // shows before the server answers.
            sBar.IsVisible = false;
            lstView1.IsVisible = false;
            layoutProximamente.IsVisible = false;
            try
            {
                IsBusy = true;
                aWaiting.Show();
                var rest = new RestService(sesion);
                var resp = await rest.GetIsPrimerDiaHabilitado();
                aWaiting.Hide();
                IsBusy = false;
                // When resp is true, the search bar and categories are shown; when false, only the
                // placeholder is shown.
                sBar.IsVisible = resp;
                lstView1.IsVisible = resp;
                layoutProximamente.IsVisible = !resp;
                // Categories load half a second after the controls appear, and only when the
                // section is enabled.
                await Task.Delay(500);
                if (resp)
                    FillList();
            }
            catch (Exception ex)
            {
                // On failure, the waiting view is hidden, all three sections stay hidden, and only
                // the dialog appears.
                aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }
    }
}
