/*
 * Shows a privacy notice as HTML in a web view, in either accept mode or read-only mode, which the
 * caller picks after construction. In accept mode the Aceptar button records acceptance with the
 * server through the session's RestService, returns to the root page and then invokes
 * ActionSuccess; in read-only mode the Cerrar button just pops the page.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using ZenlaTix.Util;
using ZenlaTix.ViewModel;
using ZenlaTix.VO.AvisoPrivacidad;

namespace ZenlaTix.Pages.Login
{
    public partial class AvisoPrivacidadPage : ContentPage
    {
        AvisoPrivacidadVO avisoVO;
        WaitViewModel aWaiting;
        VO.SesionVO sesion;
        public Func<object, bool> ActionSuccess { get; set; }

        public AvisoPrivacidadPage(VO.SesionVO sesionVO, AvisoPrivacidadVO avisoVO)
        {
            InitializeComponent();

            this.sesion = sesionVO;
            this.avisoVO = avisoVO;

            aWaiting = new WaitViewModel();

            HtmlWebViewSource html = new HtmlWebViewSource();
            // The notice content is placed verbatim inside the body, so any markup in it renders.
            html.Html = $"<html><body>{avisoVO.Contenido}</body></html>";
            vwContenido.Source = html;
        }

        /// <summary>
        /// Each mode leaves exactly one of the two buttons visible.
        /// </summary>
        public void ActivaModoAceptar()
        {
            btnAceptar.IsVisible = true;
            btnCerrar.IsVisible = !btnAceptar.IsVisible;
        }
        public void ActivaModoLectura()
        {
            btnCerrar.IsVisible = true;
            btnAceptar.IsVisible = !btnCerrar.IsVisible;
        }

        #region Eventos

        private async void OnAceptarButtonClicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                aWaiting.Show();

                RestService restService = new RestService(sesion);
                // Only the notice Id is sent; an exception here skips the navigation and the
                // callback and shows its message in an alert.
                await restService.AceptarAvisoPrivacidadUsuario(new AvisoPrivacidadVO { Id = avisoVO.Id });

                aWaiting.Hide();
                IsBusy = false;

                // Popping to root before invoking ActionSuccess means the callback runs with the
                // root page on top.
                if (Navigation.NavigationStack.FirstOrDefault() != null)
                    await Navigation.PopToRootAsync();
                
                ActionSuccess?.Invoke(true);
            }
            catch (Exception ex)
            {
                aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }
        private async void OnCerrarButtonClicked(object sender, EventArgs e)
        {
            
            if (Navigation.NavigationStack.FirstOrDefault() != null)
                await Navigation.PopAsync(); 
        }


        #endregion

    }
}
