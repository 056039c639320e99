/*
 * Login request: numeric Clave, tenancy name, user name or email, and password.
 */
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.Usuario
{
    public class UsuarioVO : RequestVO
    {
        public int Clave { get; set; }
        public string TenancyName { get; set; }
        public string UsernameOrEmailAddress { get; set; }
        public string Password { get; set; }
    }
}
