/*
 * Reads and writes Configuracion rows by their codigo, converting between the entity and
 * ConfiguracionVO. Lookups use the first row with a matching code, and updates change only the
 * value, never the code.
 */
using ZenlaTix.BD.Entity;
using ZenlaTix.BD.BS.Base;
using ZenlaTix.BD.Model.Base;
using ZenlaTix.Util;
using ZenlaTix.VO.Configuracion;
using SQLite.Net;
using System.Linq;

namespace ZenlaTix.BD.Model
{
    internal class ConfiguracionModel : BaseModel
    {
        public ConfiguracionModel(IModel dbModel) : base(dbModel)
        {
        }

        public ConfiguracionVO GetConfiguracionPorCodigo(string codigo)
        {
            ConfiguracionVO configuracionVO = null;
            // Returns null when no row has this code; ConfiguracionBS treats that as a setting
            // that is not stored.
            Configuracion model = Context.Table<Configuracion>().FirstOrDefault(m => m.codigo == codigo);
            if(model != null)
            {
                configuracionVO = new ConfiguracionVO();
                configuracionVO.Clave = model.clave;
                configuracionVO.Codigo = model.codigo;
                configuracionVO.Valor = model.valor;
            }
            return configuracionVO;
        }

        public int CreateConfiguracion(ConfiguracionVO miVO)
        {
            Configuracion model = new Configuracion();
            model.codigo = miVO.Codigo;
            // Clave from the VO is ignored; the key is auto-incremented on insert.
            model.valor = miVO.Valor; 

            return Context.Insert(model);
        }

        public int UpdateConfiguracion(ConfiguracionVO miVO)
        {
            Configuracion model = Context.Table<Configuracion>().FirstOrDefault(m => m.codigo == miVO.Codigo);
            if (model == null)
            {
                throw new TelvirexException("No se encuentra la configuración a editar.");
            }
            model.valor = miVO.Valor;            

            Context.Update(model);
            // Returns the existing row's key rather than anything from the update call.
            return model.clave;
        }
    }
}
