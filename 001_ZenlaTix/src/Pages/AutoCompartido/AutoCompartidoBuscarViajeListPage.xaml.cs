/*
 * Shows trips the user can ask to join. The list is narrowed by a chosen location, then an office,
 * then free text, and the user can send a request for a seat on one trip. The location picker is
 * filled at construction. A location with a key loads the office picker, while the final null-key
 * "Otros" entry searches without an office. Each change of location or office first calls
 * resetBusqueda, which clears the text, list and paging and bumps a counter. FillList then loads
 * pages by advancing SkipCount on the shared filter, and text, scroll and picker events all feed
 * it.
 */
using ZenlaTix.Util;
using ZenlaTix.VO;
using ZenlaTix.VO.AutoCompartido;
using ZenlaTix.VO.Base;
using ZenlaTix.ViewModel;
using Plugin.PushNotification;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace ZenlaTix.Pages.AutoCompartido
{
    public partial class AutoCompartidoBuscarViajeListPage : ContentPage
    {
        /// <summary>
        /// Rows shown by the list view through the binding context; trips are appended page by page
        /// and cleared on each new search.
        /// </summary>
        ObservableCollection<ListViewItem> Items { get; set; }

        private SesionVO sesion;

        /// <summary>
        /// Time the last load finished; OnItemAppearing uses it to hold back scroll loads that come
        /// too soon after one.
        /// </summary>
        private DateTime UltBusqueda;

        // Counts the resets of the search; a load started under an older one drops its results.
        private int busqueda;

        // A first-page load asked for while another load ran; that load starts it when it ends.
        private bool pendiente;

        /// <summary>
        /// Query state shared by every load: Filter holds the search text, Oficina the chosen
        /// office and SkipCount the paging offset.
        /// </summary>
        private AutoCompartidoFiltroVO filtroVO;

        private WaitViewModel aWaiting;

        ObservableCollection<PickerItem<long?>> ubicacionList;
        ObservableCollection<PickerItem<long>> oficinaList;

        public AutoCompartidoBuscarViajeListPage(SesionVO sesion, AutoCompartidoTipo tipo)
        {
            InitializeComponent();

            this.sesion = sesion;

            this.Items = new ObservableCollection<ListViewItem>();
            // An anonymous object exposes only Items, so the page's XAML can bind the list to it.
            this.BindingContext = new
            {
                Items = Items,
            };

            // Pages of 10 available trips, newest FechaComparte first; Tipo stays fixed for the
            // life of the page and also filters the user's own trips in OnApartarButtonClicked.
            this.filtroVO = new AutoCompartidoFiltroVO
            {
                Filter = "",
                MaxResultCount = 10,
                SkipCount = 0,
                Tipo = tipo,
                SoloDisponibles = true,
                ConvertirFechas = true,
                Sorting = "FechaComparte DESC",
            };
            this.aWaiting = new WaitViewModel();

            this.sBar.TextChanged += OnSearchTextChanged;
            this.lstView.ItemAppearing += OnItemAppearing;
            // Deselects at once, so tapping a row leaves no selection behind; the rows act only
            // through their buttons.
            this.lstView.ItemSelected += (sender, args) =>
            {
                this.lstView.SelectedItem = null;
            };

            customNavBar.Sesion = sesion;

            // For Ida the text asks for a departure point and the office picker below offers
            // arrival points; any other type swaps the two.
            this.lblBusqueda.Text = string.Format("Busca un viaje, ingresando tu código postal, colonia, ruta,  nombre o punto de {0}.", (tipo == AutoCompartidoTipo.Ida ? "partida" : "llegada"));

            this.ubicacionList = new ObservableCollection<PickerItem<long?>>();
            this.cmbUbicacion.ItemsSource = this.ubicacionList;

            this.oficinaList = new ObservableCollection<PickerItem<long>>();
            this.cmbOficina.ItemsSource = this.oficinaList;

            this.cmbOficina.Title = string.Format("Selecciona el Punto de {0}", (tipo == AutoCompartidoTipo.Ida ? "Llegada" : "Partida"));
            this.lblOficina.Text = string.Format("-- Punto de {0} --", (tipo == AutoCompartidoTipo.Ida ? "Llegada" : "Partida"));

            // Stays off until a location or office picks a search scope.
            this.sBar.IsEnabled = false;

            cargarUbicaciones();
        }

        private const string seleccionar = "-- Seleccionar --";

        async void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Debounce: after a one-second pause the handler checks whether this keystroke's text
            // is still the current text.
            await System.Threading.Tasks.Task.Delay(1000);

            // If the text changed during the pause, a later event handles it; text typed while a
            // load runs is ignored here.
            if (e.NewTextValue != sBar.Text || this.lstView.IsRefreshing || aIndicatorTop.IsRunning || aIndicatorBottom.IsRunning)
            {
                return;
            }

            filtroVO.SkipCount = 0;
            filtroVO.Filter = sBar.Text;
            Items.Clear();
            layoutLista.IsVisible = true;
            layoutSinResultados.IsVisible = !layoutLista.IsVisible;
            this.FillList();
        }

        void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (this.lstView.IsRefreshing || this.Items.Count == 0 || aIndicatorTop.IsRunning || aIndicatorBottom.IsRunning)
            {
                return;
            }

            var last = Items.LastOrDefault();

            // Only reaching the last row loads the next page. If the last load ended 1.5 s ago,
            // nothing happens; at 2.5 s, FillOnScroll runs.
            if (e.Item == last)
            {
                if ((DateTime.Now - UltBusqueda).TotalSeconds <= 2)
                {
                    return;
                }

                this.FillOnScroll();
            }
        }

        async void OnApartarButtonClicked(object sender, EventArgs e)
        {
            if (this.IsBusy)
            {
                return;
            }

            try
            {
                this.IsBusy = true;
                aWaiting.Show();

                // The button's BindingContext is its row's view item, whose Entidad holds the
                // trip.
                var mi = (AutoCompartidoViajeViewItem)((Button)sender).BindingContext;
                var miVO = (AutoCompartidoViajeVO)mi.Entidad;

                var restService = new RestService(this.sesion);

                var misViajes = await restService.GetMisViajesList();
                // The user's own trips of the same type, leaving out the trip being requested.
                misViajes = misViajes.Where(m => m.Tipo.Equals(this.filtroVO.Tipo) &&
                                                  !m.Id.Equals(miVO.Id)).ToList();

                var msg = "";
                if (misViajes.Count > 0)
                {
                    msg = "Ya tienes un viaje programado con ";

                    // Names are joined with ", ", for example "Ya tienes un viaje programado con
                    // A, B los mismos días…" for two trips.
                    for (int i = 0; i < misViajes.Count; i++)
                    {
                        var mvo = misViajes[i];

                        msg += (i > 0 ? ", " : "") + mvo.EmpleadoDesc;
                    }

                    msg += " los mismos días.\n¿Deseas solicitar otro viaje?";

                    if (!await this.DisplayAlert("Confirmación", msg, "Aceptar", "Cancelar"))
                    {
                        return;
                    }
                }
                else if (!await this.DisplayAlert("Confirmación", "¿Confirma que desea apartar el viaje?", "Aceptar", "Cancelar"))
                {
                    return;
                }

                // Sends only the trip Id as the seat request.
                await restService.SolicitarCompartirPasajero(new EntidadVO<long> { Id = miVO.Id.Value });

                // Hidden before the success alert, so the waiting view does not sit over it;
                // finally hides again on the cancel and error paths.
                aWaiting.Hide();
                this.IsBusy = false;

                await this.DisplayAlert("Aviso", "¡Tu solicitud fue enviada al responsable del viaje espera la confirmación!", "Aceptar");

                // Reuses the nav bar's back handler to leave the page once the request is sent.
                customNavBar.OnBackButtonIconTapped(this, null);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
            finally
            {
                aWaiting.Hide();
                this.IsBusy = false;
            }
        }

        void OnUbicacionTapped(object sender, EventArgs e)
        {
            // Tapping the label opens the picker only when it has entries.
            if (ubicacionList.Count > 0)
            {
                this.cmbUbicacion.Focus();
            }
        }

        void OnOficinaTapped(object sender, EventArgs e)
        {
            if (oficinaList.Count > 0)
            {
                this.cmbOficina.Focus();
            }
        }

        /// <summary>
        /// A new location always drops the office list, office filter and current search, even when
        /// the selection is cleared (index -1).
        /// </summary>
        async void OnUbicacionSelectedIndexChanged(object sender, EventArgs e)
        {
            var cmb = (Picker)sender;
            var i = cmb.SelectedIndex;

            this.lblUbicacion.IsVisible = true;
            this.lblUbicacionDesc.IsVisible = !lblUbicacion.IsVisible;
            this.lblUbicacionDesc.Text = null;

            oficinaList.Clear();
            filtroVO.Oficina = null;
            this.lblOficinaDesc.Text = null;
            this.lblOficina.IsVisible = true;
            this.lblOficinaDesc.IsVisible = !lblOficina.IsVisible;

            resetBusqueda();

            if (i != -1)
            {
                var item = (PickerItem<long?>)cmb.SelectedItem;

                this.lblUbicacionDesc.Text = item.Descripcion;
                this.lblUbicacion.IsVisible = false;
                this.lblUbicacionDesc.IsVisible = !lblUbicacion.IsVisible;

                // A keyed location waits for an office choice before searching; the null-key
                // "Otros" entry searches at once with no office.
                if (item.Clave != null)
                {
                    await cargarOficinas(item.Clave.Value);
                }
                else
                {
                    this.sBar.IsEnabled = true;
                    FillList();
                }
            }
        }

        void OnOficinaSelectedIndexChanged(object sender, EventArgs e)
        {
            var cmb = (Picker)sender;
            var i = cmb.SelectedIndex;

            filtroVO.Oficina = null;
            this.lblOficinaDesc.Text = null;
            this.lblOficina.IsVisible = true;
            this.lblOficinaDesc.IsVisible = !lblOficina.IsVisible;

            resetBusqueda();

            if (i != -1)
            {
                var item = (PickerItem<long>)cmb.SelectedItem;

                // The office key goes into the shared filter, so this load and later page loads
                // are limited to it.
                this.filtroVO.Oficina = item.Clave;
                this.lblOficinaDesc.Text = item.Descripcion;
                this.lblOficina.IsVisible = false;
                this.lblOficinaDesc.IsVisible = !lblOficina.IsVisible;
                this.sBar.IsEnabled = true;

                FillList();
            }
        }

        private void FillOnScroll()
        {
            FillList(true);
        }

        private async void FillList(bool onScroll = false)
        {
            // One load at a time: the running indicators act as the busy flag for both first-page
            // and scroll loads. A first-page load asked for meanwhile runs when the current one ends.
            if (this.lstView.IsRefreshing || aIndicatorTop.IsRunning || aIndicatorBottom.IsRunning)
            {
                // Scroll requests made during a load are dropped, but a first-page request is
                // remembered; an earlier pending request is kept.
                pendiente = pendiente || !onScroll;
                return;
            }

            // Captures the search counter, so the check after the await can tell whether
            // resetBusqueda ran meanwhile.
            var busquedaActual = busqueda;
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


                await System.Threading.Tasks.Task.Delay(500);

                // Blocks typing while the request runs; finally turns it back on.
                this.sBar.IsEnabled = false;

                var restService = new RestService(this.sesion);
                var lista = await restService.GetBuscarAutoCompartidoList(filtroVO);

                // The area or office changed while loading: these trips belong to the old one.
                if (busquedaActual != busqueda)
                {
                    return;
                }

                // The offset moves by the page size whenever anything came back. For example, a
                // first page of 10 makes SkipCount 10 for the next scroll, and an empty page
                // leaves it unchanged.
                if (lista.Count > 0)
                {
                    filtroVO.SkipCount += filtroVO.MaxResultCount;
                }

                foreach (var autoCompartidoVO in lista)
                {
                    Items.Add(new AutoCompartidoViajeViewItem(autoCompartidoVO));
                }

                UltBusqueda = DateTime.Now;

                // SkipCount is still 0 only when no earlier page returned trips, so the empty
                // message shows only for an empty first page.
                if (lista.Count == 0 && filtroVO.SkipCount == 0)
                {
                    layoutSinResultados.IsVisible = true;
                    layoutLista.IsVisible = !layoutSinResultados.IsVisible;
                }

                if (lista.Count > 0 && filtroVO.SkipCount > 0)
                {
                    layoutLista.IsVisible = true;
                    layoutSinResultados.IsVisible = !layoutLista.IsVisible;
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
            finally
            {

                this.sBar.IsEnabled = true;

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

                // Also runs after a dropped stale load. An office change during a load sets
                // pendiente again through FillList, so the new first page starts here.
                if (pendiente)
                {
                    pendiente = false;
                    FillList();
                }
            }
        }

        private async void cargarUbicaciones()
        {
            ubicacionList.Clear();

            try
            {
                this.IsBusy = true;
                aWaiting.Show();

                var restService = new RestService(this.sesion);
                var lista = await restService.GetUbicacionesForCombobox();

                foreach (var item in lista)
                {
                    // Each Value is parsed as a number; a parse failure goes to the catch and is
                    // shown as an alert.
                    ubicacionList.Add(new PickerItem<long?>(long.Parse(item.Value), item.DisplayText));
                }

                // Always added last, with a null key, to offer a search with no office.
                ubicacionList.Add(new PickerItem<long?>(null, "Otros"));

                aWaiting.Hide();
                this.IsBusy = false;
            }
            catch (Exception ex)
            {
                aWaiting.Hide();
                this.IsBusy = false;
                await this.DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Returns a Task so the location handler can await the office list before going on.
        /// </summary>
        private async System.Threading.Tasks.Task cargarOficinas(long ubicacion)
        {
            oficinaList.Clear();

            try
            {
                this.IsBusy = true;
                aWaiting.Show();

                var restService = new RestService(this.sesion);
                var lista = await restService.GetOficinasForCombobox(ubicacion);

                foreach (var item in lista)
                {
                    // Entries without display text are skipped.
                    if (!item.DisplayText.IsNullOrEmpty())
                    {
                        oficinaList.Add(new PickerItem<long>(long.Parse(item.Value), item.DisplayText));
                    }
                }

                aWaiting.Hide();
                this.IsBusy = false;
            }
            catch (Exception ex)
            {
                aWaiting.Hide();
                this.IsBusy = false;
                await this.DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        private void resetBusqueda()
        {
            // The handler is detached while the text is cleared, so clearing does not start a
            // debounced search of its own.
            sBar.TextChanged -= OnSearchTextChanged;
            sBar.Text = string.Empty;
            sBar.IsEnabled = false;
            sBar.TextChanged += OnSearchTextChanged;

            filtroVO.Filter = string.Empty;
            filtroVO.SkipCount = 0;
            // Invalidates any load in flight and drops its pending first-page request; that load's
            // results are then discarded.
            busqueda++;
            pendiente = false;

            Items.Clear();
            layoutLista.IsVisible = true;
            layoutSinResultados.IsVisible = !layoutLista.IsVisible;
        }
    }
}
