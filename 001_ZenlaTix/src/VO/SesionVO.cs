/*
 * Token used for REST and hub calls, plus the user and login info.
 */
using ZenlaTix.VO.Usuario;

namespace ZenlaTix.VO
{
    public class SesionVO
    {
        public string Token { get; set; }
        public UsuarioVO Usuario { get; set; }
        public UsuarioLoginInfoVO LoginInfo { get; set; }
    }
}
