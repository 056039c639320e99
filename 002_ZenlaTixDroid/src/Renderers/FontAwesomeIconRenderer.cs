/*
 * Replaces the Android renderer for every Label and maps three FontFamily names to bundled font
 * files: "FontAwesome", "Noto Sans" and "Noto Sans SemBd". A label with any other family keeps the
 * typeface the base renderer chose.
 */
using Android.Content;
using Android.Graphics;
using ZenlaTix.Customs;
using ZenlaTix.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(FontAwesomeIconRenderer))]
namespace ZenlaTix.Droid.Renderers
{
    public class FontAwesomeIconRenderer : LabelRenderer
    {
        public FontAwesomeIconRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            // Typefaces are loaded only on first attachment. A renderer reused for a new element
            // skips this block.
            if (e.OldElement == null)
            {
                var label = e.NewElement;

                // Names must match exactly. For example, "Noto Sans SemiBold" matches none of the
                // three and falls through unchanged.
                if (label.FontFamily == "FontAwesome")
                {
                    Control.Typeface = Typeface.CreateFromAsset(Context.Assets, "FontAwesome.ttf");
                }
                else if (label.FontFamily == "Noto Sans")
                {
                    Control.Typeface = Typeface.CreateFromAsset(Context.Assets, "NotoSans-Regular.ttf");
                }
                else if (label.FontFamily == "Noto Sans SemBd")
                {
                    Control.Typeface = Typeface.CreateFromAsset(Context.Assets, "NotoSans-SemiBold.ttf");
                }
            }
        }
    }

  

}
