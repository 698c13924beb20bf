using System;
using System.IO;
using Salamandra.Engine.Domain;

namespace Salamandra.Engine.Services
{
    /// <summary>
    /// Reads the tags of an audio file with TagLibSharp. A file TagLib can't read throws.
    /// </summary>
    public static class SongTagsReader
    {
        private const string PatternSeparator = " - ";

        public static SongTagsInfo ReadTags(string filename, bool readImages)
        {
            var info = new SongTagsInfo { Filename = filename };

            using (var file = TagLib.File.Create(filename))
            {
                var tag = file.Tag;
                info.Artist = tag.JoinedPerformers ?? string.Empty;
                info.Title = tag.Title ?? string.Empty;
                info.Album = tag.Album ?? string.Empty;
                info.Track = (int)tag.Track;
                info.Year = (int)tag.Year;
                info.Genre = tag.JoinedGenres ?? string.Empty;
                info.Composer = tag.JoinedComposers ?? string.Empty;
                info.Comment = tag.Comment ?? string.Empty;
                info.Length = file.Properties?.Duration.TotalSeconds ?? 0;

                if (readImages && tag.Pictures.Length > 0)
                {
                    info.CoverArt = tag.Pictures[0].Data.Data;
                }
            }

            return info;
        }

        /// <summary>
        /// Reads the tags, and fills an empty artist or title from a file name in the form
        /// "Artist - Title", marking them as inferred. Names without the separator are left alone.
        /// </summary>
        public static SongTagsInfo ReadTagsWithPattern(string filename, bool readImages)
        {
            var info = ReadTags(filename, readImages);

            if (!string.IsNullOrWhiteSpace(info.Artist) && !string.IsNullOrWhiteSpace(info.Title))
            {
                return info;
            }

            var name = Path.GetFileNameWithoutExtension(filename);
            var separatorIndex = name.IndexOf(PatternSeparator, StringComparison.Ordinal);
            if (separatorIndex < 0)
            {
                return info;
            }

            if (string.IsNullOrWhiteSpace(info.Artist))
            {
                info.Artist = name.Substring(0, separatorIndex).Trim();
                info.ArtistInferred = true;
            }

            if (string.IsNullOrWhiteSpace(info.Title))
            {
                info.Title = name.Substring(separatorIndex + PatternSeparator.Length).Trim();
                info.TitleInferred = true;
            }

            return info;
        }
    }
}
