/*
 * An error Message with its Details text.
 */
namespace ZenlaTix.VO.Base
{
    public class ErrorVO
    {
        public string Message { get; set; }
        public string Details { get; set; }
    }
}
