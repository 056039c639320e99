/*
 * Paged grid request narrowed by status and category type codes and an optional CategoriaId.
 */
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.Contenido
{
    public class ContenidoFiltroVO : BaseGridVO
    {
        public int TipoEstatus { get; set; }
        public int TipoCategoria { get; set; }
        public long? CategoriaId { get; set; }
    }
}
