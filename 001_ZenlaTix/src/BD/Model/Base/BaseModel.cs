using ZenlaTix.BD.BS;
using ZenlaTix.BD.BS.Base;
using SQLite.Net;

namespace ZenlaTix.BD.Model.Base
{
    internal class BaseModel
    {
        private SQLiteConnection _context;

        protected SQLiteConnection Context
        {
            get { return _context; }
        }

        public BaseModel(SQLiteConnection context)
        {
            _context = context;
            
        }
    }
}
