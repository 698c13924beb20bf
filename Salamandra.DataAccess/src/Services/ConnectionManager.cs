using Salamandra.DataAccess.Connections;
using Salamandra.DataAccess.Exceptions;
using System.IO;

namespace Salamandra.DataAccess.Services
{
    public class ConnectionManager
    {
        public string DatabaseFolder { get; }
        public string DatabaseName { get; }
        public string DatabasePath { get; }
        public bool IsDatabaseValid { get; set; }

        public ConnectionManager(string databaseFolder, string databaseName)
        {
            DatabaseFolder = databaseFolder;
            DatabaseName = databaseName;
            // Computed once here, so every session opens the same file even if the folder is later
            // changed elsewhere.
            DatabasePath = Path.Combine(DatabaseFolder, DatabaseName);
            IsDatabaseValid = true;
        }

        private string LoadConnectionString()
        {
            // Pooling keeps up to 100 SQLite connections open for reuse, so disposing a DbSession
            // returns it to the pool instead of closing the file.
            return "Data Source=" + DatabasePath + ";Version=3;Pooling=True;Max Pool Size=100;";
        }

        /// <summary>
        /// Opens a session to the database
        /// </summary>
        /// <returns>DbSession with an open connection to the SQLite database</returns>
        public DbSession Connect()
        {
            // Callers can set IsDatabaseValid to false to block every new session and transaction
            // after an unrecoverable error.
            if (!IsDatabaseValid)
            {
                throw new DataConnectionException("The database is not in a valid state.");
            }

            return new DbSession(LoadConnectionString());
        }

        /// <summary>
        /// Opens a transaction for database writes
        /// </summary>
        /// <returns>UnitOfWork with an open transaction on the given session</returns>
        public UnitOfWork OpenTransaction(DbSession dbSession)
        {
            if (!IsDatabaseValid)
            {
                throw new DataConnectionException("The database is not in a valid state.");
            }

            var unitOfWork = new UnitOfWork(dbSession);
            unitOfWork.BeginTransaction();

            return unitOfWork;
        }
    }
}
