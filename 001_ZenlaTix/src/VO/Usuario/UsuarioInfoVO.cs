/*
 * UserName plus ProfilePictureId, held as a string.
 */
namespace ZenlaTix.VO.Usuario
{
    public class UsuarioInfoVO
    {
        public string UserName { get; set; }
        public string ProfilePictureId { get; set; }
    }
}
