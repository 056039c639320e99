/*
 * Empty root shared by the request and contact types.
 */
namespace ZenlaTix.VO.Base
{
    public class BaseVO
    {
    }
}
