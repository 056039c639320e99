/*
 * A user identified by tenant and id, with a connected flag.
 */
namespace ZenlaTix.VO.Usuario
{
    public class UsuarioIdentificadorVO
    {
        public int? TenantId { get; set; }
        public long UserId { get; set; }
        public bool IsConnected { get; set; }
    }
}
