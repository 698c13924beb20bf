/*
 * Maps a row of the Songs table: file location, tag metadata and playback state. The constructor
 * sets every string property to empty so none starts null, and marks a new song active and not
 * random-picked; numbers and nullable dates keep their defaults. ToString gives the file path.
 */
using Dapper.Contrib.Extensions;
using System;

namespace Salamandra.DataAccess.Models
{
    [Table("Songs")]
    public class SongModel : BaseModel
    {
        public string Path { get; set; }
        public string FolderPath { get; set; }
        public string Artist { get; set; }
        public string Title { get; set; }
        public long PlayCount { get; set; }
        public DateTime? LastPlayed { get; set; }
        /// <summary>
        /// GetRandomSongsByFolder with blacklist skips rows where this is set.
        /// </summary>
        public bool RandomPicked { get; set; }
        public bool IsActive { get; set; }

        public DateTime? LastWriteTime { get; set; }
        public long FileSize { get; set; }
        public int Length { get; set; }
        public string Album { get; set; }
        public int Track { get; set; }
        public int Year { get; set; }
        public string Genre { get; set; }
        public string Composer { get; set; }
        public string Comment { get; set; }

        public SongModel()
        {
            Path = string.Empty;
            FolderPath = string.Empty;
            Artist = string.Empty;
            Title = string.Empty;
            RandomPicked = false;
            IsActive = true;
            Album = string.Empty;
            Genre = string.Empty;
            Composer = string.Empty;
            Comment = string.Empty;
        }

        public override string ToString() => Path;
    }
}
