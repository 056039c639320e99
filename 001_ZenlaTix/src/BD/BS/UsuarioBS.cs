/*
 * Wraps UsuarioModel for a single stored user, sharing BaseBS's DBModel with the model so
 * facade-managed connections apply to both.
 */
using ZenlaTix.BD.BS.Base;

using ZenlaTix.BD.Model;
using ZenlaTix.VO.Usuario;
using ZenlaTix.Util;

namespace ZenlaTix.BD.BS
{
    internal class UsuarioBS:BaseBS
    {
        UsuarioModel Model;

        public UsuarioBS()
        {
            Model = new UsuarioModel(DBModel);
        }

        /// <summary>
        /// Updates the first user row if any exists and otherwise inserts one, so this path never
        /// adds a row while one exists.
        /// </summary>
        public int SaveUsuario(UsuarioVO miVO)
        {
            int claveUsuario;
            UsuarioVO usuario = Model.GetUsuario();
            if (usuario == null)
            {
                claveUsuario = Model.CreateUsuario(miVO);
            }
            else
            {
                claveUsuario = Model.UpdateUsuario(miVO);
            }

            return claveUsuario;
        }

        public UsuarioVO GetUsuario()
        {
            return Model.GetUsuario();
        }

        public int DeleteUsuario()
        {
            return Model.DeleteUsuario();
        }
    }
}
