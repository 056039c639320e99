/*
 * Entity with a Tipo, a Llave string, and Descripcion and Leyenda texts.
 */
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.Contenido
{
    public class CategoriaContenidoVO : EntidadVO<long?>
    {
        public CategoriaContenidoTipo Tipo { get; set; }
        public string Llave { get; set; }
        public string Descripcion { get; set; }
        public string Leyenda { get; set; }
    }
}
