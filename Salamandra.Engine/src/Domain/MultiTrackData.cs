using Salamandra.Engine.Services.Loaders.Playlists;

namespace Salamandra.Engine.Domain
{
    /// <summary>
    /// The cached content of a rotation playlist file and its shared position: CurrentEntryIndex
    /// is the entry handed out next, as the file's "nextindex".
    /// </summary>
    public class MultiTrackData
    {
        private bool _loaded;

        public string Filename { get; set; }
        public List<PlaylistEntryInfo> Entries { get; set; }
        public int CurrentEntryIndex { get; set; }
        public DateTime LastRefreshTime { get; set; }

        public MultiTrackData(string filename)
        {
            Filename = filename;
            Entries = new List<PlaylistEntryInfo>();
            CurrentEntryIndex = 0;
            LastRefreshTime = DateTime.Now;
        }

        /// <summary>
        /// Reads the entries from the file, and the position on the first load (later loads keep
        /// the cached position while it still points at an entry). False when the file doesn't
        /// exist; a malformed file throws, and is not written back until it loads again.
        /// </summary>
        public bool LoadFromFile()
        {
            if (!File.Exists(Filename))
                return false;

            bool reloading = _loaded;
            _loaded = false;

            var loader = new RotPlaylistLoader();
            Entries = loader.Load(Filename);

            if (!reloading || CurrentEntryIndex >= Entries.Count)
                CurrentEntryIndex = loader.NextIndex;

            _loaded = true;

            return true;
        }

        /// <summary>
        /// Writes the entries and the current position back to the file, when it was loaded.
        /// </summary>
        public void SaveToFile()
        {
            if (!_loaded)
                return;

            var loader = new RotPlaylistLoader
            {
                NextIndex = CurrentEntryIndex
            };

            // The loader rewrites stream names in the entries it saves, so it gets copies.
            loader.Save(Filename, Entries.Select(x => new PlaylistEntryInfo { Filename = x.Filename, FriendlyName = x.FriendlyName, Duration = x.Duration }).ToList());
        }

        /// <summary>
        /// Returns the entry at the current position and moves the position on, back to the first
        /// entry after the last. Null when there are no entries.
        /// </summary>
        public PlaylistEntryInfo? GetFile()
        {
            if (Entries.Count == 0)
                return null;

            if (CurrentEntryIndex < 0 || CurrentEntryIndex >= Entries.Count)
                CurrentEntryIndex = 0;

            var entry = Entries[CurrentEntryIndex];
            CurrentEntryIndex = (CurrentEntryIndex + 1) % Entries.Count;

            return entry;
        }
    }
}
