/*
 * Reads and writes a text playlist in ISO-8859-1. The first line holds the entry count, and each
 * later line is "duration<TAB>name", with the duration in milliseconds. LoadData turns lines into
 * PlaylistEntryInfo objects and checks the count, and WriteData produces the same layout. The
 * static helpers adjust names on open and on save, including a ".stream" form that carries a
 * number after '*'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Salamandra.Audio.Services;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Exceptions;
using Salamandra.Engine.Extensions;

namespace Salamandra.Engine.Services.Loaders.Playlists
{
    public class LstPlaylistLoader : TextPlaylistLoader
    {
        public LstPlaylistLoader() : base()
        {
            LoaderEncoding = Encoding.GetEncoding("ISO-8859-1");
        }

        public override void LoadData(List<PlaylistEntryInfo> entries, StreamReader reader)
        {
            string line;
            int entriesCount = 0;

            line = reader.ReadLine();
            // A missing or non-numeric first line rejects the whole file before any entry is read.
            if (!Int32.TryParse(line, out entriesCount)) { throw new PlaylistLoaderException("Entries count not found."); }

            while ((line = reader.ReadLine()) != null)
            {
                var lineData = line.Split('\t');
                // A name containing a tab fails this check. So does any empty line, including a
                // trailing blank line, because splitting it gives one part.
                if (lineData.Length != 2)
                {
                    throw new PlaylistLoaderException("Invalid entry.");
                }

                var friendlyName = lineData[1];

                int duration;
                if (!Int32.TryParse(lineData[0], out duration))
                {
                    throw new PlaylistLoaderException("Invalid track duration.");
                }

                TimeSpan? trackDuration = null;
                // Zero or a negative duration leaves Duration null, so the -1 that WriteData
                // writes for an unknown duration reads back as null.
                if (duration > 0)
                {
                    trackDuration = TimeSpan.FromMilliseconds(duration);
                }

                var entry = new PlaylistEntryInfo()
                {
                    Duration = trackDuration,
                    FriendlyName = friendlyName,
                    Filename = friendlyName //here the friendly name should be the path to file
                };

                ProcessZaraOpenEntryNames(friendlyName, entry);
                entries.Add(entry);
            }

            // The count is checked only after every line has parsed, so a mismatch throws even
            // though all entries were valid.
            if (entriesCount != entries.Count)
            {
                throw new PlaylistLoaderException("Track count is different than expected.");
            }
        }

        public override List<string> WriteData(List<PlaylistEntryInfo> entries)
        {
            List<string> lines = new List<string>() { entries.Count.ToString() };

            foreach (var entry in entries)
            {
                // A null Duration is written as -1. A TimeSpan is truncated to whole milliseconds.
                int duration = (int)(entry.Duration?.TotalMilliseconds ?? -1);

                // The saved name is built on a copy, so saving leaves the caller's entries unchanged.
                var savedEntry = new PlaylistEntryInfo() { Filename = entry.Filename };
                ProcessZaraSaveEntryName(duration, savedEntry);

                lines.Add($"{duration}\t{savedEntry.Filename}");
            }

            return lines;
        }

        public static void ProcessZaraOpenEntryNames(string path, PlaylistEntryInfo entry)
        {
            if (string.IsNullOrWhiteSpace(entry.Filename))
            {
                throw new InvalidOperationException("Entry filename can't be null.");
            }

            // For ".dir", supported audio or playlist paths, the friendly name becomes the bare
            // file name, e.g. "C:\music\song.mp3" gives "song".
            if (path.EndsWith(".dir", StringComparison.OrdinalIgnoreCase) ||
                SoundEngine.SupportedAudioFormats.Any(x => path.EndsWith(x, StringComparison.OrdinalIgnoreCase)) ||
                PlaylistManager.SupportedPlaylistFormats.Any(x => path.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
            {
                entry.FriendlyName = Path.GetFileNameWithoutExtension(path);
            }

            // A saved stream name such as "radio*180.stream" becomes Filename "radio.stream" and
            // FriendlyName "radio". Everything after the first '*' is dropped. The check uses
            // path, but the trim uses entry.Filename; LoadData passes the same string for both.
            if (path.EndsWith(".stream", StringComparison.OrdinalIgnoreCase))
            {
                string[] split = entry.Filename[..^".stream".Length].Split(new char[] { '*' });
                string name = split[0];

                entry.Filename = name + ".stream";
                entry.FriendlyName = name;
            }
        }

        public static void ProcessZaraSaveEntryName(int duration, PlaylistEntryInfo entry)
        {
            if (string.IsNullOrWhiteSpace(entry.Filename))
            {
                throw new InvalidOperationException("Entry filename can't be null.");
            }

            // The "commandtrack" prefix is removed through the string TrimStart extension before
            // the name is written.
            if (entry.Filename.StartsWith("commandtrack"))
            {
                entry.Filename = entry.Filename.TrimStart("commandtrack");
            }

            if (entry.Filename.EndsWith(".stream"))
            {
                // The duration goes back into the name in whole seconds: "radio.stream" with
                // 180500 ms gives "radio*180.stream", and a duration of -1 gives "*0".
                entry.Filename = entry.Filename.TrimEnd(".stream") + "*" + Math.Max(duration / 1000, 0) + ".stream";
            }
        }
    }
}
