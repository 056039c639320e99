/*
 * Public entry for settings: each call opens the shared connection, delegates to ConfiguracionBS
 * and closes the connection in finally. Reads run without a transaction; saving wraps the
 * insert-or-update in one.
 */
using System;
using System.Collections.Generic;
using ZenlaTix.BD.BS;
using ZenlaTix.BD.Facade.Base;
using ZenlaTix.VO.Configuracion;

namespace ZenlaTix.BD.Facade
{
    public class ConfiguracionFacade : BaseFacade
    {
        public ConfiguracionFacade()
        {
            bussines = new ConfiguracionBS();
        }

        public List<ConfiguracionVO> GetConfiguracionList()
        {
            try
            {
                OpenConnection();
                return ((ConfiguracionBS)bussines).GetConfiguracionList();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Close disposes the connection, and the next call's OpenConnection builds a new
                // one.
                CloseConnection();
            }
        }

        public ConfiguracionVO GetConfiguracionPorCodigo(string codigo)
        {
            try
            {
                OpenConnection();
                return ((ConfiguracionBS)bussines).GetConfiguracionPorCodigo(codigo);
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

        public int SaveConfiguracion(ConfiguracionVO miVO)
        {
            try
            {
                OpenConnection();
                // Begin must follow OpenConnection, because it acts on a connection that an
                // earlier Close may have disposed.
                Begin();
                int claveConfiguracion = ((ConfiguracionBS)bussines).SaveConfiguracion(miVO);
                // Commit runs before the finally block closes the connection; if the commit fails,
                // the error is rethrown and lands in the catch.
                Commit();
                return claveConfiguracion;
            }
            catch (Exception)
            {
                // RollBack swallows its own errors, so the original exception is the one rethrown.
                RollBack();
                throw;
            }
            finally
            {
                CloseConnection();
            }
        }
    }
}
