/*
 * Password change request: tenancy, user name or email, and the current and new passwords.
 */
namespace ZenlaTix.VO.Base
{
    public class ResetPasswordVO : RequestVO
    {
        public string TenancyName { get; set; }
        public string UsernameOrEmailAddress { get; set; }
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
