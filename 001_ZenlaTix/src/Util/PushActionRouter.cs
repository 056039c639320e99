/*
 * Target of a push action: its Evento plus optional AutoCompartido type and id, or ChatContacto.
 */
using ZenlaTix.VO.AutoCompartido;

namespace ZenlaTix.Util
{
    public class PushActionRouter
    {
        public PushActionRouterEvento Evento { get; set; }
        public AutoCompartidoTipo? AutoCompartidoTipo { get; set; }
        public long? AutoCompartidoId { get; set; }
        public long? ChatContacto { get; set; }
    }
}
