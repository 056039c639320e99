/*
 * Full-screen preview page that shows one image, given as a path or URI string, raw bytes or a
 * ready ImageSource, with the navigation bar hidden; a close button dismisses the modal and
 * InvertColors flips the background between black and white.
 */
using System;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.Foto
{
    public partial class FotoPreviewPage : ContentPage
    {
        /// <summary>
        /// Set on the first close tap so that further taps while the pop is running return early.
        /// </summary>
        private bool IsClosing;

        public FotoPreviewPage(string ruta)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            this.img.Source = ruta;
        }
        public FotoPreviewPage(byte[] array)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // The factory builds a fresh MemoryStream over the same array on each call, so the
            // image can be reloaded.
            this.img.Source = ImageSource.FromStream(() => { return new MemoryStream(array); });
        }
        public FotoPreviewPage(ImageSource source)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            this.img.Source = source;
        }


        #region Eventos


        private async void OnCloseButtonClicked(object sender, EventArgs args)
        {
            if (IsClosing)
                return;

            IsClosing = true;
            await Navigation.PopModalAsync();
        }


        #endregion
        #region Methods


        public void InvertColors()
        {
            this.layout.BackgroundColor = this.layout.BackgroundColor == Color.Black ? Color.White : Color.Black;
        }


        #endregion
    }
}
