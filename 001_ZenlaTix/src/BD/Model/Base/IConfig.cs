/*
 * Platform-supplied database directory and SQLite platform, which DBModel combines into its
 * connection.
 */
using SQLite.Net.Interop;

namespace ZenlaTix.BD.Model.Base
{
    public interface IConfig
    {
        string DirectorioDB { get; }
        ISQLitePlatform Plataforma { get; }
    }
}
