/*
 * Entity with Titulo, Resumen and Contenido texts, an IconB64 image string, Latitud and Longitud
 * as doubles, an optional EmpleadoAviso id with its text, and a list of Variable and Valor fields.
 */
using System.Collections.Generic;
using ZenlaTix.VO.Base;

namespace ZenlaTix.VO.Contenido
{
    public class ContenidoVO : EntidadVO<long?>
    {
        public string Titulo { get; set; }
        public string Resumen { get; set; }
        public string Contenido { get; set; }
        public string IconB64 { get; set; }
        public double Latitud { get; set; }
        public double Longitud { get; set; }
        public long? EmpleadoAvisoId { get; set; }
        public string EmpleadoAvisoDesc { get; set; }
        public List<ContenidoCampoVO> Campos { get; set; }
    }
}
