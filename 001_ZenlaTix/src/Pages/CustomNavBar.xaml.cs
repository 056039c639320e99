/*
 * Reusable navigation bar whose flag properties show or hide its back button, image, title label
 * and menu label. Setting Title also shows the title label only when the text is non-null and
 * non-empty. Tapping the back icon pops the current page and then calls the OnBackButtonPressed
 * callback. Tapping the menu icon pushes a MenuPage built from Sesion, so the host page has to set
 * Sesion first.
 */
using ZenlaTix.VO;
using ZenlaTix.ViewModel;
using System;
using System.Linq;
using Xamarin.Forms;

namespace ZenlaTix.Pages
{
    public partial class CustomNavBar : ContentView
    {
        WaitViewModel aWaiting;
        private Page mainPage;

        bool _IsBackButton;
        bool _IsImageTitle;
        bool _IsTextTitle;
        bool _IsMenu;
        string _Title;


        /// <summary>
        /// Each flag setter stores the value and sets IsVisible on the matching element, so the
        /// getter always matches what is on screen.
        /// </summary>
        public bool IsBackButton
        {
            get { return _IsBackButton; }
            set
            {
                _IsBackButton = value;
                layoutBackButton.IsVisible = value;
            }
        }

        public bool IsImageTitle
        {
            get { return _IsImageTitle; }
            set
            {
                _IsImageTitle = value;
                layoutImg.IsVisible = value;
            }
        }

        public bool IsTextTitle
        {
            get { return _IsTextTitle; }
            set
            {
                _IsTextTitle = value;
                lblTitulo.IsVisible = value;
            }
        }

        public bool IsMenu
        {
            get { return _IsMenu; }
            set
            {
                _IsMenu = value;
                lblMenu.IsVisible = value;
            }
        }

        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                this.lblTitulo.Text = value;
                // For example, null hides the title label and "Inicio" shows it.
                this.IsTextTitle = value != null && value.Length > 0;
            }
        }

        public SesionVO Sesion { get; set; }
        
        public Func<object, bool> OnBackButtonPressed { get; set; }


        public CustomNavBar()
        {
            InitializeComponent();
            // These calls must follow InitializeComponent because the setters write to the XAML
            // elements. The bar starts with every part hidden.
            this.IsBackButton = false;
            this.IsImageTitle = false;
            this.IsTextTitle = false;
            this.IsMenu = false;
            this.Title = "";
            
            this.aWaiting = new WaitViewModel();
            this.mainPage = Application.Current.MainPage;
        }

        public async void OnBackButtonIconTapped(object sender, EventArgs e)
        {
            // The page is popped only when the stack holds at least one page. The callback runs
            // after the pop finishes, and its bool result is ignored.
            if (Navigation.NavigationStack.FirstOrDefault() != null)
            {
                await Navigation.PopAsync();
                if (OnBackButtonPressed != null)
                {
                    OnBackButtonPressed(this);
                }
            }
        }

        public async void OnMenuIconTapped(object sender, EventArgs e)
        {
            // When no session has been set, the tap does nothing and no menu page is opened.
            if (Sesion == null)
            {
                return;
            }
            MenuPage mp = new MenuPage(Sesion);
            await Navigation.PushAsync(mp);
        }
    }
}
