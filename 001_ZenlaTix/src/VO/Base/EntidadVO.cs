/*
 * A request carrying an Id of type T, used here with long?.
 */
namespace ZenlaTix.VO.Base
{
    public class EntidadVO<T> : RequestVO
    {
        public T Id { get; set; }
    }
}
