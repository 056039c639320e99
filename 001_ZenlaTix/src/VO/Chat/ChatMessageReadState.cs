/*
 * Read states numbered from 1, so the default value 0 is neither.
 */
namespace ZenlaTix.VO.Chat
{
    public enum ChatMessageReadState
    {
        Unread = 1,
        Read = 2
    }
}
