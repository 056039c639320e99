/*
 * Result codes passed to TelvirexException; UsuarioModel uses ErrorControlado when its row is
 * missing.
 */
namespace ZenlaTix.Util
{
    public enum TelvirexExceptionResult
    {
        Exito = 0,
        ErrorControlado = -1,
        ErrorFormulario = -2

    }
}
