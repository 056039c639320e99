/*
 * Lets a signed-in user change their password. The constructor binds a ResetPasswordVO prefilled
 * from the session user and registers required-field rules on it. The button handler validates the
 * form, sends the request through RestService, then stores the new password on the session user
 * and saves it locally before returning to the root page. Errors from the request appear as an
 * alert with the exception message and leave the stored password unchanged.
 */
using ZenlaTix.Util;
using ZenlaTix.ViewModel;
using ZenlaTix.VO;
using ZenlaTix.VO.Base;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.Login
{
    /// <summary>
    /// Formulario ChangePasswordPage
    /// </summary>
    public partial class ChangePasswordPage : ContentPage
    {
        private SesionVO sesion;
        private ValidatorDisplay vDisplay;
        private AValidator aValidator;
        private WaitViewModel aWaiting;

        /// <summary>
        /// Constructor
        /// </summary>
        public ChangePasswordPage(SesionVO sesion)
        {
            InitializeComponent();

            this.sesion = sesion;

            // Must be set before addRules, which builds the validator over this same object, so
            // the rules check whatever the bound entries write into it.
            BindingContext = new ResetPasswordVO()
            {
                TenancyName = sesion.Usuario.TenancyName,
                UsernameOrEmailAddress = sesion.Usuario.UsernameOrEmailAddress
            };

            vDisplay = new ValidatorDisplay(this);
            addRules();

            aWaiting = new WaitViewModel();
        }

        /// <summary>
        /// Evento OnRestablecerButtonClicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRestablecerButtonClicked(object sender, EventArgs e)
        {
            OnRestablecer();
        }

        /// <summary>
        /// Valida los datos y cambia la contrasena
        /// </summary>
        private async void OnRestablecer()
        {
            // Repeated taps are ignored while a request runs. The flag is set only after
            // validation passes, so a form with errors can be resubmitted at once.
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

                ResetPasswordVO resetPasswordVO = (ResetPasswordVO)BindingContext;

                RestService restService = new RestService(sesion);

                string resultado = await restService.ResetPasswordAsync(resetPasswordVO);
                // Reached only when ResetPasswordAsync returns without throwing, so the local copy
                // changes only after the server accepted the request.
                sesion.Usuario.Password = resetPasswordVO.NewPassword;
                new BD.Facade.UsuarioFacade().SaveUsuario(sesion.Usuario);

                await DisplayAlert("Aviso", resultado, "Aceptar");

                // The overlay and busy flag stay on until the user dismisses the alert above.
                aWaiting.Hide();
                IsBusy = false;

                // Pops back only when the navigation stack holds a page.
                if (Navigation.NavigationStack.FirstOrDefault() != null)
                    await Navigation.PopToRootAsync();
            }
            catch (Exception ex)
            {
                aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Agrega las reglas de validacion
        /// </summary>
        private void addRules()
        {
            if (aValidator == null)
                aValidator = new AValidator((ResetPasswordVO)this.BindingContext);

            aValidator.AddValidationRule("CurrentPassword", AVRuleType.Required, null, "El campo es requerido");
            aValidator.AddValidationRule("NewPassword", AVRuleType.Required, null, "El campo es requerido");
        }
    }
}
