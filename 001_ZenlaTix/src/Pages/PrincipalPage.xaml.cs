using ZenlaTix.BD.Facade;
using ZenlaTix.VO.Usuario;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZenlaTix.Pages.AutoCompartido;
using ZenlaTix.Pages.PrimerDia;
using ZenlaTix.Pages.AvisoOportuno;
using ZenlaTix.Pages.Chat;
using ZenlaTix.Pages.UbicacionArea;
using ZenlaTix.Pages.LugarInteres;
using ZenlaTix.VO.Chat;
using ZenlaTix.ViewModel;
using ZenlaTix.Util;

namespace ZenlaTix.Pages
{
    public partial class PrincipalPage : ContentPage
    {
        WaitViewModel aWaiting;
        public VO.SesionVO sesion { get; private set; }

        public PrincipalPage(VO.SesionVO sesion)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.sesion = sesion;
            lblVersion.Text = Util.DeviceMovilInfo.getAppVersion();

            customNavBar.Sesion = sesion;
            this.aWaiting = new WaitViewModel();
            RegistrarDisposito();
        }

        async void OnPrimerDiaTapped(object sender, EventArgs e)
        {
            PrimerDiaMenuPage primerDiaPage = new PrimerDiaMenuPage(this.sesion);
            await Navigation.PushAsync(primerDiaPage);
        }


        async void OnAreasTapped(object sender, System.EventArgs e)
        {
            UbicacionAreaPage areaPage = new UbicacionAreaPage(this.sesion);
            await Navigation.PushAsync(areaPage);
        }

        async void OnAutoCompartidoTapped(object sender, System.EventArgs e)
        {
            AutoCompartidoMenuPage autoCompPage = new AutoCompartidoMenuPage(this.sesion);
            await Navigation.PushAsync(autoCompPage);
        }

        async void OnLugarInteresTapped(object sender, System.EventArgs e)
        {
            LugarInteresMenuPage lugarInteresPage = new LugarInteresMenuPage(this.sesion);
            await Navigation.PushAsync(lugarInteresPage);
        }

        async void OnAvisoOportunoTapped(object sender, System.EventArgs e)
        {
            AvisoOportunoListPage avisoListPage = new AvisoOportunoListPage(this.sesion);
            await Navigation.PushAsync(avisoListPage);

        }

        async void OnChatTapped(object sender, EventArgs e)
        {
            ChatContactoListPage chatListPage = new ChatContactoListPage(this.sesion);
            await Navigation.PushAsync(chatListPage);
        }

        void OnAvisoPrivacidadTapped(object sender, EventArgs e)
        {
            OnAvisoPrivacidad();
        }
        void OnCerrarSesionTapped(object sender, EventArgs e)
        {
            OnCerrarSesion();
        }

        private async void RegistrarDisposito()
        {
            if (this.sesion.Token.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                int intentos = 10;               

                for (int i = 0; i < intentos; i++)
                {
                    WriteLine(string.Format("Registrar dispositivo... {0} de {1} intentos", i + 1, intentos));

                    if (Util.SNSUtils.RegistrationId.IsNullOrEmpty())
                    {
                        WriteLine("Token aun no disponible");
                        await Task.Delay(1000);
                        continue;
                    }

                    WriteLine("Token disponible");
                    Util.RestService restService = new Util.RestService(this.sesion);
                    await restService.RegistrarDispositivo(new VO.Usuario.UsuarioARNVO()
                    {
                        Plataforma = (int)Util.SNSUtils.PlatformDevice,
                        RegistrationId = Util.SNSUtils.RegistrationId
                    });
                    return;
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Aviso", "No fue posible registrar el dispositivo.", "Aceptar");
                string token = Util.SNSUtils.RegistrationId;
                token = token.IsNullOrEmpty() ? string.Empty : token.Substring(0, 10);
                int plataforma = (int)Util.SNSUtils.PlatformDevice;
                WriteLine("No fue posible registrar el dispositivo: " + ex.Message + " " + ex.StackTrace + string.Format(" {0}:{1}",plataforma,token) );
            }
        }

        public async Task OnProcesoRegistro(VO.Usuario.UsuarioVO usuarioVO)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                this.aWaiting.Show();


                WriteLine("Autenticando.");
                Util.RestService restService = new Util.RestService();
                string token = await restService.CheckLoginAsync(usuarioVO);

                VO.SesionVO sesionVO = new VO.SesionVO();
                sesionVO.Token = token;
                sesionVO.Usuario = usuarioVO;

                Util.RestService clientedto = new Util.RestService(sesionVO);
                WriteLine("Obteniendo Login Informacion.");
                sesionVO.LoginInfo = await clientedto.GetLoginInformacion();
                this.sesion.LoginInfo = sesionVO.LoginInfo;
                this.sesion.Token = sesionVO.Token;
                RegistrarDisposito();

                this.aWaiting.Hide();
                IsBusy = false;
            }
            catch (Exception ex)
            {
                this.aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        public async void OnCompartirHaciaDrataTia()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                this.aWaiting.Show();

                await Navigation.PushAsync(new AutoCompartidoMenuPage(this.sesion));

                Util.RestService restService = new Util.RestService(this.sesion);
                VO.AutoCompartido.AutoCompartidoViajeVO viaje = await restService.GetAutoCompartidoHaciaTorre();

                this.aWaiting.Hide();
                IsBusy = false;

                AutoCompartidoPage page = new AutoCompartidoPage(this.sesion);

                if (viaje != null)
                {
                    page.activaModoEdicion(viaje);
                }
                else
                {
                    page.activaModoNuevo(VO.AutoCompartido.AutoCompartidoTipo.Ida);
                }

                await Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                this.aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        public async void OnCompartirDesdeDrataTia()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                this.aWaiting.Show();

                await Navigation.PushAsync(new AutoCompartidoMenuPage(this.sesion));

                Util.RestService restService = new Util.RestService(this.sesion);
                VO.AutoCompartido.AutoCompartidoViajeVO viaje = await restService.GetAutoCompartidoDesdeTorre();

                this.aWaiting.Hide();
                IsBusy = false;

                AutoCompartidoPage page = new AutoCompartidoPage(this.sesion);

                if (viaje != null)
                {
                    page.activaModoEdicion(viaje);
                }
                else
                {
                    page.activaModoNuevo(VO.AutoCompartido.AutoCompartidoTipo.Regreso);
                }

                await Navigation.PushAsync(page);

            }
            catch (Exception ex)
            {
                this.aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        public async void OnMisViajes()
        {
            try
            {
                IsBusy = true;
                this.aWaiting.Show();
                this.aWaiting.Hide();
                IsBusy = false;

                AutoCompartidoMisViajesListPage page = new AutoCompartidoMisViajesListPage(this.sesion);
                await Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                this.aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        public async void OnContactoChat(long userId)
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

                ChatRelacionAmistadVO chatRelacionAmistadVO = new ChatRelacionAmistadVO()
                {
                    UserId = userId,
                    TenantId = this.sesion.LoginInfo.Tenant.Id,
                };

                ChatContactoVO chatContactoVO = await restService.CreateChatRelacionAmistad(chatRelacionAmistadVO);
                this.aWaiting.Hide();
                IsBusy = false;

                await Task.Delay(2000);

                ChatMensajeListPage page = new ChatMensajeListPage(this.sesion, chatContactoVO, null);
                await Navigation.PushAsync(page);
                page.ActivaModoDirecto();
            }
            catch (Exception ex)
            {
                this.aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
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
                    await Navigation.PushAsync(page);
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
        private void WriteLine(string format, params object[] args)
        {
#if DEBUG
            Console.WriteLine(" [DEBUG] " + DateTime.Now + " - " + String.Format(format, args));
#endif
        }

    }
}
