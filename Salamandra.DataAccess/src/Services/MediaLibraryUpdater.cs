/*
 * Brings the SQLite media library to the schema version the code expects. Initialize creates the
 * database from the first migration pair when the file is absent, then compares Version in the
 * Settings row with Id 1 against the target, backs up the file and runs each later migration pair
 * in its own transaction, storing the new Version inside that transaction. DatabaseCreated fires
 * only after a new database is committed. Migration SQL is read from embedded resources named by
 * zero-padded version number.
 */
using Dapper;
using Salamandra.Common.Utils;
using Salamandra.DataAccess.Connections;
using Salamandra.DataAccess.Exceptions;
using Salamandra.DataAccess.Models;
using Salamandra.DataAccess.Repositories;
using System;
using System.IO;
using System.Reflection;

namespace Salamandra.DataAccess.Services
{
    public class MediaLibraryUpdater
    {
        /// <summary>
        /// Id of the Settings row read and updated by the version check.
        /// </summary>
        private const int SettingId = 1;
        /// <summary>
        /// Target schema version; raising it needs matching embedded .sql and _data.sql resources
        /// for each new number.
        /// </summary>
        private const int CurrentVersion = 3;
        public event EventHandler? DatabaseCreated;

        public ConnectionManager ConnectionManager { get; }

        public MediaLibraryUpdater(ConnectionManager connectionManager)
        {
            ConnectionManager = connectionManager;
        }

        public void Initialize()
        {
            // Creation happens only when the file is absent; an existing file goes straight to the
            // version check.
            if (!File.Exists(ConnectionManager.DatabasePath))
            {
                CreateDatabase();
            }

            CheckForUpdates();
        }

        private void CheckForUpdates()
        {
            SettingModel? setting = new SettingModel();
            using (var session = ConnectionManager.Connect())
            {
                SettingsRepository settingsRepository = new SettingsRepository(session);
                setting = settingsRepository.Get(SettingId);

                if (setting == null)
                {
                    throw new InvalidSettingException("There isn't a valid setting record in the database.");
                }

                if (setting.Version == CurrentVersion)
                {
                    return;
                }

                // A database from a newer build is refused rather than migrated down.
                if (setting.Version > CurrentVersion)
                {
                    throw new HigherSettingException("The database version is higher than the binary version.");
                }

                try
                {
                    // Before we update the database, we make a backup
                    File.Copy(ConnectionManager.DatabasePath, ConnectionManager.DatabasePath + ".bak", true);
                }
                catch (Exception)
                {
                    // Realistically, there's nothing we can do if this fails, our best bet will be to continue with the update
                }

                // One session serves every step, so each step's UnitOfWork sets the Transaction
                // that settingsRepository uses.
                ApplyUpdates(session, setting, settingsRepository);
            }
        }

        private void CreateDatabase()
        {
            string createDatabaseSQL = ResourceUtils.ReadResource($"Migrations.media_library_0001.sql", Assembly.GetExecutingAssembly());
            string createDataSQL = ResourceUtils.ReadResource($"Migrations.media_library_0001_data.sql", Assembly.GetExecutingAssembly());

            using (var session = ConnectionManager.Connect())
            {
                // using disposes the UnitOfWork when the block ends, after Commit or after
                // Rollback and the rethrow.
                using var unitOfWork = ConnectionManager.OpenTransaction(session);
                try
                {
                    session.Connection.Execute(createDatabaseSQL);
                    // The data script runs after the schema script in the same transaction, so a
                    // failure in either one undoes both.
                    session.Connection.Execute(createDataSQL);
                    unitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    unitOfWork.Rollback();
                    throw new MediaLibraryException($"Error creating database: {ex.Message}.", ex);
                }
            }

            DatabaseCreated?.Invoke(this, EventArgs.Empty);
        }

        private void ApplyUpdates(DbSession dbSession, SettingModel settingModel, SettingsRepository settingsRepository)
        {
            // From Version 1 with CurrentVersion 3 this runs i = 2 then i = 3, loading
            // media_library_0002 and then media_library_0003.
            for (int i = settingModel.Version + 1; i <= CurrentVersion; i++)
            {
                string updateDatabaseSQL = ResourceUtils.ReadResource($"Migrations.media_library_{i:D4}.sql", Assembly.GetExecutingAssembly());
                string updateDataSQL = ResourceUtils.ReadResource($"Migrations.media_library_{i:D4}_data.sql", Assembly.GetExecutingAssembly());

                // Each step opens its own transaction, so a failure at step 3 keeps step 2
                // committed with Version 2 stored.
                var unitOfWork = ConnectionManager.OpenTransaction(dbSession);
                try
                {
                    dbSession.Connection.Execute(updateDatabaseSQL);
                    dbSession.Connection.Execute(updateDataSQL);

                    settingModel.Version = i;
                    // Saved inside the step's transaction, so schema changes and the recorded
                    // version commit or roll back together.
                    settingsRepository.Update(settingModel.Id, settingModel);

                    unitOfWork.Commit();
                }
                catch (Exception ex)
                {
                    unitOfWork.Rollback();
                    unitOfWork.Dispose();
                    throw new MediaLibraryException($"There was an error updating database to version {i}: {ex.Message}.", ex);
                }

                unitOfWork.Dispose();
            }
        }
    }
}
