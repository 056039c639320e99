// Stands in for SQLite.Net-PCL's SQLiteConnection; sqlite-net-pcl (namespace SQLite) does the work.
using System.Linq;
using System.Reflection;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        /// <summary>
        /// The platform argument is ignored and sqlite-net's own native binding opens path, whereas
        /// SQLite.Net-PCL makes its native calls through the platform passed in.
        /// </summary>
        public SQLiteConnection(ISQLitePlatform platform, string path) : base(path)
        {
        }

        public CreateTableResult CreateTable<T>()
        {
            // sqlite-net honours only its own key attributes: mark the column that carries ours on its mapping.
            TableMapping map = GetMapping(typeof(T));
            TableMapping.Column pk = map.Columns.FirstOrDefault(c => c.PropertyInfo.IsDefined(typeof(Attributes.PrimaryKeyAttribute), true));
            if (pk != null)
            {
                bool auto = pk.PropertyInfo.IsDefined(typeof(Attributes.AutoIncrementAttribute), true);
                Set(pk, "IsPK", true);
                Set(pk, "IsNullable", false);
                Set(pk, "IsAutoInc", auto);
                Set(map, "PK", pk);
                Set(map, "HasAutoIncPK", auto);
                Set(map, "GetByPrimaryKeySql", string.Format("select * from \"{0}\" where \"{1}\" = ?", map.TableName, pk.Name));
                Set(map, "_autoPk", auto ? pk : null);
                Set(map, "_insertColumns", map.Columns.Where(c => !c.IsAutoInc).ToArray());
            }
            return base.CreateTable<T>();
        }

        private static void Set(object target, string name, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            PropertyInfo property = target.GetType().GetProperty(name, flags);
            if (property != null)
                property.SetValue(target, value);
            else
                target.GetType().GetField(name, flags).SetValue(target, value);
        }
    }
}
