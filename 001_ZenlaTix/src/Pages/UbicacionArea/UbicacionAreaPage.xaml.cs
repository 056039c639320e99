/*
 * Lets the user pick a department and then one of its floors, and shows the text and image that
 * the REST service returns for that floor. Choosing a department resets the shown content and
 * reloads the floor picker. When exactly one usable floor comes back, it is selected
 * automatically, and that selection triggers the floor fetch. Tapping the image opens a full
 * preview only when a floor image was decoded, which hasImage tracks. Each load shows the wait
 * indicator and sets IsBusy, and any error appears as an alert.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using ZenlaTix.VO;
using ZenlaTix.Util;
using ZenlaTix.VO.Catalogo;
using System.Collections.ObjectModel;
using ZenlaTix.VO.Base;
using ZenlaTix.ViewModel;

namespace ZenlaTix.Pages.UbicacionArea
{
	public partial class UbicacionAreaPage : ContentPage
	{
		private SesionVO sesion;
        /// <summary>
        /// Department keys are Int32 and floor keys are Int64, matching the ids the service returns
        /// for each.
        /// </summary>
        private ObservableCollection<PickerItem<Int32>> departamentoList;
        private ObservableCollection<PickerItem<Int64>> departamentoPisoList;

        private WaitViewModel aWaiting;
        /// <summary>
        /// Becomes true only after a floor image is decoded, and is reset whenever either picker's
        /// selection changes.
        /// </summary>
        private Boolean hasImage = false;

        /// <summary>
        /// Placeholder shown whenever no floor image has been decoded.
        /// </summary>
        private String imgDefault = "cuadro_principal.png";

        public UbicacionAreaPage(SesionVO sesionVO)
		{
			InitializeComponent ();
			this.sesion = sesionVO;
            this.aWaiting = new WaitViewModel();

            customNavBar.Sesion = sesion;

            departamentoList = new ObservableCollection<PickerItem<int>>();
            cmbDepartamento.ItemsSource = departamentoList;
            // cargarDepartamentos is async void, so the constructor returns before the department
            // list is filled.
            this.cargarDepartamentos();

            departamentoPisoList = new ObservableCollection<PickerItem<Int64>>();
            cmbDepartamentoPiso.ItemsSource = departamentoPisoList;
        }

        private void OnDepartamentoTapped(object sender, EventArgs e)
        {
            // The picker opens only when there is something to choose.
            if (departamentoList.Count > 0)
            {
                cmbDepartamento.Focus();
            }
        }

        private void OnDepartamentoSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;
            
            this.img.Source = imgDefault;
            this.lblContenido.Text = String.Empty;
            this.hasImage = false;

            // SelectedIndex is -1 when nothing is selected, in which case only the reset above
            // applies.
            if (selectedIndex != -1)
            {
                var item = (PickerItem<Int32>)picker.SelectedItem;
                this.lblDepartamento.Text = item.Descripcion;

                this.cargarDepartamentosPisos(item.Clave);
            }
        }

        private void OnDepartamentoPisoTapped(object sender, EventArgs e)
        {
            if (departamentoPisoList.Count > 0)
            {
                cmbDepartamentoPiso.Focus();
            }
        }

        private void OnDepartamentoPisoSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            this.lblDepartamentoPiso.Text = String.Empty;
            this.img.Source = imgDefault;
            this.lblContenido.Text = String.Empty;
            this.hasImage = false;



            // With no selection the floor label, text and image stay cleared.
            if (selectedIndex != -1)
            {
                var item = (PickerItem<Int64>)cmbDepartamentoPiso.SelectedItem;
                this.lblDepartamentoPiso.Text = item.Descripcion;

                this.getDepartamentoPiso(item.Clave);
            }
        }

        private async void OnImageTapped(object sender, EventArgs args)
        {
            // The placeholder is never previewed; only a decoded floor image opens the modal
            // preview.
            if(this.hasImage)
            {
                var img = (Image)sender;

                await Navigation.PushModalAsync(new NavigationPage(new Foto.FotoPreviewPage(img.Source)));

            }
            
        }

        

        private async void cargarDepartamentos()
        {
            departamentoList.Clear();
            try
            {
                base.IsBusy = true;
                aWaiting.Show();

                var restService = new RestService(sesion);

                var items = await restService.GetDepartamentoForCombobox();
                foreach (var item in items)
                {
                    // Int32.Parse throws on a non-numeric Value, which lands in the catch; entries
                    // added before the failure remain in the picker.
                    departamentoList.Add(new PickerItem<Int32>(Int32.Parse(item.Value), item.DisplayText));
                }

                aWaiting.Hide();
                base.IsBusy = false;
            }
            catch (Exception ex)
            {
                aWaiting.Hide();
                base.IsBusy = false;
                await this.DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        private async void cargarDepartamentosPisos(int departamentoId)
        {
            departamentoPisoList.Clear();
            try
            {
                base.IsBusy = true;
                aWaiting.Show();

                var restService = new RestService(sesion);

                var items = await restService.GetDepartamentoPisoList(new EntidadVO<int> { Id= departamentoId});
                // Keeps active floors, sorts them by Descripcion and drops empty descriptions; for
                // example, active B, inactive A, active "" and active C give B then C.
                foreach (var item in items.Where(m=>m.IsActive).OrderBy(m => m.Descripcion).ToList().Where(m=>!m.Descripcion.IsNullOrEmpty()))
                {
                    // Id.Value throws if a floor has no Id, which is handled by the alert path.
                    departamentoPisoList.Add(new PickerItem<Int64>(item.Id.Value, item.Descripcion));
                }

                aWaiting.Hide();
                base.IsBusy = false;

                // Setting the index raises OnDepartamentoPisoSelectedIndexChanged, which loads
                // that floor without a tap.
                if(departamentoPisoList.Count==1)
                {
                    this.cmbDepartamentoPiso.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                aWaiting.Hide();
                base.IsBusy = false;
                await this.DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        private async void getDepartamentoPiso(Int64 id)
        {
            try
            {
                base.IsBusy = true;
                aWaiting.Show();
                var restService = new RestService(sesion);

                var item = await restService.GetDepartamentoPiso(new EntidadVO<Int64> { Id = id });
                if (item == null)
                {
                    // A missing floor is turned into an exception so it shares the alert path with
                    // request errors.
                    throw new TelvirexException("No se encuentra el piso seleccionado.");
                }

                this.lblContenido.Text = item.Texto;

                // Only a data URI carrying a "base64," marker is decoded; otherwise the
                // placeholder stays and hasImage remains false.
                if (item.ImagenB64 != null && item.ImagenB64.Contains("base64,"))
                {
                    // Adding 7 skips the seven characters of "base64," itself, so only the encoded
                    // payload remains.
                    var value = item.ImagenB64.Substring(item.ImagenB64.IndexOf("base64,") + 7);
                    // The stream factory decodes the stored string again each time the image
                    // source asks for a stream.
                    this.img.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(value)));
                    this.hasImage = true;
                }

                aWaiting.Hide();
                base.IsBusy = false;
            }
            catch (Exception ex)
            {
                aWaiting.Hide();
                base.IsBusy = false;
                await this.DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }
        
    }
}
