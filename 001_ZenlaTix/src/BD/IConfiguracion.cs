/*
 * Setting codes stored in Configuracion.codigo, each paired with the default that ConfiguracionBS
 * supplies when the setting is not stored.
 */
namespace ZenlaTix.BD
{
    public class IConfiguracion
    {
        public const string URL_REST = "001";
        public const string TENANCY_NAME = "002";

        public const string URL_REST_DEFAULT = "https://api.carpool.example/";
        public const string TENANCY_NAME_DEFAULT = "default";
    }
}
