/*
 * Passenger request statuses; explicit values keep each number fixed if members move.
 */
namespace ZenlaTix.VO.AutoCompartido
{
    public enum  AutoCompartidoPasajeroEstatus
    {
        Solicitado = 0,
        Autorizado = 1,
        Rechazado = 2,
        Cancelado = 9
    }
}
