using Xamarin.Forms;

namespace ZenlaTix.Customs
{
    /// <summary>
    /// Its Android renderer applies the FontSize inherited from TimePicker.
    /// </summary>
    public class CustomTimePicker : TimePicker
    {
    }
}
