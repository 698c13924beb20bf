/*
 * Runs a serializable transaction on a DbSession by storing it in the session's Transaction
 * property, where repositories built on the same session pick it up. Callers begin, then either
 * commit or roll back; both clear the property, and Dispose releases whatever remains. Driver
 * failures are rethrown as DataTransactionException with the original as inner exception.
 */
using Salamandra.DataAccess.Connections.Interfaces;
using Salamandra.DataAccess.Exceptions;
using System;
using System.Data;

namespace Salamandra.DataAccess.Connections
{
    public sealed class UnitOfWork : IUnitOfWork, IDisposable
    {
        private readonly DbSession _dbSession;

        public UnitOfWork(DbSession dbSession)
        {
            _dbSession = dbSession;
        }

        public void BeginTransaction()
        {
            if (_dbSession == null)
            {
                throw new DataConnectionException("Transaction is null");
            }

            if (_dbSession.Connection == null)
            {
                throw new DataConnectionException("Connection is null");
            }

            try
            {
                // A second BeginTransaction before Commit or Rollback overwrites the stored
                // reference.
                _dbSession.Transaction = _dbSession.Connection.BeginTransaction(IsolationLevel.Serializable);
            }
            catch (Exception ex)
            {
                throw new DataTransactionException(ex.Message, ex);
            }
        }

        public void Commit()
        {
            // A second Commit, or a Commit without BeginTransaction, ends here.
            if (_dbSession.Transaction == null)
            {
                throw new DataTransactionException("Transaction is null");
            }

            try
            {
                _dbSession.Transaction.Commit();
                // Cleared only after Commit succeeds; if Commit throws, the transaction stays
                // stored so the caller can still call Rollback.
                _dbSession.Transaction = null;
            }
            catch (Exception ex)
            {
                throw new DataTransactionException(ex.Message, ex);
            }
        }

        public void Rollback()
        {
            if (_dbSession.Transaction == null)
            {
                throw new DataTransactionException("Transaction is null");
            }

            try
            {
                _dbSession.Transaction.Rollback();
                // Cleared after Rollback so a later Dispose has nothing left to release.
                _dbSession.Transaction = null;
            }
            catch (Exception ex)
            {
                throw new DataTransactionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Disposes the transaction and clears the Transaction property on the session, so
        /// later repository calls on that session run without it.
        /// </summary>
        public void Dispose()
        {
            _dbSession.Transaction?.Dispose();
            _dbSession.Transaction = null;
        }
    }
}
