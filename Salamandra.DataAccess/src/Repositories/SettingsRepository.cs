/*
 * Supplies BaseRepository with plain SQL for the Settings table, touching only Version besides Id;
 * every statement except the full select and the insert addresses its row by @Id.
 */
using Dapper;
using Salamandra.DataAccess.Connections;
using Salamandra.DataAccess.Models;

namespace Salamandra.DataAccess.Repositories
{
    public class SettingsRepository : BaseRepository<SettingModel>
    {
        public SettingsRepository(DbSession dbSession) : base(dbSession)
        {
            GetSQL = "SELECT * FROM Settings WHERE Id = @Id";
            GetAllSQL = "SELECT * FROM Settings";
            CreateSQL = "INSERT INTO Settings(Version) VALUES(@Version)";
            UpdateSQL = "UPDATE Settings SET Version=@Version WHERE Id = @Id";
            DeleteSQL = "DELETE FROM Settings WHERE Id=@Id";
        }
    }
}
