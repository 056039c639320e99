/*
 * SQLite table whose usuario, contrasenia and instancia columns UsuarioModel maps to the user VO,
 * keyed by auto-increment.
 */
using SQLite.Net.Attributes;

namespace ZenlaTix.BD.Entity
{
    public class Usuario
    {
        [PrimaryKey, AutoIncrement]
        public int clave { get; set; }

        public string usuario { get; set; }

        public string contrasenia { get; set; }

        public string instancia { get; set; }
    }
}
