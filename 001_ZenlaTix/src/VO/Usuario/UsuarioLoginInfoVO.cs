/*
 * Pairs the user's info with its tenant's info.
 */
namespace ZenlaTix.VO.Usuario
{
    public class UsuarioLoginInfoVO
    {
        public UsuarioInfoVO User { get; set; }
        public TenantInfoVO Tenant { get; set; }
    }
}
