using SQLite.Net;

namespace ZenlaTix.BD.BS.Base
{
    /// <summary>
    /// Callers open before GetContext and Begin, and close after Commit or RollBack.
    /// </summary>
    internal interface IModel
    {
        //manejo de conexiones
        SQLiteConnection GetContext();
        void OpenConnection();
        void CloseConnection();

        //maneja de transaccion
        void Begin();
        void Commit();
        void RollBack();

    }
}
