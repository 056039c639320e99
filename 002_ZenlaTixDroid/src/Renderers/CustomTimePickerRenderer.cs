/*
 * Android renderer for CustomTimePicker that applies the element's FontSize to the native text
 * view when an element attaches.
 */
using Android.Content;
using Android.Graphics;
using ZenlaTix.Customs;
using ZenlaTix.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomTimePicker), typeof(CustomTimePickerRenderer))]
namespace ZenlaTix.Droid.Renderers
{
    public class CustomTimePickerRenderer : TimePickerRenderer
    {
        public CustomTimePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);

            if (Element?.GetType() == typeof(CustomTimePicker))
            {
                var element = (CustomTimePicker)Element;
                // The size is applied as sp after a cast to float, so FontSize 16 becomes 16sp
                // scaled by the user's font setting.
                Control.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)element.FontSize);
            }
        }
    }

}
