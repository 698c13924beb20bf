/*
 * Reads and writes rotation playlists in a text form: a "[playlist]" header, fileN and lengthN
 * pairs in order, then numberofentries and nextindex. Loading builds one entry from each pair and
 * checks the declared count at the end. Saving rebuilds the same layout from the entries and the
 * NextIndex property, which a successful load sets. CurrentFilename, which the base class sets
 * before either path, is used to reject a .rot or .seq entry that names the file itself.
 */
using Salamandra.Engine.Domain;
using Salamandra.Engine.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Salamandra.Engine.Services.Loaders.Playlists
{
    public class RotPlaylistLoader : TextPlaylistLoader
    {
        #region Properties

        /// <summary>
        /// The position read from the nextindex line; LoadData sets it only after the whole file
        /// parses, and WriteData writes it back unchanged.
        /// </summary>
        public int NextIndex { get; set; }

        #endregion

        #region Constructor

        public RotPlaylistLoader() : base()
        {
            // Only saving uses this: a new file is written as ISO-8859-1, and encoding detection
            // on an existing file falls back to it.
            LoaderEncoding = Encoding.GetEncoding("ISO-8859-1");
        }

        #endregion

        #region Public methods

        public override void LoadData(List<PlaylistEntryInfo> entries, StreamReader reader)
        {
            string? line = null;
            var index = 0;
            // The declared numberofentries; if that line is missing it stays 0, so any loaded
            // entry makes the final count check throw.
            var count = 0;
            var nextIndex = 0;
            PlaylistEntryInfo? playlistEntry = null;

            // index counts only non-blank lines, so the exact header test applies to the first
            // non-blank line, even after leading blank lines. Lines with an unknown prefix are
            // ignored, and the numbers after "file" and "length" are never read, so pairs are
            // matched by order alone.
            while ((line = reader.ReadLine()) != null)
            {
                // Ignore empty lines
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                // check header
                if (index == 0 && line != "[playlist]")
                    throw new PlaylistLoaderException("Playlist header not found.");

                // check for entries
                if (line.StartsWith("file"))
                {
                    // only one attribute per cycle allowed
                    if (playlistEntry != null)
                        throw new PlaylistLoaderException("Unexpected entry detected.");

                    // A split limit of 2 keeps any '=' inside the path; a file line with no '='
                    // has no element 1 and throws IndexOutOfRangeException.
                    var filePath = line.Split('=', 2)[1];

                    // can't have rot included in itself
                    if (filePath.EndsWith(".seq", StringComparison.OrdinalIgnoreCase) || filePath.EndsWith(".rot", StringComparison.OrdinalIgnoreCase))
                    {
                        // Raw strings are compared ignoring case, so "C:\A.rot" matches
                        // "c:\a.ROT", and only .seq or .rot entries are checked.
                        if (CurrentFilename.Equals(filePath, StringComparison.OrdinalIgnoreCase))
                            throw new PlaylistLoaderException("It's not allowed to have an rot/seq inside itself.");
                    }

                    // The friendly name is the bare file name, so "C:\music\song.mp3" becomes
                    // "song".
                    playlistEntry = new PlaylistEntryInfo()
                    {
                        Filename = filePath,
                        FriendlyName = Path.GetFileNameWithoutExtension(filePath)
                    };

                    // Runs the LST loader's shared name processing on the new entry before its
                    // length line arrives.
                    LstPlaylistLoader.ProcessZaraOpenEntryNames(filePath, playlistEntry);
                }
                else if (line.StartsWith("length"))
                {
                    // is a length attribute but we don't have a file entry
                    if (playlistEntry == null)
                        throw new PlaylistLoaderException("Unexpected entry detected.");

                    // For example "length0=215000" gives 215000 ms, a duration of 3:35.
                    var duration = line.Split('=');
                    if (!int.TryParse(duration[1], out var lengthMilliseconds))
                        throw new PlaylistLoaderException("Invalid entry length.");

                    TimeSpan? formattedDuration = null;

                    // if valid... if the playlist comes with an invalid length (-1),
                    // just set it to null and let it be calculated later in UI...
                    if (lengthMilliseconds > 0)
                        formattedDuration = TimeSpan.FromMilliseconds(lengthMilliseconds);

                    // Zero and negative lengths both leave a null Duration; WriteData saves a null
                    // Duration as -1, so it survives a save and reload.
                    playlistEntry.Duration = formattedDuration;

                    // An entry is added only when its length line arrives. A file line followed by
                    // another file line throws, and a trailing file line with no length is
                    // dropped, which then fails the count check.
                    entries.Add(playlistEntry);
                    playlistEntry = null;
                }
                else if (line.StartsWith("numberofentries"))
                {
                    var numOfEntries = line.Split('=');
                    if (!int.TryParse(numOfEntries[1], out count))
                        throw new PlaylistLoaderException("Invalid number of entries.");
                }
                else if (line.StartsWith("nextindex"))
                {
                    var nextIdx = line.Split('=');
                    if (!int.TryParse(nextIdx[1], out nextIndex))
                        throw new PlaylistLoaderException("Invalid next index.");

                    // The range is checked against the count read so far, so numberofentries must
                    // come before nextindex or any non-zero index fails. With count 3, only 0 to 2
                    // pass, and an empty list with index 0 is accepted.
                    if (!(entries.Count == 0 && nextIndex == 0))
                    {
                        if (nextIndex < 0 || nextIndex >= count)
                            throw new PlaylistLoaderException("Next index is out of range.");
                    }
                }

                // increase line counter
                index++;
            }

            // did we load all tracks?
            if (entries.Count != count)
                throw new PlaylistLoaderException("Track count is different than expected.");

            // set next index
            NextIndex = nextIndex;
        }

        public override List<string> WriteData(List<PlaylistEntryInfo> entries)
        {
            // write playlist data
            var list = new List<string>()
            {
                "[playlist]"
            };

            // next is used only for the range check after the loop.
            int index = 0,
                next = NextIndex;

            foreach (var entry in entries)
            {
                // A null duration is written as -1; otherwise the whole milliseconds are written,
                // so 3.5 minutes becomes 210000.
                var duration = entry.Duration == null ? -1 : (int) entry.Duration.Value.TotalMilliseconds;

                // Any throw in WriteData happens before Save opens the file, so an invalid entry
                // leaves the existing file unchanged.
                if (string.IsNullOrWhiteSpace(entry.Filename))
                    throw new InvalidOperationException("Entry filename can't be null.");

                // can't have rot included in itself
                if (entry.Filename.EndsWith(".seq", StringComparison.OrdinalIgnoreCase) || entry.Filename.EndsWith(".rot", StringComparison.OrdinalIgnoreCase))
                {
                    if (CurrentFilename.Equals(entry.Filename, StringComparison.OrdinalIgnoreCase))
                        throw new PlaylistLoaderException("It's not allowed to have an rot/seq inside itself.");
                }

                // Receives the same duration that is written on the length line. The saved name is
                // built on a copy, so saving leaves the caller's entries as they were.
                var savedEntry = new PlaylistEntryInfo() { Filename = entry.Filename };
                LstPlaylistLoader.ProcessZaraSaveEntryName(duration, savedEntry);

                // Numbering restarts at 0 in list order, so saved numbers are contiguous whatever
                // numbers the loaded file used.
                list.Add($"file{index}={savedEntry.Filename}");
                list.Add($"length{index}={duration}");
                index++;
            }

            // Uses the same rule as loading, checked against the entries being written: with 3
            // entries NextIndex must be 0 to 2, and an empty list allows only 0.
            if (!(entries.Count == 0 && next == 0))
            {
                if (next < 0 || next >= entries.Count)
                    throw new PlaylistLoaderException("Next index is out of range.");
            }

            // write number of entries and set next index
            list.Add($"numberofentries={entries.Count}");
            list.Add($"nextindex={NextIndex}");

            // add an empty line in the beginning
            list.Insert(0, string.Empty);

            // The leading blank line does not break reloading, because LoadData skips blank lines
            // before it checks the header; Save joins these lines with Environment.NewLine.
            return list;
        }

        #endregion
    }
}
