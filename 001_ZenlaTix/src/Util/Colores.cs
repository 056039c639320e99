/*
 * Shared read-only colours: a primary and a secondary pair, each a background with its text
 * colour.
 */
using Xamarin.Forms;

namespace ZenlaTix.Util
{
    public class Colores
    {
        public static readonly Color BackgroundColorPrincipal = Color.FromHex("#1565C0");
        public static readonly Color TextColorPrincipal = Color.White;
        public static readonly Color BackgroundColorSecundario = Color.FromHex("#E0E0E0");
        public static readonly Color TextColorSecundario = Color.Black;
    }
}
