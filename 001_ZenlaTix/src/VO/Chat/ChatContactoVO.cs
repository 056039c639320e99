/*
 * A contact as the server reports it; ChatContactoViewItem writes UnreadMessageCount and IsOnline
 * back into it, and FriendUserId is the key for finding a row.
 */
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.Chat
{
    public class ChatContactoVO : BaseVO
    {
        public long FriendUserId { get; set; }
        public int? FriendTenantId { get; set; }
        public string FriendFullName { get; set; }
        public int UnreadMessageCount { get; set; }
        public bool IsOnline { get; set; }
        public FriendshipState State { get; set; }
        public bool IsOwnRequest { get; set; }
    }
}
