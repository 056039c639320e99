/*
 * Search hit; the contacts page shows Name and parses Value as a long.
 */
namespace ZenlaTix.VO.Chat
{
    public class ChatUsuarioVO
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
