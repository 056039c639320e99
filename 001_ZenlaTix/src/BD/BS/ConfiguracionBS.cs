/*
 * Serves the two known settings through ConfiguracionModel, filling in defaults for ones that are
 * not stored, and saves a setting by insert or update. It shares BaseBS's DBModel with its model,
 * so the facade's open and close reach the same connection.
 */
using System.Linq;
using ZenlaTix.BD.BS.Base;
using ZenlaTix.BD.Model;
using ZenlaTix.VO.Configuracion;
using System.Collections.Generic;

namespace ZenlaTix.BD.BS
{
    internal class ConfiguracionBS : BaseBS
    {
        ConfiguracionModel Model;

        public ConfiguracionBS()
        {
            Model = new ConfiguracionModel(DBModel);
        }

        /// <summary>
        /// Always returns two entries, URL_REST then TENANCY_NAME; if only URL_REST is stored, the
        /// second entry is a fresh default VO with Clave 0.
        /// </summary>
        public List<ConfiguracionVO> GetConfiguracionList()
        {
            List<ConfiguracionVO> configuraciones = new List<ConfiguracionVO>();

            ConfiguracionVO url_rest = Model.GetConfiguracionPorCodigo(IConfiguracion.URL_REST);
            configuraciones.Add(url_rest == null ? new ConfiguracionVO { Codigo = IConfiguracion.URL_REST, Valor = IConfiguracion.URL_REST_DEFAULT } : url_rest);

            ConfiguracionVO tenancy_name = Model.GetConfiguracionPorCodigo(IConfiguracion.TENANCY_NAME);
            configuraciones.Add(tenancy_name == null ? new ConfiguracionVO { Codigo = IConfiguracion.TENANCY_NAME, Valor = IConfiguracion.TENANCY_NAME_DEFAULT }: tenancy_name);
            
            return configuraciones;
        }

        /// <summary>
        /// Searches the built list, so codes other than these two return null even when a row with
        /// that code is stored.
        /// </summary>
        public ConfiguracionVO GetConfiguracionPorCodigo(string codigo)
        {
            return GetConfiguracionList().FirstOrDefault(m => m.Codigo == codigo);
        }

        public int SaveConfiguracion(ConfiguracionVO miVO)
        {
            int claveConfiguracion;
            ConfiguracionVO configuracion = Model.GetConfiguracionPorCodigo(miVO.Codigo);
            if (configuracion == null)
            {
                claveConfiguracion = Model.CreateConfiguracion(miVO);
            }
            else
            {
                claveConfiguracion = Model.UpdateConfiguracion(miVO);
            }

            return claveConfiguracion;
        }
    }
}
