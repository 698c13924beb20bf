using Salamandra.Engine.Services.Loaders.Playlists;

namespace Salamandra.Engine.Domain.Tracks
{
    /// <summary>
    /// A rotation playlist (.rot) played as one track: each time it is played it hands out its
    /// next entry. CurrentFileIndex is the entry handed out last; -1 means none yet.
    /// </summary>
    public class RotationTrack : MultiFileTrack
    {
        public int CurrentFileIndex { get; set; }

        /// <summary>
        /// One entry is played each time the track comes up.
        /// </summary>
        public override bool HasTrackFinished { get { return true; } }

        public RotationTrack()
        {
            CurrentFileIndex = -1;
        }

        public void ResetSequence()
        {
            CurrentFileIndex = -1;
        }

        public void ClearEntries()
        {
            Filenames = new List<PlaylistEntryInfo>();
            ResetSequence();
        }

        /// <summary>
        /// Reloads the entries from the file.
        /// </summary>
        public virtual void RefreshFile()
        {
            LoadFromFile();
        }

        /// <summary>
        /// Reads the entries and the next index from the playlist file.
        /// </summary>
        public virtual void LoadFromFile()
        {
            var loader = new RotPlaylistLoader();
            Filenames = loader.Load(Filename);
            CurrentFileIndex = loader.NextIndex - 1;
        }

        /// <summary>
        /// Writes the entries back with the entry after the current one as the next index.
        /// </summary>
        public virtual void SaveToFile()
        {
            var loader = new RotPlaylistLoader
            {
                NextIndex = Filenames.Count == 0 ? 0 : (CurrentFileIndex + 1) % Filenames.Count
            };

            // The loader rewrites stream names in the entries it saves, so it gets copies.
            loader.Save(Filename, Filenames.Select(x => new PlaylistEntryInfo { Filename = x.Filename, FriendlyName = x.FriendlyName, Duration = x.Duration }).ToList());
        }

        /// <summary>
        /// Moves to the next entry, back to the first after the last, and returns it. Null when
        /// there are no entries.
        /// </summary>
        public override PlaylistEntryInfo GetFile()
        {
            if (Filenames == null || Filenames.Count == 0)
                return null;

            CurrentFileIndex = CurrentFileIndex < 0 ? 0 : (CurrentFileIndex + 1) % Filenames.Count;

            return Filenames[CurrentFileIndex];
        }
    }
}
