/*
 * Message input with user and tenant ids, UserName and TenancyName, an optional ProfilePictureId
 * Guid and the Message text.
 */
using System;

namespace ZenlaTix.VO.Chat
{
    public class ChatMensajeInputVO
    {
        public int? TenantId { get; set; }
        public long UserId { get; set; }
        public string UserName { get; set; }
        public string TenancyName { get; set; }
        public Guid? ProfilePictureId { get; set; }
        public string Message { get; set; }
    }
}
