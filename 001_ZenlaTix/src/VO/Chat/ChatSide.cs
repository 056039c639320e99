namespace ZenlaTix.VO.Chat
{
    /// <summary>
    /// Chat sides numbered from 1, so the default value 0 matches neither member.
    /// </summary>
    public enum ChatSide
    {
        Sender = 1,
        Receiver = 2
    }
}
