/*
 * Items of type T together with a TotalCount.
 */
namespace ZenlaTix.VO.Base
{
    public class ResponseListVO<T>
    {
        public int TotalCount { get; set; }
        public T Items { get; set; }
    }
}
