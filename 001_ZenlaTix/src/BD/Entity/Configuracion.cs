/*
 * SQLite table of settings: an auto-incremented key plus a code and its value.
 */
using SQLite.Net.Attributes;

namespace ZenlaTix.BD.Entity
{
    public class Configuracion
    {       
        [PrimaryKey, AutoIncrement]
        public int clave { get; set; }

        public string codigo { get; set; }

        public string valor { get; set; }
    }
}
