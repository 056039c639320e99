namespace ZenlaTix.VO.Chat
{
    public enum FriendshipState
    {
        /// <summary>
        /// Friendship states numbered from 1, so the default value 0 names no member.
        /// </summary>
        Accepted = 1,
        Blocked = 2
    }
}
