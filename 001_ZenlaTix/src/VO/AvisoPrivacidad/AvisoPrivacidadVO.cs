/*
 * Entity holding a text Contenido and whether it is accepted.
 */
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.AvisoPrivacidad
{
    public class AvisoPrivacidadVO : EntidadVO<long?>
    {
        public string Contenido { get; set; }
        public bool IsAceptado { get; set; }
    }
}
