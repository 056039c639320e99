/*
 * Base for request objects; adds the ConvertirFechas flag to BaseVO.
 */
namespace ZenlaTix.VO.Base
{
    public class RequestVO : BaseVO
    {
        public bool ConvertirFechas { get; set; }
    }
}
