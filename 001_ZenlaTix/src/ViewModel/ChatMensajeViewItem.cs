/*
 * Message row: the text as heading; the detail is the dd/MM/yyyy date followed by the 12-hour time
 * from ToTimeFormat.
 */
using ZenlaTix.Util;
using ZenlaTix.VO.Chat;

namespace ZenlaTix.ViewModel
{
    public class ChatMensajeViewItem : ListViewItem
    {
        public ChatMensajeViewItem(ChatMensajeVO miVO) : base(miVO)
        {
            Encabezado = miVO.Message;
            Detalle = string.Format("{0:dd/MM/yyyy} {1}", miVO.CreationTime, miVO.CreationTime.ToTimeFormat());
        }
    }
}
