using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.Usuario
{
    /// <summary>
    /// A Plataforma code with a RegistrationId string.
    /// </summary>
    public class UsuarioARNVO : RequestVO
    {
        public int Plataforma { get; set; }
        public string RegistrationId { get; set; }
    }
}
