/*
 * Replaces the Android renderer for Entry. Plain entries swap the native background for a flat
 * rectangle filled with the element's BackgroundColor, while the native padding is kept.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using ZenlaTix.Customs;
using ZenlaTix.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntryRenderer))]
namespace ZenlaTix.Droid.Renderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // The type comparison is exact, so any subclass of Entry keeps the native background
            // untouched.
            if (Element?.GetType() == typeof(Entry))
            {
                // Forms colors are converted to Android colors before painting. Unlike the editor
                // renderer, the padding is left as the native control set it.
                Control.Background = CreateBackgroundShape(e.NewElement.BackgroundColor.ToAndroid());
            }
        }
        static ShapeDrawable CreateBackgroundShape(Android.Graphics.Color color)
        {
            ShapeDrawable drawable = new ShapeDrawable(new RectShape());
            drawable.Paint.Color = color;
            drawable.Paint.SetStyle(Paint.Style.Fill);
            return drawable;
        }        
    }
}
