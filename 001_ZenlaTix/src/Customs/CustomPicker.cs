using Xamarin.Forms;

namespace ZenlaTix.Customs
{
    /// <summary>
    /// Its Android renderer applies the FontSize inherited from Picker.
    /// </summary>
    public class CustomPicker : Picker
    {
    }
}
