/*
 * The contacts page sends the chosen UserId with the session's TenantId.
 */
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.Chat
{
    public class ChatRelacionAmistadVO : RequestVO
    {
        public long UserId { get; set; }
        public int? TenantId { get; set; }
    }
}
