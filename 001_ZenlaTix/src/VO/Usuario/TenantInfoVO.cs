/*
 * Tenant's numeric Id, sent in friendship requests, and its TenancyName.
 */
namespace ZenlaTix.VO.Usuario
{
    public class TenantInfoVO
    {
        public int Id { get; set; }
        public string TenancyName { get; set; }
    }
}
