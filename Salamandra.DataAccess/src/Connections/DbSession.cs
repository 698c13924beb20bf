/*
 * Owns one opened SQLite connection per instance; if opening fails, the connection is disposed and
 * the error surfaces as DataConnectionException. Repositories and UnitOfWork share the session.
 */
using Salamandra.DataAccess.Exceptions;
using System;
using System.Data;
using System.Data.SQLite;

namespace Salamandra.DataAccess.Connections
{
    public sealed class DbSession : IDisposable
    {
        public IDbConnection Connection { get; }
        /// <summary>
        /// Set and cleared by UnitOfWork; repository calls pass it along, so null means each
        /// statement commits alone.
        /// </summary>
        public IDbTransaction? Transaction { get; set; }

        public DbSession(string connectionString)
        {
            try
            {
                Connection = new SQLiteConnection(connectionString);
                Connection.Open();
            }
            catch (Exception ex)
            {
                Connection?.Dispose();
                throw new DataConnectionException(ex.Message, ex);
            }
        }

        public void Dispose()
        {
            Connection?.Close();
            Connection?.Dispose();
        }
    }
}
