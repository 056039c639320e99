/*
 * Seven independent flags, one per weekday from Monday to Sunday; any combination, including none,
 * can be set.
 */
namespace ZenlaTix.VO.AutoCompartido
{
    public class DiasCompartirAutoVO
    {
        public bool Lunes { get; set; }
        public bool Martes { get; set; }
        public bool Miercoles { get; set; }
        public bool Jueves { get; set; }
        public bool Viernes { get; set; }
        public bool Sabado { get; set; }
        public bool Domingo { get; set; }
    }
}
