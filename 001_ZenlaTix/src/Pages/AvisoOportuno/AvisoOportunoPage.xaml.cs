/*
 * Shows one AvisoOportuno item and lets the user open a chat with the employee linked to it. The
 * constructor fills the labels, image and HTML web view once from the given ContenidoVO. Tapping
 * the chat action looks up the employee, creates a chat relation for that employee's user in the
 * session tenant, and opens the message list in direct mode. IsBusy and the wait indicator ignore
 * repeat taps during the requests.
 */
using ZenlaTix.Pages.Chat;
using ZenlaTix.Util;
using ZenlaTix.VO;
using ZenlaTix.VO.Base;
using ZenlaTix.VO.Catalogo;
using ZenlaTix.VO.Chat;
using ZenlaTix.VO.Contenido;
using ZenlaTix.ViewModel;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.AvisoOportuno
{
    public partial class AvisoOportunoPage : ContentPage
    {
        private SesionVO sesion;
        private ContenidoVO contenidoVO;
        private WaitViewModel aWaiting;

        public AvisoOportunoPage(SesionVO sesionVO, ContenidoVO contenidoVO)
        {
            InitializeComponent();

            sesion = sesionVO;
            this.contenidoVO = contenidoVO;
            customNavBar.Sesion = sesion;
            aWaiting = new WaitViewModel();

            Fill();
        }

        private async void OnAccionChatTapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                aWaiting.Show();

                RestService restService = new RestService(sesion);
                // A missing EmpleadoAvisoId is sent as Id 0.
                EmpleadoVO empleadoVO = await restService.GetEmpleado(new EntidadVO<long> { Id = contenidoVO.EmpleadoAvisoId.HasValue ? contenidoVO.EmpleadoAvisoId.Value : 0 });
                // A chat needs the employee's user id; this message reaches the user through the
                // alert in the catch.
                if (empleadoVO.Usuario == null)
                    throw new TelvirexException("El Empleado no tiene usuario asignado.");

                var chatVO = await restService.CreateChatRelacionAmistad(new ChatRelacionAmistadVO
                {
                    UserId = empleadoVO.Usuario.Value,
                    TenantId = sesion.LoginInfo.Tenant.Id
                });

                chatVO.FriendFullName = contenidoVO.EmpleadoAvisoDesc;

                aWaiting.Hide();
                IsBusy = false;

                ChatMensajeListPage page = new ChatMensajeListPage(sesion, chatVO, null);
                await Navigation.PushAsync(page);
                // Direct mode is switched on only after the page has been pushed.
                page.ActivaModoDirecto();
            }
            catch (Exception ex)
            {
                aWaiting.Hide();
                IsBusy = false;
                await DisplayAlert("Aviso", ex.Message, "Aceptar");
            }
        }

        private void Fill()
        {
            lblTitulo.Text = contenidoVO.Titulo;

            // A "precio" value that parses as decimal is formatted with grouping and two decimals,
            // e.g. "1234.5" → "1,234.50" under a culture that uses comma grouping. Otherwise the
            // label stays empty.
            var campoPrecio = contenidoVO.Campos.FirstOrDefault(m => m.Variable == "precio");
            lblCampo1.Text = String.Empty;
            if (campoPrecio != null && !campoPrecio.Valor.IsNullOrEmpty())
            {
                decimal valorDecimal;
                bool isDecimal = Decimal.TryParse(campoPrecio.Valor, out valorDecimal);
                lblCampo1.Text = isDecimal ? valorDecimal.ToString("#,##0.00") : String.Empty;
            }

            var campoSector = contenidoVO.Campos.FirstOrDefault(m => m.Variable == "sector");
            lblCampo2.Text = campoSector != null ? campoSector.Valor : String.Empty;


            // The icon is decoded only when it carries a "base64," marker, as in a data URI;
            // without one, the image source is left untouched.
            if (contenidoVO.IconB64 != null && contenidoVO.IconB64.Contains("base64,"))
            {
                var base64 = contenidoVO.IconB64.Substring(contenidoVO.IconB64.IndexOf("base64,") + 7);
                img.Source = ImageSource.FromStream(() => { return new MemoryStream(Convert.FromBase64String(base64)); });
            }

            var sourceVW = new HtmlWebViewSource();
            // The content is placed inside the body as raw HTML, without escaping.
            sourceVW.Html = String.Format("<html><body>{0}</body></html>", contenidoVO.Contenido);
            vwContenido.Source = sourceVW;

            lblNombre.Text = contenidoVO.EmpleadoAvisoDesc ?? String.Empty;
            // The name row is hidden when there is no employee description.
            layoutNombre.IsVisible = lblNombre.Text.Length > 0;
        }
    }
}
