/*
 * Holds a business object's database wrapper: the default constructor opens a new DBModel, and the
 * copy constructor shares another's.
 */
using ZenlaTix.BD.Model.Base;

namespace ZenlaTix.BD.BS.Base
{
    internal class BaseBS
    {
        public IModel DBModel 
        { 
            set; 
            get; 
        }

        public BaseBS() 
        {
            DBModel = new Model.Base.DBModel();
        }

        public BaseBS(BaseBS baseBS)
        {
            this.DBModel = baseBS.DBModel;
        }
    }
}
