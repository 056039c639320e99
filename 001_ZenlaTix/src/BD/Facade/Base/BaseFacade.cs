/*
 * Gives facades guarded connection and transaction helpers over the business object's DBModel, and
 * subclasses must set bussines in their constructor before any helper runs. Open, Begin, RollBack
 * and Close swallow any exception, so the caller's own error is what propagates, while Commit
 * rethrows so the caller's catch can roll back.
 */
using ZenlaTix.BD.BS.Base;
using System;

namespace ZenlaTix.BD.Facade.Base
{
    public class BaseFacade
    {
        /// <summary>
        /// Set by each subclass constructor; its DBModel is the connection every helper acts on.
        /// </summary>
        internal BaseBS bussines;

        public BaseFacade()
        {
        }

        protected void OpenConnection()
        {
            try
            {
                if (bussines.DBModel != null)
                {
                    bussines.DBModel.OpenConnection();
                }
            }
            catch (Exception)
            {
            }
        }

        protected void Begin()
        {
            try
            {
                if (bussines.DBModel != null)
                {
                    bussines.DBModel.Begin();
                }
            }
            catch (Exception)
            {
            }
        }

        protected void RollBack()
        {
            try
            {
                if (bussines.DBModel != null)
                {
                    bussines.DBModel.RollBack();
                }
            }
            catch (Exception)
            {
            }
        }

        protected void Commit()
        {
            try
            {
                if (bussines.DBModel != null)
                {
                    bussines.DBModel.Commit();
                }
            }
            catch (Exception)
            {
                // Rethrowing lets the save methods reach their RollBack when a commit fails.
                throw;
            }
        }

        protected void CloseConnection()
        {
            try
            {
                if (bussines.DBModel != null)
                {
                    bussines.DBModel.CloseConnection();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
