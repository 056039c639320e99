/*
 * Request naming the tenancy and user for a password reset link.
 */
namespace ZenlaTix.VO.Base
{
    public class SendPasswordResetLinkVO : RequestVO
    {
        public string TenancyName { get; set; }
        public string UserName { get; set; }
    }
}
