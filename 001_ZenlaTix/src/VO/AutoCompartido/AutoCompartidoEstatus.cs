/*
 * Shared-car statuses with explicit values, so reordering the members keeps their numbers.
 */
namespace ZenlaTix.VO.AutoCompartido
{
    public enum AutoCompartidoEstatus
    {
        Pendiente = 0,
        Compartido = 1,
        Lleno = 2,
        Cancelado = 9
    }
}
