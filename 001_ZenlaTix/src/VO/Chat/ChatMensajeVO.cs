/*
 * One chat message; the contacts page matches TargetUserId against a contact's FriendUserId and
 * counts only Receiver-side messages as unread.
 */
using System;
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.Chat
{
    public class ChatMensajeVO : RequestVO
    {
        public long UserId { get; set; }
        public int? TenantId { get; set; }
        public long TargetUserId { get; set; }
        public ChatSide Side { get; set; }
        public string Message { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime? CreationTimeMobile { get; set; }
    }
}
