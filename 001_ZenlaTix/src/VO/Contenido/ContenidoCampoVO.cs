/*
 * One Variable name with its Valor, both as strings.
 */
namespace ZenlaTix.VO.Contenido
{
    public class ContenidoCampoVO
    {
        public string Variable { get; set; }
        public string Valor { get; set; }
    }
}
