/*
 * Content categories numbered from 1, so the default value 0 names no member.
 */
namespace ZenlaTix.VO.Contenido
{
    public enum CategoriaContenidoTipo
    {
        MiPrimerDia = 1,
        LugaresDeInteres = 2,
        AvisoOportuno = 3
    }
}
