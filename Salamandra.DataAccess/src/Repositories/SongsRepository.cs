/*
 * Extends the base song CRUD with queries by folder, random picks and narrow updates that each
 * touch a few columns. Most folder filters use LIKE with a trailing %, so a folder also matches
 * its subfolders and any FolderPath starting with the same text, while GetAllByFolder and
 * DeleteSongsByFolderPath match exact paths. Lists of folders become numbered LIKE parameters
 * built by GetSqlWhereFromFolders and bound through GetAsDynamicParameters. Like the base class,
 * queries use the session's Transaction and wrap failures in DataQueryException.
 */
using Dapper;
using Salamandra.DataAccess.Connections;
using Salamandra.DataAccess.Exceptions;
using Salamandra.DataAccess.Models;
using Salamandra.DataAccess.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Salamandra.DataAccess.Repositories
{
    public class SongsRepository : BaseRepository<SongModel>
    {
        public SongsRepository(DbSession dbSession) : base(dbSession)
        {
            GetSQL = "SELECT * FROM Songs WHERE Id=@Id";
            GetAllSQL = "SELECT * FROM Songs";
            // Id is left out so the database supplies it; each @Name is bound from the SongModel
            // property of the same name.
            CreateSQL = "INSERT INTO Songs(Path, FolderPath, Artist, Title, PlayCount, LastPlayed, RandomPicked, IsActive, LastWriteTime, FileSize, Length, Album, Track, Year, Genre, Composer, Comment) " +
                "VALUES(@Path, @FolderPath, @Artist, @Title, @PlayCount, @LastPlayed, @RandomPicked, @IsActive, @LastWriteTime, @FileSize, @Length, @Album, @Track, @Year, @Genre, @Composer, @Comment)";

            // Rewrites every column except Id, PlayCount, LastPlayed and RandomPicked included,
            // with the entity's current values.
            UpdateSQL = @"UPDATE Songs SET 
                Path=@Path, 
                FolderPath=@FolderPath,
                Artist=@Artist,
                Title=@Title,
                PlayCount=@PlayCount,
                LastPlayed=@LastPlayed,
                RandomPicked=@RandomPicked,
                IsActive=@IsActive,
                LastWriteTime=@LastWriteTime,
                FileSize=@FileSize,
                Length=@Length,
                Album=@Album,
                Track=@Track,
                Year=@Year,
                Genre=@Genre,
                Composer=@Composer,
                Comment=@Comment
                WHERE Id=@Id";

            DeleteSQL = "DELETE FROM Songs WHERE Id=@Id";
        }

        public List<SongModel> GetAllByFolder(string folderPath)
        {
            try
            {
                // Appends WHERE to the plain select; this is an exact match, so songs in
                // subfolders are not returned.
                string sql = GetAllSQL + " WHERE FolderPath = @FolderPath";
                return _dbSession.Connection.Query<SongModel>(sql, new { FolderPath = folderPath }, _dbSession.Transaction).ToList();
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        private static string GetSqlWhereFromFolders(List<string> folders, out Dictionary<string, string> parameters)
        {
            parameters = new Dictionary<string, string>();
            if (folders.Count == 0)
            {
                return string.Empty;
            }

            List<string> folderCondition = new List<string>();

            int i = 0;
            foreach (string folder in folders.Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                string paramName = $"Folder{i}";

                folderCondition.Add($"FolderPath LIKE @{paramName}");
                parameters.Add(paramName, folder + "%");
                i++;
            }

            return $"WHERE ({string.Join(" OR ", folderCondition)})";
        }

        public List<SongModel> GetAllByFolders(List<string> folders, int limit = -1, int offset = -1)
        {
            // Rejected because an empty list yields no WHERE clause and the query would return
            // every song.
            if (folders.Count == 0)
            {
                throw new InvalidOperationException("Folders should have at least one item.");
            }

            try
            {
                string sql = $"SELECT * FROM Songs";

                string folderCondition = GetSqlWhereFromFolders(folders, out Dictionary<string, string> parameters);
                sql += $" {folderCondition}";

                // Zero or negative means no limit; an offset alone gets LIMIT -1, as SQLite wants a LIMIT before OFFSET.
                if (limit > 0)
                {
                    sql += " LIMIT " + limit.ToString();
                }

                if (offset > 0)
                {
                    // For limit 50 and offset 100 this yields LIMIT 50 OFFSET 100; for limit 0 and
                    // offset 100, LIMIT -1 OFFSET 100.
                    sql += (limit > 0 ? "" : " LIMIT -1") + " OFFSET " + offset.ToString();
                }

                // Binds Folder0, Folder1 and so on from the dictionary; limit and offset are
                // integers written straight into the text.
                return _dbSession.Connection.Query<SongModel>(sql, parameters.GetAsDynamicParameters(), _dbSession.Transaction).ToList();
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns up to five songs in random order from the folder and its subfolders. onlyActive
        /// adds IsActive = 1, and blacklist adds RandomPicked = 0, so picked songs are skipped
        /// until UpdateRandomPicked or UpdateRandomPickedByFolder clears the flag.
        /// </summary>
        public List<SongModel> GetRandomSongsByFolder(string folderPath, bool blacklist, bool onlyActive = false)
        {
            try
            {
                string sql = $"SELECT * FROM Songs WHERE FolderPath LIKE @FolderPath";
                if (onlyActive)
                {
                    sql += " AND IsActive = 1";
                }
                if (blacklist)
                {
                    sql += " AND RandomPicked = 0";
                }

                // ORDER BY RANDOM() orders every matching row before LIMIT 5 keeps the first five,
                // so cost grows with folder size.
                return _dbSession.Connection.Query<SongModel>(sql + " ORDER BY RANDOM() LIMIT 5", new { FolderPath = folderPath + "%" }, _dbSession.Transaction).ToList();
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public int GetSongsCountByFolder(string folderPath, bool onlyActive = false)
        {
            try
            {
                string sql = $"SELECT COUNT(*) FROM Songs WHERE FolderPath LIKE @FolderPath";
                if (onlyActive)
                {
                    sql += " AND IsActive = 1";
                }

                return _dbSession.Connection.ExecuteScalar<int>(sql, new { FolderPath = folderPath + "%" }, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public int GetSongsCountByFolders(List<string> folders)
        {
            try
            {
                string sql = $"SELECT COUNT(*) FROM Songs";

                // Unlike GetAllByFolders there is no empty check, so an empty list yields no WHERE
                // clause and counts every song.
                string folderCondition = GetSqlWhereFromFolders(folders, out Dictionary<string, string> parameters);
                sql += $" {folderCondition}";

                return _dbSession.Connection.ExecuteScalar<int>(sql, parameters.GetAsDynamicParameters(), _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Inserts the song or, when a row with the same Path exists, refreshes only its tag and
        /// file metadata from excluded, the values of the rejected insert. Path, FolderPath,
        /// PlayCount, LastPlayed, RandomPicked and IsActive of the existing row stay as they were.
        /// </summary>
        public void UpsertMetaData(SongModel model)
        {
            // SQLite accepts ON CONFLICT (Path) only if Path has a unique index or constraint;
            // otherwise the statement fails and surfaces as DataQueryException.
            string UpsertMetadataSQL = CreateSQL + @" ON CONFLICT (Path) DO UPDATE SET
                Artist=excluded.Artist,
                Title=excluded.Title,
                LastWriteTime=excluded.LastWriteTime,
                FileSize=excluded.FileSize,
                Length=excluded.Length,
                Album=excluded.Album,
                Track=excluded.Track,
                Year=excluded.Year,
                Genre=excluded.Genre,
                Composer=excluded.Composer,
                Comment=excluded.Comment";

            try
            {
                _dbSession.Connection.Execute(UpsertMetadataSQL, model, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Updates metadata by Id and, unlike UpsertMetaData, also IsActive; play statistics,
        /// RandomPicked and the paths are left alone. Returns the affected row count, 0 for an
        /// unknown Id.
        /// </summary>
        public int UpdateMetaData(SongModel entity)
        {
            string updateMetaDataSQL = @"UPDATE Songs SET 
                Artist=@Artist,
                Title=@Title,
                LastWriteTime=@LastWriteTime,
                FileSize=@FileSize,
                IsActive=@IsActive,
                Length=@Length,
                Album=@Album,
                Track=@Track,
                Year=@Year,
                Genre=@Genre,
                Composer=@Composer,
                Comment=@Comment
                WHERE Id=@Id";

            try
            {
                return _dbSession.Connection.Execute(updateMetaDataSQL, entity, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public void UpdateRandomPicked(int id, bool randomPicked)
        {
            string updateRandomPickedSQL = @"UPDATE Songs SET 
                RandomPicked = @RandomPicked
                WHERE Id = @Id";

            try
            {
                _dbSession.Connection.Execute(updateRandomPickedSQL, new { Id = id, RandomPicked = randomPicked }, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Sets the flag on every song under the folder prefix in one statement; with false the
        /// whole folder becomes eligible again for blacklist picks.
        /// </summary>
        public void UpdateRandomPickedByFolder(string folderPath, bool randomPicked)
        {
            string updateRandomPickedSQL = @"UPDATE Songs SET 
                RandomPicked = @RandomPicked
                WHERE FolderPath LIKE @FolderPath";

            try
            {
                _dbSession.Connection.Execute(updateRandomPickedSQL, new { FolderPath = folderPath + "%", RandomPicked = randomPicked }, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public void UpdateLastPlayedByPath(string path, DateTime lastPlayed)
        {
            // PlayCount is incremented inside SQL, so no prior read is needed; Path must match
            // exactly, and an unknown path updates nothing without error.
            string updatePlayedCountAndLastPlayedSQL = @"UPDATE Songs SET
                PlayCount = PlayCount + 1,
                LastPlayed = @LastPlayed
                WHERE Path = @Path";

            try
            {
                _dbSession.Connection.Execute(updatePlayedCountAndLastPlayedSQL, new { Path = path, LastPlayed = lastPlayed }, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public void UpdateIsActiveByPath(string path, bool isActive)
        {
            // Exact Path match; a call that changes no rows is not reported.
            string updateIsActiveSQL = @"UPDATE Songs SET
                IsActive = @IsActive
                WHERE Path = @Path";

            try
            {
                _dbSession.Connection.Execute(updateIsActiveSQL, new { Path = path, IsActive = isActive }, _dbSession.Transaction);
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }

        public bool DeleteSongsByFolderPath(List<string> folders)
        {
            // Dapper expands IN @Paths into one parameter per list item; matching is exact, so
            // songs in subfolders of the listed folders remain.
            string deleteSongsByFolderPathSQL = $"DELETE FROM Songs WHERE FolderPath IN @Paths";

            try
            {
                return _dbSession.Connection.Execute(deleteSongsByFolderPathSQL, new { Paths = folders }, _dbSession.Transaction) > 0;
            }
            catch (Exception ex)
            {
                throw new DataQueryException(ex.Message, ex);
            }
        }
    }
}
