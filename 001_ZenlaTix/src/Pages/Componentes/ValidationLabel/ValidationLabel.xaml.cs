/*
 * Wraps a label so that the whole view is hidden whenever its message text is empty.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.Componentes.ValidationLabel
{
    public partial class ValidationLabel : ContentView
    {
        public string Text
        {
            get { return lblMensaje.Text; }
            set
            {
                lblMensaje.Text = value;
                // Empty text hides the inner label and the view; the constructor sets "" so it
                // starts hidden.
                lblMensaje.IsVisible = value.Length > 0;
                IsVisible = lblMensaje.IsVisible;
            }
        }

        public ValidationLabel()
        {
            InitializeComponent();
            Text = "";
        }
    }
}
