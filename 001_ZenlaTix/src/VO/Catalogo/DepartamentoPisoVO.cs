/*
 * Entity with Descripcion and Texto, an ImagenB64 image string and an active flag.
 */
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.Catalogo
{
    public class DepartamentoPisoVO : EntidadVO<long?>
    {
        public string Descripcion { get; set; }
        public string Texto { get; set; }
        public string ImagenB64 { get; set; }
        public bool IsActive { get; set; }
    }
}
