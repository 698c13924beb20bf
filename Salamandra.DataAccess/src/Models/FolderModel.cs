/*
 * Maps a row of the Folders table; new instances start with an empty Path and LastScanDate at
 * DateTime.MinValue, while LastPickedDate and LastPickedFile stay null.
 */
using Dapper.Contrib.Extensions;
using System;

namespace Salamandra.DataAccess.Models
{
    [Table("Folders")]
    public class FolderModel : BaseModel
    {
        public string Path { get; set; }
        public DateTime LastScanDate { get; set; }
        public DateTime? LastPickedDate { get; set; }
        public string? LastPickedFile { get; set; }

        public FolderModel()
        {
            Path = string.Empty;
            LastScanDate = DateTime.MinValue;
        }
    }
}
