/*
 * One Android renderer serves both CustomPicker and plain Picker and branches on the element's
 * exact runtime type. A CustomPicker gets its FontSize applied in scaled pixels. A plain Picker
 * gets a flat colored rectangle in place of the native background and loses its left padding. The
 * two branches are exclusive, so a CustomPicker keeps the native background.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using ZenlaTix.Customs;
using ZenlaTix.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomPicker), typeof(CustomPickerRenderer))]
[assembly: ExportRenderer(typeof(Picker), typeof(CustomPickerRenderer))]
namespace ZenlaTix.Droid.Renderers
{
    public class CustomPickerRenderer : PickerRenderer
    {
        public CustomPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            if (Element?.GetType() == typeof(CustomPicker))
            {
                var element = (CustomPicker)Element;
                // FontSize is a double in Forms. It is cast to float and applied as sp, so it
                // follows the user's font-scale setting; for example, 14 becomes 14sp.
                Control.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)element.FontSize);

            }
            else if (Element?.GetType()== typeof(Picker))
            {
                // The native background is replaced by a solid rectangle painted in the element's
                // BackgroundColor.
                Control.Background = CreateBackgroundShape(e.NewElement.BackgroundColor.ToAndroid());
                // Only the left padding is zeroed. Top, right and bottom keep whatever the native
                // control set, so the text lines up with the left edge of the fill.
                Control.SetPadding(0, Control.PaddingTop, Control.PaddingRight, Control.PaddingBottom);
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
