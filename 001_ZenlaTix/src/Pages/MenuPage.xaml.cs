using ZenlaTix.BD.Facade;
using ZenlaTix.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace ZenlaTix.Pages
{
    public partial class MenuPage : ContentPage
    {
        VO.SesionVO sesion;
        ViewModel.WaitViewModel aWaiting;

        private ObservableCollection<Util.ListViewItem> Items { get; set; }

        public MenuPage(VO.SesionVO sesion)
        {
            InitializeComponent();
            this.sesion = sesion;
            this.Items = new ObservableCollection<Util.ListViewItem>();
            BindingContext = new { Items = this.Items };
            this.aWaiting = new WaitViewModel();
            this.FillList();
        }

        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                Util.ListViewItem item = (Util.ListViewItem)((ListView)sender).SelectedItem;

                if (item.Clave == 1)
                {
                    this.OnNormal(new PrimerDia.PrimerDiaMenuPage(this.sesion));
                }
                else if (item.Clave == 2)
                {
                    this.OnNormal(new UbicacionArea.UbicacionAreaPage(this.sesion));
                }
                else if (item.Clave == 3)
                {
                    this.OnNormal(new AutoCompartido.AutoCompartidoMenuPage(this.sesion));
                }
                else if (item.Clave == 4)
                {
                    this.OnNormal(new LugarInteres.LugarInteresMenuPage(sesion));
                }
                else if (item.Clave == 5)
                {
                    this.OnNormal(new AvisoOportuno.AvisoOportunoListPage(this.sesion));
                }
                else if (item.Clave == 6)
                {
                    this.OnNormal(new Chat.ChatContactoListPage(sesion));
                }
                else if (item.Clave == 7)
                {
                    this.OnAvisoPrivacidad();
                }
                else if (item.Clave == 8)
                {
                    this.OnCerrarSesion();
                }
                else if (item.Clave == 9)
                {
                    this.OnNormal(new Login.ChangePasswordPage(this.sesion));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        async void OnCerrarButtonClicked(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.FirstOrDefault() != null)
            {
                await Navigation.PopAsync();
            }
        }

        void FillList()
        {
            this.Items.Clear();
            this.Items.Add(new Util.ListViewItem() { Clave = 1, Encabezado = "Primer Día Torre DrataTia", IconText = "menu_primerdia.png" });
            this.Items.Add(new Util.ListViewItem() { Clave = 2, Encabezado = "Ubicación por área", IconText = "menu_area.png" });
            this.Items.Add(new Util.ListViewItem() { Clave = 3, Encabezado = "Comparte auto", IconText = "menu_autocomp.png" });
            this.Items.Add(new Util.ListViewItem() { Clave = 4, Encabezado = "Beneficios por la zona", IconText = "menu_lugarinteres.png" });
            this.Items.Add(new Util.ListViewItem() { Clave = 5, Encabezado = "Aviso oportuno", IconText = "menu_avisooportuno.png" });
            this.Items.Add(new Util.ListViewItem() { Clave = 6, Encabezado = "Chat", IconText = "menu_chat.png" });
            this.Items.Add(new Util.ListViewItem() { Clave = 7, Encabezado = "Aviso de privacidad & Términos y Condiciones", IconText = "menu_avisoprivacidad.png" });
            this.Items.Add(new Util.ListViewItem() { Clave = 9, Encabezado = "Cambiar contraseña", IconText = "menu_cambiarcontrasenia.png" });
            this.Items.Add(new Util.ListViewItem() { Clave = 8, Encabezado = "Cerrar sesión", IconText = "menu_cerrarsesion.png" });
        }

        private async void OnNormal(Page page)
        {
            var prev = this.Navigation.NavigationStack[1];
            this.Navigation.InsertPageBefore(page, prev);

            while (this.Navigation.NavigationStack.Count > 2)
            {
                if (this.Navigation.NavigationStack[2] == this)
                {
                    await this.Navigation.PopAsync();
                }
                else
                {
                    this.Navigation.RemovePage(this.Navigation.NavigationStack[2]);
                }
            }
        }

        private async void OnAvisoPrivacidad()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                this.aWaiting.Show();
                Util.RestService restService = new Util.RestService(this.sesion);
                VO.AvisoPrivacidad.AvisoPrivacidadVO avisoPrivacidad = await restService.GetAvisoPrivacidadUsuario();
                this.aWaiting.Hide();
                IsBusy = false;

                if (avisoPrivacidad == null || avisoPrivacidad.Contenido == null || avisoPrivacidad.Contenido.Length == 0)
                {
                    await DisplayAlert("Aviso", "No se encontró Aviso de privacidad.", "Aceptar");
                }
                else
                {
                    Login.AvisoPrivacidadPage page = new Login.AvisoPrivacidadPage(this.sesion, avisoPrivacidad);
                    page.ActivaModoLectura();
                    this.OnNormal(page);
                }
            }
            catch (Exception ex)
            {
                this.aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }


        private async void OnCerrarSesion()
        {
            try
            {
                bool accept = await DisplayAlert("Confirmar", "¿Confirma que desea cerrar sesión?", "Aceptar", "Cancelar");
                if (!accept)
                {
                    return;
                }



                UsuarioFacade usuarioFacade = new UsuarioFacade();
                usuarioFacade.DeleteUsuario();
                var prev = Navigation.NavigationStack.FirstOrDefault();
                Navigation.InsertPageBefore(new Login.LoginPage(), prev);
                await Navigation.PopToRootAsync();
            }
            catch (Util.TelvirexException ex)
            {
                await DisplayAlert("Aviso", ex.MensajeUsuario, "Aceptar");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }
        private void WriteLine(string message)
        {
#if DEBUG
            Console.WriteLine(" [DEBUG] " + DateTime.Now + " - " + message);
#endif
        }
    }
}
