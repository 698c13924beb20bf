/*
 * Maps a Settings row; Version holds the applied migration number.
 */
using Dapper.Contrib.Extensions;
using System;

namespace Salamandra.DataAccess.Models
{
    [Table("Settings")]
    public class SettingModel : BaseModel
    {
        public int Version { get; set; }
    }
}
