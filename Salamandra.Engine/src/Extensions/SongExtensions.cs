/*
 * Converts a data-access SongModel into a new SongTagsInfo on each call, copying the stored path
 * into Filename and every tag field one to one.
 */
using Salamandra.DataAccess.Models;
using Salamandra.Engine.Domain;

namespace Salamandra.Engine.Extensions
{
    public static class SongExtensions
    {
        public static SongTagsInfo ConvertToSongTagsInfo(this SongModel value)
        {
            return new SongTagsInfo()
            {
                Filename = value.Path,
                Length = value.Length,
                Artist = value.Artist,
                Title = value.Title,
                Album = value.Album,
                Track = value.Track,
                Year = value.Year,
                Genre = value.Genre,
                Composer = value.Composer,
                Comment = value.Comment
            };
        }
    }
}
