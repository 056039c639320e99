/*
 * Asks the REST service to email a password reset link for the entered user name, with the tenancy
 * name taken from local configuration. After validation the request is sent without a session, and
 * on success the user is told to check their mail and returned to the root page; any failure is
 * shown in an alert.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using ZenlaTix.Util;
using ZenlaTix.ViewModel;
using ZenlaTix.VO.Base;

namespace ZenlaTix.Pages.Login
{
    public partial class RestorePage : ContentPage
    {
        private ValidatorDisplay vDisplay;
        private AValidator aValidator;
        private WaitViewModel aWaiting;

        public RestorePage()
        {
            InitializeComponent();
            // The validator built in addRules wraps this object, so it must be assigned first.
            BindingContext = new SendPasswordResetLinkVO();

            vDisplay = new ValidatorDisplay(this);

            addRules();

            aWaiting = new WaitViewModel();
        }


        #region Eventos


        private void OnRestablecerButtonClicked(object sender, EventArgs e)
        {
            OnRestablecer();
        }


        #endregion

        /// <summary>
        /// IsBusy blocks repeated taps while a request is in flight.
        /// </summary>
        async void OnRestablecer()
        {
            if (IsBusy) return;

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

                SendPasswordResetLinkVO miVO = (SendPasswordResetLinkVO)BindingContext;
                // Tenant comes from configuration code "002", as on LoginPage.
                miVO.TenancyName = new BD.Facade.ConfiguracionFacade().GetConfiguracionPorCodigo(BD.IConfiguracion.TENANCY_NAME).Valor;

                RestService restService = new RestService();
                await restService.SendPasswordResetLinkAsync(miVO);

                // The alert is awaited while the wait indicator is still shown; the indicator is
                // hidden only after the user dismisses the message.
                await DisplayAlert("Aviso", "Se envió a tu correo una liga para el reset de tu contraseña. Por favor verifica tu correo.", "Aceptar");

                aWaiting.Hide();
                IsBusy = false;

                if (Navigation.NavigationStack.FirstOrDefault() != null)
                    await Navigation.PopToRootAsync();
            }
            catch (Exception e)
            {
                aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", e.Message, "Aceptar");
            }
        }



        #region Metodos


        private void addRules()
        {
            if (this.aValidator == null)            
                this.aValidator = new AValidator((SendPasswordResetLinkVO)this.BindingContext);

            // Only UserName is validated; TenancyName is filled in from configuration at send
            // time.
            this.aValidator.AddValidationRule("UserName", AVRuleType.Required, null, "El campo es requerido.");
        }


        #endregion
    }
}
