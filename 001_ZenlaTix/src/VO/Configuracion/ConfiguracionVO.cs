/*
 * Configuration row: numeric Clave, Codigo and Valor strings, plus a tenancy name and REST URL.
 */
namespace ZenlaTix.VO.Configuracion
{
    public class ConfiguracionVO
    {
        public int Clave { get; set; }
        public string Codigo { get; set; }
        public string Valor { get; set; }
        public string TenancyName { get; set; }
        public string UrlRest { get; set; }
    }
}
