/*
 * A Dia number with its Descripcion and a selected flag.
 */
namespace ZenlaTix.VO.AutoCompartido
{
    public class AutoCompartidoDiaVO
    {
        public int Dia { get; set; }
        public string Descripcion { get; set; }
        public bool IsSeleccionado { get; set; }
    }
}
