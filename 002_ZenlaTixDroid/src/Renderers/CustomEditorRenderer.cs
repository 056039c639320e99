/*
 * Replaces the Android renderer for Editor. Plain editors drop the native background and padding
 * and show a flat rectangle filled with the element's BackgroundColor instead.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using ZenlaTix.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(CustomEditorRenderer))]
namespace ZenlaTix.Droid.Renderers
{
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            // The type comparison is exact, so a subclass of Editor keeps the stock native look.
            // Only the base Editor type gets the flat fill.
            if (Element?.GetType() == typeof(Editor))
            {
                Control.Background = CreateBackgroundShape(e.NewElement.BackgroundColor.ToAndroid());
                // Zero padding on every side lets the text start flush against the edges of the
                // filled rectangle.
                Control.SetPadding(0, 0, 0, 0);
            }
        }
        /// <summary>
        /// Builds a borderless rectangle drawable that is painted solid in the given color.
        /// </summary>
        static ShapeDrawable CreateBackgroundShape(Android.Graphics.Color color)
        {
            ShapeDrawable drawable = new ShapeDrawable(new RectShape());
            drawable.Paint.Color = color;
            drawable.Paint.SetStyle(Paint.Style.Fill);
            return drawable;
        }
    }
}
