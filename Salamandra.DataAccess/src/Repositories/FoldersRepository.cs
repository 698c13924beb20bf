/*
 * Stores and updates folder rows in the Folders table. The constructor sets the SQL strings that
 * BaseRepository uses for plain get, create, update and delete by Id. The added methods update
 * only some columns: scan data (Path and LastScanDate), pick data (LastPickedDate and
 * LastPickedFile), or delete rows by path. Each runs through Dapper on the session's connection,
 * joins any transaction a UnitOfWork has set on that session, and rethrows failures as
 * DataQueryException.
 */
using Dapper;
using Salamandra.DataAccess.Connections;
using Salamandra.DataAccess.Exceptions;
using Salamandra.DataAccess.Models;
using System;
using System.Collections.Generic;

namespace Salamandra.DataAccess.Repositories
{
    public class FoldersRepository : BaseRepository<FolderModel>
    {
        public FoldersRepository(DbSession dbSession) : base(dbSession)
        {
            GetSQL = "SELECT * FROM Folders WHERE Id = @Id";
            GetAllSQL = "SELECT * FROM Folders";
            // Path has a unique constraint, which the ON CONFLICT (Path) upsert below relies on.
            CreateSQL = "INSERT INTO Folders(Path, LastScanDate, LastPickedDate, LastPickedFile) VALUES(@Path, @LastScanDate, @LastPickedDate, @LastPickedFile)";
            UpdateSQL = "UPDATE Folders SET Path=@Path, LastScanDate=@LastScanDate, LastPickedDate=@LastPickedDate, LastPickedFile=@LastPickedFile WHERE Id=@Id";
            DeleteSQL = "DELETE FROM Folders WHERE Id=@Id";
        }

        /// <summary>
        /// Re-scanning a known folder updates only its scan date, so LastPickedDate and
        /// LastPickedFile survive a rescan.
        /// </summary>
        public int UpsertScanData(FolderModel entity)
        {
            string UpsertScanDataSQL = @"INSERT INTO Folders(Path, LastScanDate, LastPickedDate, LastPickedFile) VALUES(@Path, @LastScanDate, @LastPickedDate, @LastPickedFile) ON CONFLICT (Path) DO UPDATE SET
                Path=excluded.Path,
                LastScanDate=excluded.LastScanDate";

            try
            {
                // Passing the session's Transaction makes the upsert part of an open UnitOfWork;
                // when it is null, the statement commits on its own. The return value is the
                // number of rows affected.
                return _dbSession.Connection.Execute(UpsertScanDataSQL, entity, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Matches by Id, so Path itself can be rewritten; the two last-picked columns are left as
        /// they are.
        /// </summary>
        public int UpdateScanData(FolderModel entity)
        {
            string updateScanDataSQL = @"UPDATE Folders SET
                Path=@Path,
                LastScanDate=@LastScanDate
                WHERE Id=@Id";

            try
            {
                return _dbSession.Connection.Execute(updateScanDataSQL, entity, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Matches the folder by exact Path, not by prefix, so subfolders are not updated.
        /// </summary>
        public int UpdateLastPickedByFolder(string folderPath, string filePath, DateTime? datePicked)
        {
            string updateLastPickedSQL = "UPDATE Folders SET LastPickedDate = @LastPickedDate, LastPickedFile = @LastPickedFile WHERE Path = @Path";

            try
            {
                // Only updates and never inserts, so it returns 0 when no folder has exactly this
                // path.
                return _dbSession.Connection.Execute(updateLastPickedSQL, new { LastPickedDate = datePicked, LastPickedFile = filePath, Path = folderPath }, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public bool DeleteFoldersByPath(List<string> folders)
        {
            // Dapper expands @Paths into one parameter per list item, so two paths become an IN
            // list of two values.
            string deleteFoldersByPathSQL = $"DELETE FROM Folders WHERE Path IN @Paths";

            try
            {
                // True if at least one row was deleted; false when none of the paths matched.
                return _dbSession.Connection.Execute(deleteFoldersByPathSQL, new { Paths = folders }, _dbSession.Transaction) > 0;
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }
    }
}
