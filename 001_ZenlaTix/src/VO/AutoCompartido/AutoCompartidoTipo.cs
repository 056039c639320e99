/*
 * Two explicitly numbered members starting at 1, so default(AutoCompartidoTipo) matches neither.
 */
namespace ZenlaTix.VO.AutoCompartido
{
    public enum AutoCompartidoTipo
    {
        Ida = 1,
        Regreso = 2
    }
}
