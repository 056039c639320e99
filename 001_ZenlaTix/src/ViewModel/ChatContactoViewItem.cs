using ZenlaTix.Util;
using ZenlaTix.VO.Chat;

namespace ZenlaTix.ViewModel
{
    /// <summary>
    /// A contact row. UnreadMessageCount and IsOnline write through to the contact and notify, so
    /// live updates reach the screen.
    /// </summary>
    public class ChatContactoViewItem : ListViewItem
    {
        public ChatContactoViewItem(ChatContactoVO miVO) : base(miVO)
        {
            Encabezado = miVO.FriendFullName;
        }

        public int UnreadMessageCount
        {
            get { return ((ChatContactoVO)Entidad).UnreadMessageCount; }
            set
            {
                ((ChatContactoVO)Entidad).UnreadMessageCount = value;
                NotifyPropertyChanged(nameof(UnreadMessageCount));
            }
        }

        public bool IsOnline
        {
            get { return ((ChatContactoVO)Entidad).IsOnline; }
            set
            {
                ((ChatContactoVO)Entidad).IsOnline = value;
                NotifyPropertyChanged(nameof(IsOnline));
            }
        }
    }
}
