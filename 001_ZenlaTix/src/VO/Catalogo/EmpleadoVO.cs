/*
 * Holds only an optional Usuario value.
 */
namespace ZenlaTix.VO.Catalogo
{
    public class EmpleadoVO
    {
        public long? Usuario { get; set; }
    }
}
