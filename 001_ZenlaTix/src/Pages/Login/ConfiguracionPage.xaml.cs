/*
 * Lets the user view and change the tenancy name and the REST service URL kept in the local
 * configuration store. The constructor binds a ConfiguracionVO, attaches validation rules to that
 * same object and then loads the stored values into both the object and the entry fields. Saving
 * validates, trims, checks the network and that the new URL answers, writes both entries and
 * returns to the root page. The restore button only refills the form with defaults, which are
 * stored only when Save is pressed.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using ZenlaTix.Util;
using ZenlaTix.ViewModel;
using ZenlaTix.VO.Configuracion;

namespace ZenlaTix.Pages.Login
{
    public partial class ConfiguracionPage : ContentPage
    {
        /// <summary>
        /// Wraps the BindingContext object, so it must be created after BindingContext is assigned;
        /// addRules does this.
        /// </summary>
        private AValidator aValidator;
        private WaitViewModel aWaiting;
        private ValidatorDisplay vDisplay;


        #region Constructor


        public ConfiguracionPage()
        {
            InitializeComponent();

            // Codigo is preset, but the page reads and writes TenancyName and UrlRest on this
            // object.
            BindingContext = new ConfiguracionVO { Codigo = BD.IConfiguracion.URL_REST };

            vDisplay = new ValidatorDisplay(this);
            addRules();

            aWaiting = new WaitViewModel();

            Fill();
        }


        #endregion


        #region Eventos


        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            try
            {
                vDisplay.ClearErrors();
                // Validation runs on the untrimmed values, so surrounding spaces count toward the
                // 64-character TenancyName limit.
                aValidator.Validate();
                if (aValidator.HasErrors)
                {
                    vDisplay.ShowErrors(aValidator.ErrorList);
                    return;
                }

                IsBusy = true;

                aWaiting.Show();

                ConfiguracionVO miVO = (ConfiguracionVO)BindingContext;
                miVO.TenancyName = miVO.TenancyName.Trim();
                miVO.UrlRest = miVO.UrlRest.Trim();

                // Both checks run before anything is written, so a missing network or an
                // unreachable URL leaves the stored configuration unchanged.
                if (!RedUtil.RedHabilitada())
                    throw new TelvirexException("No tiene acceso a la red.");

                if (!await RedUtil.CheckAccesoServicios(miVO.UrlRest))
                    throw new TelvirexException("No hay acceso a la nueva URL de los servicios, valide que sea la correcta.");

                BD.Facade.ConfiguracionFacade configuracionFacade = new BD.Facade.ConfiguracionFacade();
                // Each setting is stored as its own Codigo/Valor entry, one for the tenancy name
                // and one for the URL.
                configuracionFacade.SaveConfiguracion(new ConfiguracionVO() { Codigo = BD.IConfiguracion.TENANCY_NAME, Valor = miVO.TenancyName }); 
                BD.Facade.ConfiguracionFacade configuracionFacade2 = new BD.Facade.ConfiguracionFacade();
                configuracionFacade2.SaveConfiguracion(new ConfiguracionVO() { Codigo = BD.IConfiguracion.URL_REST, Valor = miVO.UrlRest });

                IsBusy = false;
                aWaiting.Hide();

                await DisplayAlert("Aviso", "La Configuración se actualizó de forma exitosa.", "Aceptar");
                // The success alert is awaited first, so the page returns to the root only after
                // the user dismisses it.
                OnClose();
            }
            catch (TelvirexException aex)
            {
                IsBusy = false;
                aWaiting.Hide();
                await DisplayAlert("", aex.MensajeUsuario, "Aceptar");
            }
            catch (Exception ex)
            {
                IsBusy = false;
                aWaiting.Hide();
                await DisplayAlert("", ex.Message, "Aceptar");
            }
        }

        private void OnRestablecerButtonClicked(object sender, EventArgs e)
        {
            ConfiguracionVO configuracionVO = (ConfiguracionVO)BindingContext;

            // Values go to the VO and the entry fields only; nothing is saved here.
            configuracionVO.TenancyName = "default";
            this.txtTenancyName.Text = configuracionVO.TenancyName;

            configuracionVO.UrlRest = "https://servicios.example/";
            this.txtUrl.Text = configuracionVO.UrlRest;
        }


        #endregion


        #region Metodos


        /// <summary>
        /// Expects the stored list to hold both the tenancy and URL entries; First throws if either
        /// is missing, and that exception reaches the generic catch, where its message is shown in
        /// an alert.
        /// </summary>
        private async void Fill()
        {
            try
            {
                aWaiting.Show();

                ConfiguracionVO configuracionVO = (ConfiguracionVO)BindingContext;

                BD.Facade.ConfiguracionFacade configuracionFacade = new BD.Facade.ConfiguracionFacade();

                var listaConfiguraciones = configuracionFacade.GetConfiguracionList();

                configuracionVO.TenancyName = listaConfiguraciones.First(m => m.Codigo == BD.IConfiguracion.TENANCY_NAME).Valor;
                this.txtTenancyName.Text = configuracionVO.TenancyName;

                configuracionVO.UrlRest = listaConfiguraciones.First(m => m.Codigo == BD.IConfiguracion.URL_REST).Valor;
                this.txtUrl.Text = configuracionVO.UrlRest;

                aWaiting.Hide();
            }
            catch (TelvirexException aex)
            {
                aWaiting.Hide();
                await DisplayAlert("", aex.MensajeUsuario, "Aceptar");
            }
            catch (Exception ex)
            {
                aWaiting.Hide();
                await DisplayAlert("", ex.Message, "Aceptar");
            }


        }

        private void addRules()
        {
            if (this.aValidator == null)
                this.aValidator = new AValidator((ConfiguracionVO)this.BindingContext);

            // Rules for one property are listed in order; for example, an empty UrlRest fails
            // Required, and a 65-character TenancyName fails MaxLength 64.
            this.aValidator.AddValidationRule("UrlRest", AVRuleType.Required, null, "El campo es requerido.");
            this.aValidator.AddValidationRule("UrlRest", AVRuleType.Url, null, "El campo no cuenta con formato válido.");

            this.aValidator.AddValidationRule("TenancyName", AVRuleType.Required, null, "El campo es requerido.");
            this.aValidator.AddValidationRule("TenancyName", AVRuleType.MaxLength, 64, "La longitud del campo es máximo 64 caracteres.");
        }
        private async void OnClose()
        {
            if (Navigation.NavigationStack.FirstOrDefault() != null)
                await Navigation.PopToRootAsync();
        }

        #endregion
    }
}
