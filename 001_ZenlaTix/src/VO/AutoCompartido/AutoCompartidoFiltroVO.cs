/*
 * Paged grid request extended with Tipo, SoloDisponibles and an optional Oficina value.
 */
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.AutoCompartido
{
    public class AutoCompartidoFiltroVO : BaseGridVO
    {
        public AutoCompartidoTipo Tipo { get; set; }
        public bool SoloDisponibles { get; set; }
        public long? Oficina { get; set; }
    }
}
