/*
 * Maps the Usuario table to UsuarioVO as a single-user store: every method works on the first row
 * from an unfiltered FirstOrDefault, so any extra rows are never read or changed. Column names
 * differ from the VO's: usuario maps to UsernameOrEmailAddress, contrasenia to Password and
 * instancia to TenancyName.
 */
using ZenlaTix.BD.Entity;
using SQLite.Net;
using System.Linq;
using ZenlaTix.VO.Usuario;
using ZenlaTix.Util;
using ZenlaTix.BD.BS.Base;
using ZenlaTix.BD.Model.Base;

namespace ZenlaTix.BD.Model
{
    internal class UsuarioModel : BaseModel
    {
        public UsuarioModel(IModel dbModel) : base(dbModel)
        {
        }

        public UsuarioVO GetUsuario()
        {
            UsuarioVO usuarioVO = null;
            // Null when the table is empty, which UsuarioBS uses to choose insert over update.
            Usuario model = Context.Table<Usuario>().FirstOrDefault();
            if (model != null)
            {
                usuarioVO = new UsuarioVO();
                usuarioVO.Clave = model.clave;
                usuarioVO.UsernameOrEmailAddress = model.usuario;
                usuarioVO.Password = model.contrasenia;
                usuarioVO.TenancyName = model.instancia;
            }
            return usuarioVO;
        }

        public int CreateUsuario(UsuarioVO miVO)
        {
            Usuario model = new Usuario();
            model.usuario = miVO.UsernameOrEmailAddress;
            model.contrasenia = miVO.Password;
            model.instancia = miVO.TenancyName;

            // Always adds a new row; UsuarioBS calls it only when no row exists.
            return Context.Insert(model);
        }

        public int UpdateUsuario(UsuarioVO miVO)
        {
            Usuario model = Context.Table<Usuario>().FirstOrDefault();
            if (model == null)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, "No se encuentra el usuario a editar.");
            }
            model.usuario = miVO.UsernameOrEmailAddress;
            model.contrasenia = miVO.Password;
            model.instancia = miVO.TenancyName;

            Context.Update(model);
            // Returns the first row's key; the VO's Clave is not used to choose the row.
            return model.clave;
        }

        public int DeleteUsuario()
        {
            Usuario model = Context.Table<Usuario>().FirstOrDefault();
            if (model == null)
            {
                throw new TelvirexException(TelvirexExceptionResult.ErrorControlado, "No se encuentra el usuario a eliminar.");
            }

            // The key is read before Delete so it can still be returned after the row is gone.
            int clave = model.clave;
            Context.Delete(model);

            return clave;
        }
    }
}
