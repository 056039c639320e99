/*
 * Drives a form for offering a shared car ride. A trip value object is set as BindingContext and
 * filled through pickers for seats, time, weekdays, car make, model and colour, and a departure or
 * arrival location; it is then validated and saved or cancelled through RestService. Either
 * activaModoNuevo or activaModoEdicion must run first: each binds the trip, loads the catalogue
 * pickers from the server, restores saved choices, attaches the picker change handlers and builds
 * the validator the share button uses. Picker handlers write the chosen key and description into
 * the trip and reset dependent choices, such as the model after a make change or the office after
 * a location change. The page also lists passengers, and tapping one lets the driver authorise,
 * reject, cancel or chat, after which the list is reloaded from the server.
 */
using ZenlaTix.Customs;
using ZenlaTix.Pages.Chat;
using ZenlaTix.Util;
using ZenlaTix.VO;
using ZenlaTix.VO.AutoCompartido;
using ZenlaTix.VO.Base;
using ZenlaTix.VO.Catalogo;
using ZenlaTix.VO.Chat;
using ZenlaTix.VO.Combo;
using ZenlaTix.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.AutoCompartido
{
    public partial class AutoCompartidoPage : ContentPage
    {
        /// <summary>
        /// Shows validation errors next to this page's controls; it is cleared and refilled on each
        /// share attempt.
        /// </summary>
        private ValidatorDisplay vDisplay;
        /// <summary>
        /// Created by addRules only after a trip is bound. OnCompartirButtonClicked calls it, so
        /// the share button depends on one of the activaModo methods having run first.
        /// </summary>
        private AValidator aValidator;
        /// <summary>
        /// Passed to every RestService created on this page and to the chat page.
        /// </summary>
        private SesionVO sesion;
        /// <summary>
        /// Weekday entries edited by AutoCompartidoDiasListPage. Their IsSeleccionado flags are
        /// copied into the trip's Dias on save and copied back from it in edit mode.
        /// </summary>
        private List<AutoCompartidoDiaVO> dias;
        /// <summary>
        /// Overlay shown during server calls; every success path and every catch block hides it
        /// again.
        /// </summary>
        private WaitViewModel aWaiting;
        /// <summary>
        /// Make picker items; the null key marks the trailing "Otros" entry, which switches the
        /// form to a free-text make and model field.
        /// </summary>
        private ObservableCollection<PickerItem<int?>> marcaList;
        private ObservableCollection<PickerItem<long>> modeloList;
        private ObservableCollection<PickerItem<int>> colorList;
        /// <summary>
        /// Shared by the departure and arrival location pickers; its last item has a null key and
        /// stands for a free-text address.
        /// </summary>
        private ObservableCollection<PickerItem<long?>> ubicacionList;
        /// <summary>
        /// Shared by both office pickers, so loading offices for one side replaces what the other
        /// side shows. Only one side is visible for a given trip type.
        /// </summary>
        private ObservableCollection<PickerItem<long>> oficinaList;
        private ToastViewModel aToast;
        /// <summary>
        /// Placeholder written to every selector label whenever nothing is chosen or a choice is
        /// reset.
        /// </summary>
        private const string seleccionar = "-- Seleccionar --";

        /// <summary>
        /// Seat counts 1 to 10, filled once in the constructor.
        /// </summary>
        ObservableCollection<PickerItem<byte>> EspaciosList { get; set; }
        /// <summary>
        /// Passenger rows shown in lstView; cargarPasajeros empties and refills it.
        /// </summary>
        ObservableCollection<ListViewItem> Items { get; set; }

        /// <summary>
        /// Index 0 is Monday and matches day number 1 in generarDias, so each Dia equals its index
        /// plus one.
        /// </summary>
        private string[] diasTxt = new string[] { "Lunes", "Martes", "Miércoles", "Jueves", "Viernes", "Sábado", "Domingo" };

        public AutoCompartidoPage(SesionVO sesion)
        {
            // Must come first, because the named controls used below exist only after the XAML is
            // loaded.
            InitializeComponent();

            vDisplay = new ValidatorDisplay(this);
            this.sesion = sesion;

            Items = new ObservableCollection<ListViewItem>();
            // Bound once; later Add and Clear calls on Items show up in the list without
            // reassigning ItemsSource.
            lstView.ItemsSource = Items;

            // Selection is cleared at once, so rows never stay highlighted; passenger actions come
            // from tap handlers instead.
            lstView.ItemSelected += delegate { lstView.SelectedItem = null; };

            EspaciosList = new ObservableCollection<PickerItem<byte>>();
            cmbEspacios.ItemsSource = EspaciosList;

            aWaiting = new WaitViewModel();
            aToast = new ToastViewModel();

            customNavBar.Sesion = sesion;

            // Each loop value becomes a byte key with the same text, e.g. x = 3 gives key 3 and
            // description "3".
            for (var x = 1; x <= 10; x++)
            {
                EspaciosList.Add(new PickerItem<byte>(byte.Parse(x.ToString()), x.ToString()));
            }

            // Keeps both time labels and the trip's Hora in step with the picker. The date part
            // comes from the existing Hora and seconds are zeroed: if Hora is today at 00:00 and
            // 07:30 is picked, Hora becomes today 07:30:00. A trip with a non-null Hora must
            // already be bound when the time changes.
            tpHorario.PropertyChanged += (sender, e) => {
                if (e.PropertyName == Xamarin.Forms.TimePicker.TimeProperty.PropertyName)
                {
                    lblHorario.Text = tpHorario.Time.ToDateTime().ToTimeFormat();
                    lblHorarioSuperior.Text = lblHorario.Text;

                    var miVO = (AutoCompartidoViajeVO)BindingContext;
                    miVO.Hora = new DateTime(miVO.Hora.Value.Year, miVO.Hora.Value.Month, miVO.Hora.Value.Day, tpHorario.Time.Hours, tpHorario.Time.Minutes, 0);
                }
            };

            dias = new List<AutoCompartidoDiaVO>();
            // The day list is built once here; the activaModo methods later change only the
            // selection flags.
            generarDias();

            marcaList = new ObservableCollection<PickerItem<int?>>();
            cmbMarcaAuto.ItemsSource = marcaList;

            modeloList = new ObservableCollection<PickerItem<long>>();
            cmbModeloAuto.ItemsSource = modeloList;

            colorList = new ObservableCollection<PickerItem<int>>();
            cmbColorAuto.ItemsSource = colorList;

            ubicacionList = new ObservableCollection<PickerItem<long?>>();
            cmbUbicacionLlegada.ItemsSource = ubicacionList;
            // Both location pickers point at the same list, so one cargarUbicaciones call fills
            // both.
            cmbUbicacionPartida.ItemsSource = ubicacionList;

            oficinaList = new ObservableCollection<PickerItem<long>>();
            cmbOficinaLlegada.ItemsSource = oficinaList;
            cmbOficinaPartida.ItemsSource = oficinaList;
        }

        /// <summary>
        /// Copies the chosen seat count into the trip and both labels. With no selection (-1) only
        /// lblEspacios shows the placeholder and Espacios keeps its previous value.
        /// </summary>
        private void OnEspaciosSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var miIndex = picker.SelectedIndex;

            var miVO = (AutoCompartidoViajeVO)BindingContext;
            lblEspacios.Text = seleccionar;

            if (miIndex != -1)
            {
                var miItem = (PickerItem<byte>)picker.SelectedItem;

                miVO.Espacios = miItem.Clave;
                lblEspacios.Text = miItem.Descripcion;
                lblEspaciosSuperior.Text = lblEspacios.Text;
            }
        }

        /// <summary>
        /// Make change. It first clears the make, the model list, the model choice and the
        /// free-text make field, so deselecting leaves everything empty. A catalogue make shows the
        /// model picker and loads its models; the null-keyed "Otros" entry hides it and shows the
        /// free-text make and model layout.
        /// </summary>
        private async void OnMarcaSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var miIndex = picker.SelectedIndex;

            var miVO = (AutoCompartidoViajeVO)BindingContext;
            miVO.MarcaAutoId = null; miVO.MarcaAutoDesc = null;
            lblMarcaAuto.Text = seleccionar;
            txtOtraMarcaModeloAuto.Text = null;

            modeloList.Clear();
            miVO.ModeloAutoId = null; miVO.ModeloAutoDesc = null;
            lblModeloAuto.Text = seleccionar;

            if (miIndex != -1)
            {
                var miItem = (PickerItem<int?>)picker.SelectedItem;
                miVO.MarcaAutoId = miItem.Clave;
                miVO.MarcaAutoDesc = miItem.Descripcion;
                lblMarcaAuto.Text = miVO.MarcaAutoDesc;

                if (miItem.Clave != null)
                {
                    layoutModelo.IsVisible = true;
                    layoutMarcaModelo.IsVisible = false;

                    // cargarModelos catches its own exceptions and shows them as an alert, so a
                    // failed load leaves an empty model list and does not end this handler.
                    await cargarModelos((int)miItem.Clave);
                }
                else
                {
                    layoutModelo.IsVisible = false;
                    layoutMarcaModelo.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Model change: resets the model fields first, then stores the chosen key and text. A
        /// deselect leaves them null.
        /// </summary>
        private void OnModeloSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var miIndex = picker.SelectedIndex;

            var miVO = (AutoCompartidoViajeVO)BindingContext;
            miVO.ModeloAutoId = null; miVO.ModeloAutoDesc = null;
            lblModeloAuto.Text = seleccionar;

            if (miIndex != -1)
            {
                var miItem = (PickerItem<long>)picker.SelectedItem;
                miVO.ModeloAutoId = miItem.Clave;
                miVO.ModeloAutoDesc = miItem.Descripcion;
                lblModeloAuto.Text = miVO.ModeloAutoDesc;
            }
        }

        /// <summary>
        /// Colour change, using the same reset-then-assign pattern as the other pickers.
        /// </summary>
        private void OnColorSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var miIndex = picker.SelectedIndex;

            var miVO = (AutoCompartidoViajeVO)BindingContext;
            miVO.ColorId = null; miVO.ColorDesc = null;
            lblColorAuto.Text = seleccionar;

            if (miIndex != -1)
            {
                var miItem = (PickerItem<int>)picker.SelectedItem;
                miVO.ColorId = miItem.Clave;
                miVO.ColorDesc = miItem.Descripcion;
                lblColorAuto.Text = miVO.ColorDesc;
            }
        }

        /// <summary>
        /// Arrival location change. It resets the location, the office choice, the free-text
        /// arrival point and the shared office list. A catalogue location shows the office picker
        /// and loads its offices; "Otros" hides the picker and shows the free-text arrival field.
        /// </summary>
        private async void OnUbicacionLlegadaSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var miIndex = picker.SelectedIndex;

            var miVO = (AutoCompartidoViajeVO)BindingContext;
            miVO.LlegadaUbi = null;
            lblUbicacionLlegada.Text = seleccionar;

            oficinaList.Clear();
            miVO.Llegada = null; miVO.LlegadaDesc = null;
            lblOficinaLlegada.Text = seleccionar;
            txtPuntoLlegada.Text = null;

            if (miIndex != -1)
            {
                var miItem = (PickerItem<long?>)picker.SelectedItem;
                miVO.LlegadaUbi = miItem.Clave;
                lblUbicacionLlegada.Text = miItem.Descripcion;

                if (miItem.Clave != null)
                {
                    txtPuntoLlegada.IsVisible = false;
                    layoutOficinaLlegada.IsVisible = true;

                    // The null check above guarantees the cast from long? has a value.
                    await cargarOficinas((long)miItem.Clave);
                }
                else
                {
                    txtPuntoLlegada.IsVisible = true;
                    layoutOficinaLlegada.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Arrival office change; it also empties the free-text arrival point, so only one of
        /// office and text holds a value after a choice.
        /// </summary>
        private void OnOficinaLlegadaSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var miIndex = picker.SelectedIndex;

            var miVO = (AutoCompartidoViajeVO)BindingContext;
            miVO.Llegada = null; miVO.LlegadaDesc = null;
            lblOficinaLlegada.Text = seleccionar;
            txtPuntoLlegada.Text = null;

            if (miIndex != -1)
            {
                var miItem = (PickerItem<long>)picker.SelectedItem;
                miVO.Llegada = miItem.Clave;
                miVO.LlegadaDesc = miItem.Descripcion;
                lblOficinaLlegada.Text = miVO.LlegadaDesc;
            }
        }

        /// <summary>
        /// Departure-side mirror of OnUbicacionLlegadaSelectedIndexChanged, driving the departure
        /// office picker and the free-text departure field.
        /// </summary>
        private async void OnUbicacionPartidaSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var miIndex = picker.SelectedIndex;

            var miVO = (AutoCompartidoViajeVO)BindingContext;
            miVO.PartidaUbi = null;
            lblUbicacionPartida.Text = seleccionar;

            oficinaList.Clear();
            miVO.Partida = null; miVO.PartidaDesc = null;
            lblOficinaPartida.Text = seleccionar;
            txtPuntoPartida.Text = null;

            if (miIndex != -1)
            {
                var miItem = (PickerItem<long?>)picker.SelectedItem;
                miVO.PartidaUbi = miItem.Clave;
                lblUbicacionPartida.Text = miItem.Descripcion;

                if (miItem.Clave != null)
                {
                    txtPuntoPartida.IsVisible = false;
                    layoutOficinaPartida.IsVisible = true;

                    await cargarOficinas((long)miItem.Clave);
                }
                else
                {
                    txtPuntoPartida.IsVisible = true;
                    layoutOficinaPartida.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Departure office change. Unlike the arrival office handler, it leaves txtPuntoPartida as
        /// it is.
        /// </summary>
        private void OnOficinaPartidaSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var miIndex = picker.SelectedIndex;

            var miVO = (AutoCompartidoViajeVO)BindingContext;
            miVO.Partida = null; miVO.PartidaDesc = null;
            lblOficinaPartida.Text = seleccionar;

            if (miIndex != -1)
            {
                var miItem = (PickerItem<long>)picker.SelectedItem;
                miVO.Partida = miItem.Clave;
                miVO.PartidaDesc = miItem.Descripcion;
                lblOficinaPartida.Text = miVO.PartidaDesc;
            }
        }

        /// <summary>
        /// The pickers are opened by giving them focus when their tap area is tapped.
        /// </summary>
        private void OnEspaciosTapped(Object sender, EventArgs e)
        {
            cmbEspacios.Focus();
        }

        private void OnHorarioTapped(Object sender, EventArgs e)
        {
            tpHorario.Focus();
        }

        /// <summary>
        /// The list page gets this page's own dias list, so flags toggled there are already in
        /// dias. The description is recomputed when that page disappears.
        /// </summary>
        private async void OnDiasTapped(Object sender, EventArgs e)
        {
            var diasListPage = new AutoCompartidoDiasListPage(dias);

            diasListPage.Disappearing += (send, args) =>
            {
                calcularDiasDesc();
            };

            await Navigation.PushAsync(diasListPage);
        }

        /// <summary>
        /// Focus is only given once the list has items, so tapping before the catalogue has loaded
        /// does nothing.
        /// </summary>
        private void OnMarcaAutoTapped(Object sender, EventArgs e)
        {
            if (marcaList.Count > 0)
                cmbMarcaAuto.Focus();
        }

        private void OnModeloAutoTapped(Object sender, EventArgs e)
        {
            if (modeloList.Count > 0)
                cmbModeloAuto.Focus();
        }

        private void OnColorAutoTapped(Object sender, EventArgs e)
        {
            cmbColorAuto.Focus();
        }

        private void OnUbicacionLlegadaTapped(Object sender, EventArgs e)
        {
            if (ubicacionList.Count > 0)
                cmbUbicacionLlegada.Focus();
        }

        private void OnOficinaLlegadaTapped(Object sender, EventArgs e)
        {
            if (oficinaList.Count > 0)
                cmbOficinaLlegada.Focus();
        }

        private void OnUbicacionPartidaTapped(Object sender, EventArgs e)
        {
            if (ubicacionList.Count > 0)
                cmbUbicacionPartida.Focus();
        }

        private void OnOficinaPartidaTapped(Object sender, EventArgs e)
        {
            if (oficinaList.Count > 0)
                cmbOficinaPartida.Focus();
        }

        /// <summary>
        /// Save flow: copy the day flags into the trip, validate, ask for confirmation, save, then
        /// go back. Copying must happen before validation because the Dias rule reads the trip's
        /// flags. A call made while IsBusy is set returns at once.
        /// </summary>
        private async void OnCompartirButtonClicked(Object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            try
            {
                var miVO = (AutoCompartidoViajeVO)BindingContext;
                // The entry's day number selects the flag to set, e.g. an entry with Dia 3 and
                // IsSeleccionado true sets Dias.Miercoles to true.
                foreach (var item in dias)
                {
                    switch (item.Dia)
                    {
                        case 1:
                            miVO.Dias.Lunes = item.IsSeleccionado;
                            break;
                        case 2:
                            miVO.Dias.Martes = item.IsSeleccionado;
                            break;
                        case 3:
                            miVO.Dias.Miercoles = item.IsSeleccionado;
                            break;
                        case 4:
                            miVO.Dias.Jueves = item.IsSeleccionado;
                            break;
                        case 5:
                            miVO.Dias.Viernes = item.IsSeleccionado;
                            break;
                        case 6:
                            miVO.Dias.Sabado = item.IsSeleccionado;
                            break;
                        case 7:
                            miVO.Dias.Domingo = item.IsSeleccionado;
                            break;
                    }
                }

                // Errors from the previous attempt are cleared first. If any rule fails they are
                // shown and nothing is sent.
                vDisplay.ClearErrors(); aValidator.Validate();
                if (aValidator.HasErrors) { vDisplay.ShowErrors(aValidator.ErrorList); return; }

                // Cancelling the confirmation returns before IsBusy is set, so the page stays
                // usable.
                if (!await DisplayAlert("Confirmación", "¿Confirmas que deseas compartir tu auto?\n\n* DrataTia se deslinda de toda responsabilidad.", "Aceptar", "Cancelar")) return;

                IsBusy = true; aWaiting.Show();

                var restService = new RestService(sesion);
                // The server returns the saved trip's id. Storing it lets later cancel, passenger
                // actions and push refreshes refer to this trip.
                miVO.Id = await restService.SaveAutoCompartido(miVO);

                aWaiting.Hide(); IsBusy = false;
                aToast.Show("¡Tus viajes se compartieron con éxito!");

                // On iOS the page waits 2.5 seconds after showing the toast before going back;
                // other platforms go back at once.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Task.Delay(2500);
                }

                // Closes the page through the navigation bar's own back handling.
                customNavBar.OnBackButtonIconTapped(this, null);
            }
            catch (Exception exc)
            {
                // Any failure hides the overlay, clears IsBusy and shows the exception message.
                // The trip stays bound, so the user can retry.
                aWaiting.Hide(); IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Cancels the whole trip after confirmation. The cast of Id needs a saved trip; the button
        /// is shown only in edit mode.
        /// </summary>
        private async void OnDejarCompartirButtonClicked(Object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            try
            {
                if (!await DisplayAlert("Confirmación", "¿Confirmas que deseas dejar de compartir tu auto?", "Aceptar", "Cancelar")) return;

                IsBusy = true; aWaiting.Show();

                var miVO = (AutoCompartidoViajeVO)BindingContext;

                var restService = new RestService(sesion);
                await restService.CancelarAutoCompartido(new EntidadVO<long> { Id = (long)miVO.Id });

                aWaiting.Hide(); IsBusy = false;

                customNavBar.OnBackButtonIconTapped(this, null);

            }
            catch (Exception exc)
            {
                aWaiting.Hide(); IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Entry point for a new trip, run after a 500 ms delay. It binds a fresh trip with id 0,
        /// no passengers, no days, Compartido status and Hora set to today at midnight.
        /// BindingContext must be set before tpHorario.Time, because the time picker handler reads
        /// Hora from the bound trip.
        /// </summary>
        public async void activaModoNuevo(AutoCompartidoTipo tipo)
        {
            await Task.Delay(500);

            var miVO = new AutoCompartidoViajeVO
            {
                Id = 0,
                EmpleadoId = 0,
                Tipo = tipo,
                Dias = new DiasCompartirAutoVO(),
                Estatus = AutoCompartidoEstatus.Compartido,
                PasajerosList = new List<AutoCompartidoPasajeroVO>(),
                Hora = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, DateTimeKind.Unspecified)
            };

            // The new passenger list is empty, so this clears any old rows and hides the list.
            cargarPasajeros(miVO.PasajerosList);

            BindingContext = miVO;

            // Resets the seat picker and labels left over from an earlier use of the page.
            cmbEspacios.SelectedIndex = -1;
            lblEspacios.Text = seleccionar;
            lblEspaciosSuperior.Text = lblEspacios.Text;

            tpHorario.Time = miVO.Hora.Value.TimeOfDay;
            lblHorario.Text = tpHorario.Time.ToDateTime().ToTimeFormat();
            lblHorarioSuperior.Text = lblHorario.Text;

            // dias is kept between uses of the page, so flags from an earlier trip are cleared
            // here.
            foreach (var item in dias)
            {
                item.IsSeleccionado = false;
            }
            calcularDiasDesc();

            // For Ida the arrival comes from the location and office pickers and the departure is
            // free text. For Regreso it is the other way round, and layoutPuntoPartidaEsp is also
            // shown.
            if (tipo == AutoCompartidoTipo.Ida)
            {
                layoutUbicacionLlegada.IsVisible = true;
                layoutOficinaLlegada.IsVisible = true;
                txtPuntoLlegada.IsVisible = false;

                layoutUbicacionPartida.IsVisible = false;
                layoutOficinaPartida.IsVisible = false;
                txtPuntoPartida.IsVisible = true;
                layoutPuntoPartidaEsp.IsVisible = false;
            }
            else if (tipo == AutoCompartidoTipo.Regreso)
            {
                layoutUbicacionPartida.IsVisible = true;
                layoutOficinaPartida.IsVisible = true;
                txtPuntoPartida.IsVisible = false;
                layoutPuntoPartidaEsp.IsVisible = true;

                layoutUbicacionLlegada.IsVisible = false;
                layoutOficinaLlegada.IsVisible = false;
                txtPuntoLlegada.IsVisible = true;
            }

            // These loaders are async void and are not awaited, so this method goes on and builds
            // the validator while catalogue data is still loading.
            if (tipo == AutoCompartidoTipo.Ida)
                inicializarLlegadas();
            else if (tipo == AutoCompartidoTipo.Regreso)
                inicializarPartidas();

            inicializarMarcasModelos(); inicializarColores();

            // Names the side entered as free text: "partida" for Ida, "llegada" for any other
            // type.
            lblCompleta.Text = string.Format("Completa el punto de {0}", (tipo == AutoCompartidoTipo.Ida ? "partida" : "llegada"));
            lblMensajeCompartir.Text = (tipo == AutoCompartidoTipo.Ida ? "Programa tus viajes con dirección a DrataTia" : "Programa tus viajes desde DrataTia");
            lblMensajeCompartir2.IsVisible = true;

            btnCompartir.IsVisible = true;
            btnDejarCompartir.IsVisible = false;

            // The validator is built last, against the trip that is now bound.
            addRules();
        }

        /// <summary>
        /// Entry point for editing a saved trip. It follows the same steps as activaModoNuevo but
        /// restores seats, time, days and picker choices from the given trip. It relabels the share
        /// button and also shows the cancel-trip button.
        /// </summary>
        public async void activaModoEdicion(AutoCompartidoViajeVO miVO)
        {
            await Task.Delay(500);

            var tipo = miVO.Tipo;

            BindingContext = miVO;
            cargarPasajeros(miVO.PasajerosList);

            // Selects the seat item whose key equals the trip's Espacios, e.g. Espacios 4 selects
            // index 3. With no match, the picker and labels stay as they were.
            for (var x = 0; x < EspaciosList.Count; x++)
            {
                if (EspaciosList[x].Clave == miVO.Espacios)
                {
                    cmbEspacios.SelectedIndex = x;
                    lblEspacios.Text = EspaciosList[x].Descripcion;
                    lblEspaciosSuperior.Text = lblEspacios.Text;
                }
            }

            tpHorario.Time = miVO.Hora.Value.TimeOfDay;
            lblHorario.Text = tpHorario.Time.ToDateTime().ToTimeFormat();
            lblHorarioSuperior.Text = lblHorario.Text;

            // Copies each saved weekday flag into the matching day entry, e.g. Dias.Lunes goes to
            // the entry with Dia 1.
            foreach (var item in dias)
            {
                switch (item.Dia)
                {
                    case 1:
                        item.IsSeleccionado = miVO.Dias.Lunes;
                        break;
                    case 2:
                        item.IsSeleccionado = miVO.Dias.Martes;
                        break;
                    case 3:
                        item.IsSeleccionado = miVO.Dias.Miercoles;
                        break;
                    case 4:
                        item.IsSeleccionado = miVO.Dias.Jueves;
                        break;
                    case 5:
                        item.IsSeleccionado = miVO.Dias.Viernes;
                        break;
                    case 6:
                        item.IsSeleccionado = miVO.Dias.Sabado;
                        break;
                    case 7:
                        item.IsSeleccionado = miVO.Dias.Domingo;
                        break;
                }
            }
            calcularDiasDesc();

            if (tipo == AutoCompartidoTipo.Ida)
            {
                layoutUbicacionLlegada.IsVisible = true;
                layoutOficinaLlegada.IsVisible = true;
                txtPuntoLlegada.IsVisible = false;

                layoutUbicacionPartida.IsVisible = false;
                layoutOficinaPartida.IsVisible = false;
                txtPuntoPartida.IsVisible = true;
                layoutPuntoPartidaEsp.IsVisible = false;
            }
            else if (tipo == AutoCompartidoTipo.Regreso)
            {
                layoutUbicacionPartida.IsVisible = true;
                layoutOficinaPartida.IsVisible = true;
                txtPuntoPartida.IsVisible = false;
                layoutPuntoPartidaEsp.IsVisible = true;

                layoutUbicacionLlegada.IsVisible = false;
                layoutOficinaLlegada.IsVisible = false;
                txtPuntoLlegada.IsVisible = true;
            }

            // The loaders re-select saved catalogue keys and clear any key that is no longer in
            // the loaded catalogue.
            if (tipo == AutoCompartidoTipo.Ida)
                inicializarLlegadas();
            else if (tipo == AutoCompartidoTipo.Regreso)
                inicializarPartidas();

            inicializarMarcasModelos(); inicializarColores();

            lblCompleta.Text = string.Format("Completa el punto de {0}", (tipo == AutoCompartidoTipo.Ida ? "partida" : "llegada"));

            btnCompartir.Text = "MODIFICAR VIAJE";

            lblMensajeCompartir.Text = (tipo == AutoCompartidoTipo.Ida ? "Programa tus viajes con dirección a DrataTia" : "Programa tus viajes desde DrataTia");
            lblMensajeCompartir2.IsVisible = false;

            btnCompartir.IsVisible = true;
            btnDejarCompartir.IsVisible = true;

            addRules();
        }

        /// <summary>
        /// Opens an action sheet for a passenger row. The options depend on status: Solicitado
        /// offers chat, authorise or reject; Autorizado offers chat or cancel. Other statuses
        /// produce a single empty option that matches none of the branches below. Rows whose
        /// IsAccion is false are ignored.
        /// </summary>
        private async void OnAccionTapped(Object sender, EventArgs e)
        {
            var viewItem = (AutoCompartidoPasajeroViewItem)((Label)sender).BindingContext;
            var miVO = (AutoCompartidoPasajeroVO)viewItem.Entidad;

            if (!viewItem.IsAccion)
                return;

            string[] actions = new[] { "" };
            switch (miVO.Estatus)
            {
                case AutoCompartidoPasajeroEstatus.Solicitado:
                    actions = new[] { "Iniciar Chat", "Autorizar", "Rechazar" };
                    break;
                case AutoCompartidoPasajeroEstatus.Autorizado:
                    actions = new[] { "Iniciar Chat", "Cancelar" };
                    break;
            }

            var respuesta = await DisplayActionSheet(string.Format("{0} desea compartir auto contigo", miVO.PasajeroDesc), "Regresar", null, actions);

            // "Regresar" is the sheet's cancel button, and dismissing the sheet returns null; both
            // end the handler.
            if (respuesta == null || respuesta == "Regresar")
                return;

            if (respuesta == "Autorizar")
            {
                // onPasajeroAccion is async void and not awaited here; it handles busy state and
                // errors itself.
                onPasajeroAccion((long)miVO.Id, AutoCompartidoPasajeroEstatus.Autorizado);
            }
            else if (respuesta == "Rechazar")
            {
                onPasajeroAccion((long)miVO.Id, AutoCompartidoPasajeroEstatus.Rechazado);
            }
            else if (respuesta == "Cancelar")
            {
                onPasajeroAccion((long)miVO.Id, AutoCompartidoPasajeroEstatus.Cancelado);
            }
            else if (respuesta == "Iniciar Chat")
            {
                await onPasajeroChat(miVO);
            }
        }

        /// <summary>
        /// Direct accept button. It acts only on rows that allow actions and whose passenger is
        /// still Solicitado.
        /// </summary>
        private void OnAccionAceptarTapped(Object sender, EventArgs e)
        {
            var viewItem = (AutoCompartidoPasajeroViewItem)((StackLayout)sender).BindingContext;
            var miVO = (AutoCompartidoPasajeroVO)viewItem.Entidad;

            if (!viewItem.IsAccion || miVO.Estatus != AutoCompartidoPasajeroEstatus.Solicitado)
                return;

            onPasajeroAccion((long)miVO.Id, AutoCompartidoPasajeroEstatus.Autorizado);
        }

        /// <summary>
        /// Direct reject button, with the same Solicitado precondition as the accept button.
        /// </summary>
        private void OnAccionRechazarTapped(Object sender, EventArgs e)
        {
            var viewItem = (AutoCompartidoPasajeroViewItem)((StackLayout)sender).BindingContext;
            var miVO = (AutoCompartidoPasajeroVO)viewItem.Entidad;

            if (!viewItem.IsAccion || miVO.Estatus != AutoCompartidoPasajeroEstatus.Solicitado)
                return;

            onPasajeroAccion((long)miVO.Id, AutoCompartidoPasajeroEstatus.Rechazado);
        }

        /// <summary>
        /// Direct cancel button; it applies only to passengers already Autorizado.
        /// </summary>
        private void OnAccionCancelarTapped(Object sender, EventArgs e)
        {
            var viewItem = (AutoCompartidoPasajeroViewItem)((StackLayout)sender).BindingContext;
            var miVO = (AutoCompartidoPasajeroVO)viewItem.Entidad;

            if (!viewItem.IsAccion || miVO.Estatus != AutoCompartidoPasajeroEstatus.Autorizado)
                return;

            onPasajeroAccion((long)miVO.Id, AutoCompartidoPasajeroEstatus.Cancelado);
        }

        /// <summary>
        /// Direct chat button. Any status is allowed as long as the row permits actions.
        /// </summary>
        private async void OnAccionChatTapped(Object sender, EventArgs e)
        {
            var viewItem = (AutoCompartidoPasajeroViewItem)((StackLayout)sender).BindingContext;
            var miVO = (AutoCompartidoPasajeroVO)viewItem.Entidad;

            if (!viewItem.IsAccion)
                return;

            await onPasajeroChat(miVO);
        }

        /// <summary>
        /// Called when a push notification arrives. The passenger list is refreshed only if the id
        /// matches the bound trip, and the call is dropped, not queued, while another request is
        /// busy. A trip must already be bound.
        /// </summary>
        public async void OnReceivePush(Int64 id)
        {
            var miVO = (AutoCompartidoViajeVO)BindingContext;

            if (id != miVO.Id)
                return;

            if (IsBusy)
                return;

            try
            {
                IsBusy = true; aWaiting.Show();

                var restService = new RestService(sesion);
                miVO.PasajerosList = await restService.GetAutoCompartidoPasajeroList(new EntidadVO<long> { Id = id });
                cargarPasajeros(miVO.PasajerosList);

                aWaiting.Hide(); IsBusy = false;
            }
            catch (Exception exc)
            {
                aWaiting.Hide(); IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Rebuilds the day entries with numbers 1 to 5 and descriptions taken from diasTxt.
        /// Clearing first also drops every selection flag.
        /// </summary>
        private void generarDias()
        {
            dias.Clear(); lblDias.Text = seleccionar;

            dias.Add(new AutoCompartidoDiaVO { Dia = 1, Descripcion = diasTxt[0] });
            dias.Add(new AutoCompartidoDiaVO { Dia = 2, Descripcion = diasTxt[1] });
            dias.Add(new AutoCompartidoDiaVO { Dia = 3, Descripcion = diasTxt[2] });
            dias.Add(new AutoCompartidoDiaVO { Dia = 4, Descripcion = diasTxt[3] });
            dias.Add(new AutoCompartidoDiaVO { Dia = 5, Descripcion = diasTxt[4] });
        }

        /// <summary>
        /// Joins the selected day names in list order, e.g. Lunes and Miércoles selected gives
        /// "Lunes, Miércoles". If none are selected both labels keep the placeholder.
        /// </summary>
        private void calcularDiasDesc()
        {
            lblDias.Text = seleccionar;
            string diasStr = "";
            foreach (var item in dias.Where(m => m.IsSeleccionado))
            {
                diasStr += (diasStr.Length > 0 ? ", " : "") + item.Descripcion;
            }
            lblDias.Text = (diasStr.Length > 0 ? diasStr : lblDias.Text);
            lblDiasSuperior.Text = lblDias.Text;
        }

        /// <summary>
        /// Sends one status change for a passenger, then reloads the full passenger list from the
        /// server, so the rows show the server's state. Any other status value sends nothing and
        /// only reloads. The bound trip must have an Id.
        /// </summary>
        private async void onPasajeroAccion(long id, AutoCompartidoPasajeroEstatus accion)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true; aWaiting.Show();

                var restService = new RestService(sesion);
                var miEntidad = new EntidadVO<long> { Id = id };

                if (accion == AutoCompartidoPasajeroEstatus.Autorizado)
                {
                    await restService.AutorizarAutoCompartidoPasajero(miEntidad);
                }
                else if (accion == AutoCompartidoPasajeroEstatus.Rechazado)
                {
                    await restService.RechazarAutoCompartidoPasajero(miEntidad);
                }
                else if (accion == AutoCompartidoPasajeroEstatus.Cancelado)
                {
                    await restService.CancelarAutoCompartidoPasajero(miEntidad);
                }

                var miVO = (AutoCompartidoViajeVO)BindingContext;
                miVO.PasajerosList = await restService.GetAutoCompartidoPasajeroList(new EntidadVO<long> { Id = miVO.Id.Value });
                cargarPasajeros(miVO.PasajerosList);

                aWaiting.Hide(); IsBusy = false;
            }
            catch (Exception exc)
            {
                aWaiting.Hide(); IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Authorised passengers come first, ordered by Id and numbered from 1; all others follow
        /// by Id with no seat number. Example: Ids 7 (Autorizado), 3 (Solicitado) and 5
        /// (Autorizado) give 5 as "1", 7 as "2", then 3 with no number. Every passenger must have
        /// an Id.
        /// </summary>
        private void cargarPasajeros(List<AutoCompartidoPasajeroVO> lista)
        {
            var consecutivo = 0;

            Items.Clear();

            foreach (var item in lista.Where(m => m.Estatus == AutoCompartidoPasajeroEstatus.Autorizado).OrderBy(m => m.Id.Value).ToList())
            {
                consecutivo++;

                var viewItem = new AutoCompartidoPasajeroViewItem(item);
                viewItem.NoLugar = consecutivo.ToString();

                Items.Add(viewItem);
            }

            foreach (var item in lista.Where(m => !(m.Estatus == AutoCompartidoPasajeroEstatus.Autorizado)).OrderBy(m => m.Id.Value).ToList())
            {
                var viewItem = new AutoCompartidoPasajeroViewItem(item);
                viewItem.NoLugar = string.Empty;

                Items.Add(viewItem);
            }

            lstView.IsVisible = (Items.Count > 0);
        }

        /// <summary>
        /// Loads the make catalogue and parses each Value as an int. A parse or server error shows
        /// an alert and leaves whatever was already added. The null-keyed "Otros" entry is appended
        /// last, and only when the load succeeds.
        /// </summary>
        private async Task cargarMarcas()
        {
            marcaList.Clear();

            try
            {
                IsBusy = true; aWaiting.Show();

                var restService = new RestService(sesion);
                var marcas = await restService.GetMarcasForCombobox();

                foreach (var item in marcas)
                {
                    marcaList.Add(new PickerItem<int?>(int.Parse(item.Value), item.DisplayText));
                }

                marcaList.Add(new PickerItem<int?>(null, "Otros"));

                aWaiting.Hide(); IsBusy = false;
            }
            catch (Exception exc)
            {
                aWaiting.Hide(); IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Loads the models for one make and skips entries with empty display text. Keys are parsed
        /// as long.
        /// </summary>
        private async Task cargarModelos(int marca)
        {
            modeloList.Clear();

            try
            {
                IsBusy = true; aWaiting.Show();

                var restService = new RestService(sesion);
                var modelos = await restService.GetModelosForCombobox(marca);

                foreach (var item in modelos)
                {
                    if (item.DisplayText.IsNullOrEmpty())
                        continue;

                    modeloList.Add(new PickerItem<long>(long.Parse(item.Value), item.DisplayText));
                }

                aWaiting.Hide(); IsBusy = false;
            }
            catch (Exception exc)
            {
                aWaiting.Hide(); IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Loads the colour catalogue with int keys; it has no "Otros" entry, so a colour must come
        /// from the list.
        /// </summary>
        private async Task cargarColores()
        {
            colorList.Clear();

            try
            {
                IsBusy = true; aWaiting.Show();

                var restService = new RestService(sesion);
                var colores = await restService.GetColoresForCombobox();

                foreach (var item in colores)
                {
                    colorList.Add(new PickerItem<int>(int.Parse(item.Value), item.DisplayText));
                }

                aWaiting.Hide(); IsBusy = false;
            }
            catch (Exception exc)
            {
                aWaiting.Hide(); IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Loads the locations shared by both location pickers. The null-keyed "Otros" entry is
        /// added last and is found again by its null key during restore.
        /// </summary>
        private async Task cargarUbicaciones()
        {
            ubicacionList.Clear();

            try
            {
                IsBusy = true; aWaiting.Show();

                var restService = new RestService(sesion);
                var ubis = await restService.GetUbicacionesForCombobox();

                foreach (var item in ubis)
                {
                    ubicacionList.Add(new PickerItem<long?>(long.Parse(item.Value), item.DisplayText));
                }

                ubicacionList.Add(new PickerItem<long?>(null, "Otros"));

                aWaiting.Hide(); IsBusy = false;
            }
            catch (Exception exc)
            {
                aWaiting.Hide(); IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Loads the offices for one location into the shared office list and skips entries with
        /// empty display text.
        /// </summary>
        private async Task cargarOficinas(long ubicacion)
        {
            oficinaList.Clear();

            try
            {
                IsBusy = true; aWaiting.Show();

                var restService = new RestService(sesion);
                var ofis = await restService.GetOficinasForCombobox(ubicacion);

                foreach (var item in ofis)
                {
                    if (item.DisplayText.IsNullOrEmpty())
                        continue;

                    oficinaList.Add(new PickerItem<long>(long.Parse(item.Value), item.DisplayText));
                }

                aWaiting.Hide(); IsBusy = false;
            }
            catch (Exception exc)
            {
                aWaiting.Hide(); IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Builds a new validator over the bound trip. Rules named after trip properties are
        /// checked against those properties, and several rules also depend on which controls are
        /// visible at validation time.
        /// </summary>
        private void addRules()
        {
            aValidator = new AValidator((AutoCompartidoViajeVO)BindingContext);

            // The picker offers only 1 to 10, so 0, the value before any choice, fails this rule.
            aValidator.AddCustomValidationRule("Espacios", null, "El campo es obligatorio.",
                delegate (object value, object data) { return (byte)value > 0; });
            // Ignores the passed value and reads the trip's day flags; at least one of the seven
            // must be true.
            aValidator.AddCustomValidationRule("Dias", null, "El campo es obligatorio.",
                delegate (object value, object data) 
                {
                    var miVO = (AutoCompartidoViajeVO)BindingContext;
                    return miVO.Dias.Lunes || miVO.Dias.Martes || miVO.Dias.Miercoles || miVO.Dias.Jueves || miVO.Dias.Viernes || miVO.Dias.Sabado || miVO.Dias.Domingo;
                });

            // A location counts as chosen by picker index rather than by value, because "Otros"
            // stores a null key yet is still a valid choice. The rule is skipped when the
            // departure location layout is hidden, as it is for Ida.
            aValidator.AddCustomValidationRule("PartidaUbi", null, "El campo es obligatorio.",
                delegate (object value, object data) { return layoutUbicacionPartida.IsVisible ? cmbUbicacionPartida.SelectedIndex != -1 : true; });
            // The office, free-text point and extra departure field rules are required only while
            // their control is visible, so each trip type checks just its own side.
            aValidator.AddCustomValidationRule("Partida", null, "El campo es obligatorio.",
                delegate (object value, object data) { return layoutOficinaPartida.IsVisible ? aValidator.ValidateRequired(value) : true; });
            aValidator.AddCustomValidationRule("PuntoPartida", null, "El campo es obligatorio.",
                delegate (object value, object data) { return txtPuntoPartida.IsVisible ? aValidator.ValidateRequired(value) : true; });
            aValidator.AddValidationRule("PuntoPartida", AVRuleType.MaxLength, 250, "La longitud del campo no debe pasar de 250 caracteres.");
            aValidator.AddCustomValidationRule("PuntoPartidaEsp", null, "El campo es obligatorio.",
                delegate (object value, object data) { return layoutPuntoPartidaEsp.IsVisible ? aValidator.ValidateRequired(value) : true; });
            aValidator.AddValidationRule("PuntoPartidaEsp", AVRuleType.MaxLength, 250, "La longitud del campo no debe pasar de 250 caracteres.");

            // Arrival counterparts of the departure rules, gated the same way by visibility.
            aValidator.AddCustomValidationRule("LlegadaUbi", null, "El campo es obligatorio.",
                delegate (object value, object data) { return layoutUbicacionLlegada.IsVisible ? cmbUbicacionLlegada.SelectedIndex != -1 : true; });
            aValidator.AddCustomValidationRule("Llegada", null, "El campo es obligatorio.",
                delegate (object value, object data) { return layoutOficinaLlegada.IsVisible ? aValidator.ValidateRequired(value) : true; });
            aValidator.AddCustomValidationRule("PuntoLlegada", null, "El campo es obligatorio.",
                delegate (object value, object data) { return txtPuntoLlegada.IsVisible ? aValidator.ValidateRequired(value) : true; });
            aValidator.AddValidationRule("PuntoLlegada", AVRuleType.MaxLength, 250, "La longitud del campo no debe pasar de 250 caracteres.");

            // Route, municipality, neighbourhood and postal code are always required, with the
            // length limits given.
            aValidator.AddValidationRule("Ruta", AVRuleType.Required, null, "El campo es obligatorio.");
            aValidator.AddValidationRule("Ruta", AVRuleType.MaxLength, 250, "La longitud del campo no debe pasar de 250 caracteres.");

            aValidator.AddValidationRule("Municipio", AVRuleType.Required, null, "El campo es obligatorio.");
            aValidator.AddValidationRule("Municipio", AVRuleType.MaxLength, 50, "La longitud del campo no debe pasar de 50 caracteres.");

            aValidator.AddValidationRule("Colonia", AVRuleType.Required, null, "El campo es obligatorio.");
            aValidator.AddValidationRule("Colonia", AVRuleType.MaxLength, 100, "La longitud del campo no debe pasar de 100 caracteres.");

            aValidator.AddValidationRule("CodigoPostal", AVRuleType.Required, null, "El campo es obligatorio.");
            aValidator.AddValidationRule("CodigoPostal", AVRuleType.MaxLength, 5, "La longitud del campo no debe pasar de 5 caracteres.");

            // Plate is optional. When present it must have at most 3 characters and only letters
            // or digits, e.g. "AB1" passes and "A-1" fails.
            aValidator.AddValidationRule("Placa", AVRuleType.MaxLength, 3, "La longitud del campo no debe pasar de 3 caracteres.");
            aValidator.AddCustomValidationRule("Placa", null, "El campo solo acepta letras y números.",
                delegate (object value, object data) { return aValidator.ValidateRequired(value) ? aValidator.ValidateRegEx(value, "^[0-9a-zA-Z]+$") : true; });

            aValidator.AddValidationRule("NombreRuta", AVRuleType.Required, null, "El campo es obligatorio.");
            aValidator.AddValidationRule("NombreRuta", AVRuleType.MaxLength, 100, "La longitud del campo no debe pasar de 100 caracteres.");
        }

        /// <summary>
        /// Opens a chat with a passenger. It fetches the passenger's employee record, requires a
        /// linked user, and creates the chat relation under the session's tenant. It then opens the
        /// chat page in direct mode.
        /// </summary>
        private async Task onPasajeroChat(AutoCompartidoPasajeroVO pasajeroVO)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true; aWaiting.Show();

                var restService = new RestService(sesion);
                var empleadoVO = await restService.GetEmpleado(new EntidadVO<long> { Id = pasajeroVO.PasajeroId.Value });

                // A passenger without a user cannot get a chat relation; the exception ends in the
                // alert shown by the catch block.
                if (!empleadoVO.Usuario.HasValue)
                {
                    throw new TelvirexException("El Pasajero no tiene usuario asignado.");
                }

                var chatContacto = await restService.CreateChatRelacionAmistad(new ChatRelacionAmistadVO {
                    UserId = empleadoVO.Usuario.Value,
                    TenantId = sesion.LoginInfo.Tenant.Id
                });

                // The passenger's display text is used as the contact name on the chat page.
                chatContacto.FriendFullName = pasajeroVO.PasajeroDesc;

                // The overlay is hidden before navigating so it does not stay up behind the chat
                // page.
                aWaiting.Hide(); IsBusy = false;

                var page = new ChatMensajeListPage(sesion, chatContacto, null);

                await Navigation.PushAsync(page);
                // ActivaModoDirecto is called after the page has been pushed.
                page.ActivaModoDirecto();
            }
            catch (Exception exc)
            {
                aWaiting.Hide(); IsBusy = false;
                await DisplayAlert("Aviso", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Restores the arrival location and office from the bound trip once the catalogues have
        /// loaded. Saved keys missing from the catalogue are cleared from the trip. Change handlers
        /// are attached only at the end, so the selections made here do not run the reset logic in
        /// those handlers.
        /// </summary>
        private async void inicializarLlegadas()
        {
            var miVO = (AutoCompartidoViajeVO)BindingContext;

            layoutOficinaLlegada.IsVisible = true;
            // The office picker is the default; the free-text field is shown only when the "Otros"
            // case below applies.
            txtPuntoLlegada.IsVisible = !layoutOficinaLlegada.IsVisible;

            cmbUbicacionLlegada.SelectedIndex = -1;
            lblUbicacionLlegada.Text = seleccionar;

            await cargarUbicaciones();

            if (miVO.LlegadaUbi != null)
            {
                // Example: a saved LlegadaUbi of 12 selects the location keyed 12; if no item has
                // that key, LlegadaUbi is set to null.
                var miUbicacion = ubicacionList.FirstOrDefault(m => m.Clave == miVO.LlegadaUbi);

                if (miUbicacion != null)
                {
                    cmbUbicacionLlegada.SelectedItem = miUbicacion;
                    lblUbicacionLlegada.Text = miUbicacion.Descripcion;
                }
                else
                {
                    miVO.LlegadaUbi = null;
                }
            }

            cmbOficinaLlegada.SelectedIndex = -1;
            lblOficinaLlegada.Text = seleccionar;

            if (miVO.LlegadaUbi != null)
            {
                // The saved office must belong to the offices of the restored location; otherwise
                // both office fields are cleared.
                await cargarOficinas((long)miVO.LlegadaUbi);

                var miOficina = oficinaList.FirstOrDefault(m => m.Clave == miVO.Llegada);

                if (miOficina != null)
                {
                    cmbOficinaLlegada.SelectedItem = miOficina;
                    miVO.LlegadaDesc = miOficina.Descripcion;
                    lblOficinaLlegada.Text = miVO.LlegadaDesc;
                }
                else
                {
                    miVO.Llegada = null;
                    miVO.LlegadaDesc = null;
                }
            }

            // No catalogue location plus saved free text means the trip used "Otros". The
            // null-keyed entry is selected and the text field is shown instead of the office
            // picker.
            if (miVO.LlegadaUbi == null && !miVO.PuntoLlegada.IsNullOrEmpty())
            {
                layoutOficinaLlegada.IsVisible = false;
                txtPuntoLlegada.IsVisible = !layoutOficinaLlegada.IsVisible;

                var miUbicacion = ubicacionList.FirstOrDefault(m => m.Clave == null);

                if (miUbicacion != null)
                {
                    cmbUbicacionLlegada.SelectedItem = miUbicacion;
                    lblUbicacionLlegada.Text = miUbicacion.Descripcion;
                }
            }

            // Attached after restoring, which is why the restore steps above set labels and trip
            // fields themselves.
            cmbUbicacionLlegada.SelectedIndexChanged += new EventHandler(OnUbicacionLlegadaSelectedIndexChanged);
            cmbOficinaLlegada.SelectedIndexChanged += new EventHandler(OnOficinaLlegadaSelectedIndexChanged);
        }

        /// <summary>
        /// Departure-side mirror of inicializarLlegadas, restoring PartidaUbi, Partida and the
        /// "Otros" free-text case before attaching the departure handlers.
        /// </summary>
        private async void inicializarPartidas()
        {
            var miVO = (AutoCompartidoViajeVO)BindingContext;

            layoutOficinaPartida.IsVisible = true;
            txtPuntoPartida.IsVisible = !layoutOficinaPartida.IsVisible;

            cmbUbicacionPartida.SelectedIndex = -1;
            lblUbicacionPartida.Text = seleccionar;

            await cargarUbicaciones();

            if (miVO.PartidaUbi != null)
            {
                var miUbicacion = ubicacionList.FirstOrDefault(m => m.Clave == miVO.PartidaUbi);

                if (miUbicacion != null)
                {
                    cmbUbicacionPartida.SelectedItem = miUbicacion;
                    lblUbicacionPartida.Text = miUbicacion.Descripcion;
                }
                else
                {
                    miVO.PartidaUbi = null;
                }
            }

            cmbOficinaPartida.SelectedIndex = -1;
            lblOficinaPartida.Text = seleccionar;

            if (miVO.PartidaUbi != null)
            {
                await cargarOficinas((long)miVO.PartidaUbi);

                var miOficina = oficinaList.FirstOrDefault(m => m.Clave == miVO.Partida);

                if (miOficina != null)
                {
                    cmbOficinaPartida.SelectedItem = miOficina;
                    miVO.PartidaDesc = miOficina.Descripcion;
                    lblOficinaPartida.Text = miVO.PartidaDesc;
                }
                else
                {
                    miVO.Partida = null;
                    miVO.PartidaDesc = null;
                }
            }

            if (miVO.PartidaUbi == null && !miVO.PuntoPartida.IsNullOrEmpty())
            {
                layoutOficinaPartida.IsVisible = false;
                txtPuntoPartida.IsVisible = !layoutOficinaPartida.IsVisible;

                var miUbicacion = ubicacionList.FirstOrDefault(m => m.Clave == null);

                if (miUbicacion != null)
                {
                    cmbUbicacionPartida.SelectedItem = miUbicacion;
                    lblUbicacionPartida.Text = miUbicacion.Descripcion;
                }
            }

            cmbUbicacionPartida.SelectedIndexChanged += new EventHandler(OnUbicacionPartidaSelectedIndexChanged);
            cmbOficinaPartida.SelectedIndexChanged += new EventHandler(OnOficinaPartidaSelectedIndexChanged);
        }

        /// <summary>
        /// Restores make and model in the same way. A trip without a make id also has its make and
        /// model descriptions cleared. Saved free text with no make id selects "Otros" and shows
        /// the free-text field.
        /// </summary>
        private async void inicializarMarcasModelos()
        {
            var miVO = (AutoCompartidoViajeVO)BindingContext;

            layoutModelo.IsVisible = true; 
            layoutMarcaModelo.IsVisible = !layoutModelo.IsVisible;

            cmbMarcaAuto.SelectedIndex = -1;
            lblMarcaAuto.Text = seleccionar;

            await cargarMarcas();

            if (miVO.MarcaAutoId != null)
            {
                var miMarca = marcaList.FirstOrDefault(m => m.Clave == miVO.MarcaAutoId);

                if (miMarca != null)
                {
                    cmbMarcaAuto.SelectedItem = miMarca;
                    miVO.MarcaAutoDesc = miMarca.Descripcion;
                    lblMarcaAuto.Text = miVO.MarcaAutoDesc;
                }
                else
                {
                    miVO.MarcaAutoId = null;
                    miVO.MarcaAutoDesc = null;
                }
            }
            else
            {
                miVO.MarcaAutoId = null;
                miVO.MarcaAutoDesc = null;
            }

            cmbModeloAuto.SelectedIndex = -1;
            lblModeloAuto.Text = seleccionar;

            if (miVO.MarcaAutoId != null)
            {
                // Models are loaded only for a make that survived the catalogue match; otherwise
                // the model fields are cleared.
                await cargarModelos((int)miVO.MarcaAutoId);

                var miModelo = modeloList.FirstOrDefault(m => m.Clave == miVO.ModeloAutoId);

                if (miModelo != null)
                {
                    cmbModeloAuto.SelectedItem = miModelo;
                    miVO.ModeloAutoDesc = miModelo.Descripcion;
                    lblModeloAuto.Text = miVO.ModeloAutoDesc;
                }
                else
                {
                    miVO.ModeloAutoId = null;
                    miVO.ModeloAutoDesc = null;
                }
            }
            else
            {
                miVO.ModeloAutoId = null;
                miVO.ModeloAutoDesc = null;
            }

            // Example: MarcaAutoId null and OtraMarcaModeloAuto holding text selects "Otros" and
            // sets MarcaAutoDesc to that entry's description.
            if (miVO.MarcaAutoId == null && !miVO.OtraMarcaModeloAuto.IsNullOrEmpty())
            {
                layoutModelo.IsVisible = false;
                layoutMarcaModelo.IsVisible = !layoutModelo.IsVisible;

                var miMarca = marcaList.FirstOrDefault(m => m.Clave == null);

                if (miMarca != null)
                {
                    cmbMarcaAuto.SelectedItem = miMarca;
                    miVO.MarcaAutoDesc = miMarca.Descripcion;
                    lblMarcaAuto.Text = miVO.MarcaAutoDesc;
                }
            }

            // Attached last, so the restoring selections above do not clear the make and model
            // just set.
            cmbMarcaAuto.SelectedIndexChanged += new EventHandler(OnMarcaSelectedIndexChanged);
            cmbModeloAuto.SelectedIndexChanged += new EventHandler(OnModeloSelectedIndexChanged);
        }

        /// <summary>
        /// Restores the saved colour if it is still in the catalogue and otherwise clears it. Its
        /// handler is attached only after the restore.
        /// </summary>
        private async void inicializarColores()
        {
            var miVO = (AutoCompartidoViajeVO)BindingContext;

            cmbColorAuto.SelectedIndex = -1;
            lblColorAuto.Text = seleccionar;

            await cargarColores();

            if (miVO.ColorId != null)
            {
                var miColor = colorList.FirstOrDefault(m => m.Clave == miVO.ColorId);

                if (miColor != null)
                {
                    cmbColorAuto.SelectedItem = miColor;
                    miVO.ColorDesc = miColor.Descripcion;
                    lblColorAuto.Text = miVO.ColorDesc;
                }
                else
                {
                    miVO.ColorId = null;
                    miVO.ColorDesc = null;
                }
            }
            else
            {
                miVO.ColorId = null;
                miVO.ColorDesc = null;
            }

            cmbColorAuto.SelectedIndexChanged += new EventHandler(OnColorSelectedIndexChanged);
        }
    }
}
