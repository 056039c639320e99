/*
 * Handles sign-in: the page validates the entered credentials, logs in against the REST service
 * using the tenancy name read from local configuration, and builds a session from the returned
 * token. If the server reports that the privacy notice is not yet accepted, it pushes an
 * AvisoPrivacidadPage in accept mode, and the session continues only through that page's callback;
 * otherwise the splash page takes over at once. Taps open the password-restore page and, from the
 * version label, the configuration page.
 */
using System;
using Xamarin.Forms;
using ZenlaTix.Util;
using ZenlaTix.VO.Base;
using ZenlaTix.ViewModel;
using ZenlaTix.VO.Usuario;

namespace ZenlaTix.Pages.Login
{
    public partial class LoginPage : ContentPage
    {
        private ValidatorDisplay vDisplay;
        private AValidator aValidator;
        private WaitViewModel aWaiting;

        public LoginPage() : this(null)
        {
        }
        /// <summary>
        /// The optional VO only prefills the two entry fields; the BindingContext is always a fresh
        /// UsuarioVO that the validator wraps.
        /// </summary>
        public LoginPage(UsuarioVO miVO)
        {
            InitializeComponent();

            this.BindingContext = new UsuarioVO();

            this.vDisplay = new ValidatorDisplay(this);
            this.addRules();

            aWaiting = new WaitViewModel();

            txtUsuario.Text = miVO != null ? miVO.UsernameOrEmailAddress : string.Empty;
            txtContrasenia.Text = miVO != null ? miVO.Password : string.Empty;

            lblVersion.Text = DeviceMovilInfo.getAppVersion();
        }


        #region Eventos


        private void OnLoginButtonClicked(object sender, EventArgs e)
        {
            OnLogin();
        }

        /// <summary>
        /// Public and parameterless, so login can also be started outside the button handler;
        /// IsBusy makes overlapping calls return early.
        /// </summary>
        public async void OnLogin()
        {
            if (IsBusy)
                return;
            try
            {
                vDisplay.ClearErrors();
                aValidator.Validate();
                if (aValidator.HasErrors)
                {
                    vDisplay.ShowErrors(aValidator.ErrorList);
                    return;
                }
                IsBusy = true;

                aWaiting.Show();

                BD.Facade.ConfiguracionFacade configuracionFacade = new BD.Facade.ConfiguracionFacade();
                VO.Configuracion.ConfiguracionVO configuracionVO = configuracionFacade.GetConfiguracionPorCodigo(BD.IConfiguracion.TENANCY_NAME);

                UsuarioVO miVO = (UsuarioVO)BindingContext;
                miVO.TenancyName = configuracionVO.Valor;

                RestService restService = new RestService();
                // This first call uses an unauthenticated RestService; the returned token builds
                // the session that the second, authenticated instance uses for the user info and
                // the notice status.
                string token = await restService.CheckLoginAsync(miVO);

                //Inicia el RestService de forma autenticada
                VO.SesionVO sesionVO = new VO.SesionVO();
                sesionVO.Token = token;
                sesionVO.Usuario = miVO;
                restService = new RestService(sesionVO);

                //Obtiene la Información del Usuario
                sesionVO.LoginInfo = await restService.GetLoginInformacion();

                var avisoPrivacidadUsuario = await restService.GetAvisoPrivacidadUsuario();

                aWaiting.Hide();
                // Busy state is cleared before navigating, so the page is ready again if the user
                // comes back to it from the notice page.
                IsBusy = false;

                if (!avisoPrivacidadUsuario.IsAceptado)
                {
                    var avisoPage = new AvisoPrivacidadPage(sesionVO, avisoPrivacidadUsuario);
                    avisoPage.ActionSuccess = new Func<object, bool>((a) =>
                    {
                        OnSplash(sesionVO);
                        return true;
                    });
                    avisoPage.ActivaModoAceptar();
                    await Navigation.PushAsync(avisoPage);
                    return;
                }

                OnSplash(sesionVO);

            }
            catch (Exception ex)
            {
                aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        private async void OnRestablecerButtonClicked(object sender, EventArgs e)
        {
            RestorePage restorePage = new RestorePage();
            await Navigation.PushAsync(restorePage);
        }

        #endregion


        #region Metodos


        /// <summary>
        /// Saves the user locally, then places the SplashPage under this page and pops this one, so
        /// the splash replaces login and Back cannot return to it; MostrarPrincipal runs after the
        /// pop completes.
        /// </summary>
        private async void OnSplash(VO.SesionVO sesionVO)
        {
            BD.Facade.UsuarioFacade usuarioFacade = new BD.Facade.UsuarioFacade();
            usuarioFacade.SaveUsuario(sesionVO.Usuario);

            SplashPage page = new SplashPage(sesionVO);

            Navigation.InsertPageBefore(page, this);
            await Navigation.PopAsync();

            page.MostrarPrincipal();
        }

        private void addRules()
        {
            if (this.aValidator == null)
                this.aValidator = new AValidator((UsuarioVO)this.BindingContext);

            // Only presence is checked for both credentials; no format rule applies.
            this.aValidator.AddValidationRule("UsernameOrEmailAddress", AVRuleType.Required, null, "El campo es requerido");
            this.aValidator.AddValidationRule("Password", AVRuleType.Required, null, "El campo es requerido");
        }

        #endregion

        private async void OnVersionTapped(object sender, EventArgs e)
        {
            ConfiguracionPage page = new ConfiguracionPage();
            await Navigation.PushAsync(page);
        }
    }
}
