/*
 * Base for table models; Context re-fetches the shared connection on each access, so a connection
 * recreated after a close is used.
 */
using ZenlaTix.BD.BS;
using ZenlaTix.BD.BS.Base;
using SQLite.Net;

namespace ZenlaTix.BD.Model.Base
{
    internal class BaseModel
    {
        private IModel _dbModel;

        protected SQLiteConnection Context
        {
            get { return _dbModel.GetContext(); }
        }

        public BaseModel(IModel dbModel)
        {
            _dbModel = dbModel;
            
        }
    }
}
