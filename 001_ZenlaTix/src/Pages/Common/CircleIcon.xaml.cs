/*
 * Reusable view exposing one bindable Icon character that XAML or data bindings can set.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenlaTix.Pages.Common
{
    public partial class CircleIcon : ContentView
    {
        public CircleIcon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to the '\0' character; OneWay bindings push source changes into Icon but never
        /// write back.
        /// </summary>
        public static BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(char), typeof(CircleIcon), default(char), BindingMode.OneWay);

        public char Icon
        {
            get { return (char)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
    }
}
