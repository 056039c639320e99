/*
 * Public entry for the stored user: each call opens the connection, delegates to UsuarioBS and
 * closes the connection in finally, with writes inside a transaction that Commit ends.
 */
using System;
using ZenlaTix.BD.BS;
using ZenlaTix.BD.Facade.Base;
using ZenlaTix.VO.Usuario;

namespace ZenlaTix.BD.Facade
{
    public class UsuarioFacade : BaseFacade
    {
        public UsuarioFacade()
        {
            bussines = new UsuarioBS();
        }

        public int SaveUsuario(UsuarioVO miVO)
        {
            try
            {
                OpenConnection();
                Begin();
                int claveUsuario = ((UsuarioBS)bussines).SaveUsuario(miVO);
                Commit();
                return claveUsuario;
            }
            catch (Exception)
            {
                // Undoes a partial insert or update before rethrowing; RollBack's own errors are
                // swallowed.
                RollBack();
                throw;
            }
            finally
            {
                CloseConnection();
            }
        }

        public UsuarioVO GetUsuario()
        {
            try
            {
                OpenConnection();
                // Returns null when no user is stored.
                return ((UsuarioBS)bussines).GetUsuario();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                CloseConnection();
            }
        }

        public int DeleteUsuario()
        {
            try
            {
                OpenConnection();
                Begin();
                // Throws a TelvirexException when no user row exists, and that exception reaches
                // the caller after finally closes the connection.
                int claveUsuario = ((UsuarioBS)bussines).DeleteUsuario();
                Commit();
                return claveUsuario;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                CloseConnection();
            }
        }
    }
}
