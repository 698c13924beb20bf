/*
 * Gives each table model shared CRUD through Dapper, driven by SQL text that derived repositories
 * assign in their constructors. Calls run on the session's connection and, where they pass the
 * session's Transaction, join any transaction a UnitOfWork has opened. Exceptions from a query are
 * rethrown as DataQueryException keeping the original as inner exception. The range methods use
 * Dapper.Contrib instead, which builds SQL from the [Table] and [Key] attributes.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using Salamandra.DataAccess.Connections;
using Salamandra.DataAccess.Exceptions;
using Salamandra.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Salamandra.DataAccess.Repositories
{
    public abstract class BaseRepository<TModel> where TModel : BaseModel
    {
        protected DbSession _dbSession;

        /// <summary>
        /// These start empty; a derived constructor must set the ones it uses, since the base runs
        /// them as given.
        /// </summary>
        public virtual string GetSQL { get; protected set; }
        public virtual string GetAllSQL { get; protected set; }
        public virtual string CreateSQL { get; protected set; }
        public virtual string UpdateSQL { get; protected set; }
        public virtual string DeleteSQL { get; protected set; }

        public BaseRepository(DbSession dbSession)
        {
            _dbSession = dbSession;

            GetSQL = string.Empty;
            GetAllSQL = string.Empty;
            CreateSQL = string.Empty;
            UpdateSQL = string.Empty;
            DeleteSQL = string.Empty;
        }

        public TModel? Get(int id)
        {
            try
            {
                // Binds @Id from the anonymous object; FirstOrDefault returns null when no row has
                // that Id.
                return _dbSession.Connection.Query<TModel>(GetSQL, new { Id = id }, _dbSession.Transaction).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public List<TModel> GetAll()
        {
            try
            {
                return _dbSession.Connection.Query<TModel>(GetAllSQL, null, _dbSession.Transaction).ToList();
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public void Create(TModel model)
        {
            try
            {
                // CreateSQL parameters are bound from the model's properties by name; the scalar
                // result is discarded, so model.Id is not filled in.
                _dbSession.Connection.ExecuteScalar(CreateSQL, model, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public void CreateRange(IEnumerable<TModel> models)
        {
            try
            {
                // Dapper.Contrib inserts each model into the table named by [Table], leaving out
                // the [Key] Id so the database assigns it.
                _dbSession.Connection.Insert(models, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public int Update(int id, TModel entity)
        {
            try
            {
                // UpdateSQL picks the row by the entity's own Id property; the result is the
                // affected row count, 0 when no row matches.
                return _dbSession.Connection.Execute(UpdateSQL, entity, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public bool UpdateRange(IEnumerable<TModel> models)
        {
            try
            {
                // Dapper.Contrib updates each model by its [Key] Id and reports whether any row
                // changed.
                return _dbSession.Connection.Update(models, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public bool Delete(int id)
        {
            try
            {
                // True when at least one row was removed, false for an unknown Id.
                return _dbSession.Connection.Execute(DeleteSQL, new { Id = id }, _dbSession.Transaction) > 0;
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public bool DeleteRange(IEnumerable<TModel> models)
        {
            try
            {
                return _dbSession.Connection.Delete(models);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }
    }
}
