/*
 * Replaces the Android renderer for every Xamarin.Forms Button. A button whose FontFamily is
 * exactly "FontAwesome" draws its text with the bundled FontAwesome.ttf asset. Every other button
 * keeps the typeface the base renderer chose.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using ZenlaTix.Customs;
using ZenlaTix.Droid.Renderers;
using Xamarin.Forms.Platform.Android;
using GradientDrawable = Android.Graphics.Drawables.GradientDrawable;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using View = Android.Views.View;
using Android.Support.V4.Content;
using Android.Util;

[assembly: ExportRenderer(typeof(Button), typeof(CustomButtonRenderer))]
namespace ZenlaTix.Droid.Renderers
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Context context) : base(context)
        {
        }       

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            
            // This runs only on first attachment, when there is no previous element. The family
            // name must match exactly, case included, so "fontawesome" falls through and keeps the
            // default typeface.
            if (e.OldElement == null && e.NewElement.FontFamily == "FontAwesome")
            {
                Control.Typeface = Typeface.CreateFromAsset(Context.Assets, "FontAwesome.ttf");
            }
        }
    }
}
