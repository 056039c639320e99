/*
 * Declares one public constant, RestUrl, holding a base address.
 */
using ZenlaTix.VO;
using ZenlaTix.VO.Contenido;
using ZenlaTix.VO.Usuario;

namespace ZenlaTix.Interfaces
{
    public class IRestService
    {
        public const string RestUrl = "https://api.carpool.example/";
    }
}
