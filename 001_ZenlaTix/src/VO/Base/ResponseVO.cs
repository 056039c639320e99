/*
 * Response envelope: Success flag, a Result of type T and an ErrorVO.
 */
namespace ZenlaTix.VO.Base
{
    public class ResponseVO<T>
    {
        public bool Success { get; set; }
        public T Result { get; set; }
        public ErrorVO Error { get; set; }
    }
}
