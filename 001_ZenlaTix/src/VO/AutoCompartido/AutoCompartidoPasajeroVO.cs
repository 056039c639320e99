/*
 * Entity with a nullable long Id linking a PasajeroId, its display text and an Estatus.
 */
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.AutoCompartido
{
    public class AutoCompartidoPasajeroVO : EntidadVO<long?>
    {
        public long? PasajeroId { get; set; }
        public string PasajeroDesc { get; set; }
        public AutoCompartidoPasajeroEstatus Estatus { get; set; }
    }
}
