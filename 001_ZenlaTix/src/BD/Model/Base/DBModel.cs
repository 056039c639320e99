/*
 * Owns the single SQLite connection behind the business and model layers. The constructor resolves
 * IConfig from DependencyService, opens the database file in its directory and ensures the Usuario
 * and Configuracion tables exist. Later calls cycle the connection: CloseConnection disposes it
 * and sets it to null, and OpenConnection rebuilds it from the saved path.
 */
using ZenlaTix.BD.BS;
using ZenlaTix.BD.BS.Base;
using ZenlaTix.BD.Entity;
using SQLite.Net;
using System.IO;
using Xamarin.Forms;

namespace ZenlaTix.BD.Model.Base
{
    internal class DBModel : IModel
    {
        private SQLiteConnection _context;
        private IConfig _config;
        private string _path;

        public DBModel()
        {
            _config = DependencyService.Get<IConfig>();

            var dbName = "ZenlaTix.db3";
            var path = Path.Combine(_config.DirectorioDB, dbName);
            _context = new SQLite.Net.SQLiteConnection(_config.Plataforma, path);
            // Kept so OpenConnection can rebuild the connection after CloseConnection.
            _path = path;

            _context.CreateTable<Usuario>();
            _context.CreateTable<Configuracion>();
        }

        public SQLiteConnection GetContext()
        {
            return _context;
        }

        public void OpenConnection() {
            // CloseConnection disposes the connection, so the next call opens a new one.
            if (_context == null)
            {
                _context = new SQLite.Net.SQLiteConnection(_config.Plataforma, _path);
            }
        }

        public void CloseConnection() {
        
            _context.Close();
            _context.Dispose();
            _context = null;
        }

        public void Begin() {
            // Guarded so that calling Begin while a transaction is already open does nothing.
            if(!_context.IsInTransaction)
            {
                _context.BeginTransaction();              
            }
        }

        public void Commit() {
            // Commit and RollBack do nothing when no transaction is open.
            if(_context.IsInTransaction)
            {
                _context.Commit();
            }      
        }

        public void RollBack() {
            if(_context.IsInTransaction)
            {
                _context.Rollback();
            }         
        }
    }
}
