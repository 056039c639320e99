/*
 * Code-behind for the message list cell; it only loads its XAML.
 */
using Xamarin.Forms;

namespace ZenlaTix.Pages.Chat
{
    public partial class ChatMensajeViewCell : ViewCell
    {
        public ChatMensajeViewCell()
        {
            InitializeComponent();
        }
    }
}
