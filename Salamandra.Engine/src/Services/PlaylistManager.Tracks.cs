using Salamandra.Engine.Comparer;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Events;
using Salamandra.Engine.Exceptions;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Services.Loaders.Playlists;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Salamandra.Engine.Services
{
    /// <summary>
    /// A player's playlist: its tracks, the current and the next track by playlist mode, the
    /// recently played list (blacklist), the total duration, and .lst files in and out.
    /// </summary>
    public partial class PlaylistManager : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// How many recently played files the blacklist keeps.
        /// </summary>
        public const int MaxBlacklistItems = 50;

        private BaseTrack? currentTrack;
        private BaseTrack? nextTrack;
        private PlaylistMode playlistMode;
        private string filename = string.Empty;
        private bool hasUnsavedChanges;
        private TimeSpan totalDuration;

        #endregion

        #region Properties

        public TrackBuilder TrackBuilder { get; }

        public WpfObservableRangeCollection<BaseTrack> Tracks { get; }

        public BlacklistInfo BlacklistInfo { get; private set; }

        /// <summary>
        /// The track being played, the anchor the next track follows.
        /// </summary>
        public BaseTrack? CurrentTrack
        {
            get { return currentTrack; }
            set { if (Equals(currentTrack, value)) return; currentTrack = value; OnPropertyChanged(nameof(CurrentTrack)); }
        }

        /// <summary>
        /// The track that plays next; set by the mode, or by hand ("mark as next").
        /// </summary>
        public BaseTrack? NextTrack
        {
            get { return nextTrack; }
            set
            {
                if (Equals(nextTrack, value)) return;
                nextTrack = value;
                OnPropertyChanged(nameof(NextTrack));
                NextTrackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public PlaylistMode PlaylistMode
        {
            get { return playlistMode; }
            set { if (playlistMode == value) return; playlistMode = value; OnPropertyChanged(nameof(PlaylistMode)); UpdateNextTrack(false); }
        }

        /// <summary>
        /// The file the playlist was loaded from or saved to; empty for a new one.
        /// </summary>
        public string Filename
        {
            get { return filename; }
            private set { if (filename == value) return; filename = value; OnPropertyChanged(nameof(Filename)); }
        }

        public bool HasUnsavedChanges
        {
            get { return hasUnsavedChanges; }
            private set { if (hasUnsavedChanges == value) return; hasUnsavedChanges = value; OnPropertyChanged(nameof(HasUnsavedChanges)); }
        }

        public TimeSpan TotalDuration
        {
            get { return totalDuration; }
            private set { if (totalDuration == value) return; totalDuration = value; OnPropertyChanged(nameof(TotalDuration)); }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler? PropertyChanged;

        public event EventHandler? NextTrackChanged;

        public event EventHandler<PlaylistLoadedEventArgs>? PlaylistLoaded;

        public event EventHandler<PlaylistAddedTracksEventArgs>? PlaylistAddedTracks;

        public event EventHandler<PlaylistDroppingFilesEventArgs>? PlaylistDroppingFiles;

        public event EventHandler<PlaylistDroppedFilesEventArgs>? PlaylistDroppedFiles;

        #endregion

        #region Constructor

        public PlaylistManager(TrackBuilder trackBuilder)
        {
            TrackBuilder = trackBuilder;
            Tracks = new WpfObservableRangeCollection<BaseTrack>();
            BlacklistInfo = new BlacklistInfo();
            PlaylistMode = PlaylistMode.Sequential;
        }

        #endregion

        #region Tracks

        /// <summary>
        /// Adds tracks at the end, or before the given index.
        /// </summary>
        public void AddTracks(IEnumerable<BaseTrack> tracks, int? index = null)
        {
            var list = tracks.ToList();
            if (list.Count == 0) return;

            if (index == null || index < 0 || index >= Tracks.Count)
            {
                Tracks.AddRange(list);
            }
            else
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Tracks.Insert(index.Value + i, list[i]);
                }
            }

            HasUnsavedChanges = true;
            UpdateDuration();

            if (NextTrack == null)
            {
                UpdateNextTrack(false);
            }

            PlaylistAddedTracks?.Invoke(this, new PlaylistAddedTracksEventArgs(list));
        }

        /// <summary>
        /// Adds files, markers and folders (each audio file in a folder) dropped on the playlist.
        /// The Dropping/Dropped events frame the work; an entry that fails is reported in Dropped.
        /// </summary>
        public void AddFiles(IEnumerable<string> paths, int? index = null)
        {
            PlaylistDroppingFiles?.Invoke(this, new PlaylistDroppingFilesEventArgs());

            try
            {
                var tracks = new List<BaseTrack>();

                foreach (var path in paths)
                {
                    if (Directory.Exists(path))
                    {
                        tracks.AddRange(Directory.EnumerateFiles(path)
                            .Where(x => Audio.Services.SoundEngine.SupportedAudioFormats.Any(e => x.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                            .Select(x => TrackBuilder.CreateTrackFromPath(x)));
                    }
                    else
                    {
                        tracks.Add(CreateTrack(new PlaylistEntryInfo { Filename = path, FriendlyName = string.Empty }));
                    }
                }

                AddTracks(tracks, index);

                PlaylistDroppedFiles?.Invoke(this, new PlaylistDroppedFilesEventArgs());
            }
            catch (Exception ex)
            {
                PlaylistDroppedFiles?.Invoke(this, new PlaylistDroppedFilesEventArgs(true, ex));
            }
        }

        /// <summary>
        /// A folder as one track that plays a random file of it. A whole drive is refused.
        /// </summary>
        public RandomFileTrack CreateRandomTrack(string folder)
        {
            var root = Path.GetPathRoot(folder);

            if (string.IsNullOrEmpty(root) || string.Equals(root.EnsureHasDirectorySeparatorChar(), folder.EnsureHasDirectorySeparatorChar(), StringComparison.OrdinalIgnoreCase))
            {
                throw new PlaylistRandomTrackException("Can't load entire root folder as random track. Please use a subfolder.");
            }

            return TrackBuilder.CreateRandomFileTrack(folder);
        }

        /// <summary>
        /// Removes tracks. The next track is recomputed when it was removed, or when asked.
        /// </summary>
        public void RemoveTracks(List<BaseTrack> tracks, bool updateNextTrack)
        {
            if (tracks.Count == 0) return;

            bool nextRemoved = NextTrack != null && tracks.Contains(NextTrack);

            Tracks.RemoveRange(tracks);

            HasUnsavedChanges = true;
            UpdateDuration();

            if (nextRemoved)
            {
                NextTrack = null;
            }

            if (nextRemoved || updateNextTrack)
            {
                UpdateNextTrack(false);
            }
        }

        /// <summary>
        /// Orders the tracks by name or duration (unknown durations first when ascending).
        /// </summary>
        public void Sort(PlaylistSortCriteria criteria, SortDirection direction)
        {
            Func<BaseTrack, object?> key = criteria == PlaylistSortCriteria.Duration ? x => x.Duration ?? TimeSpan.MinValue : x => x.FriendlyName;
            var comparer = criteria == PlaylistSortCriteria.Name ? Comparer<object?>.Create((a, b) => StringComparer.CurrentCultureIgnoreCase.Compare(a, b)) : Comparer<object?>.Default;
            var sorted = direction == SortDirection.Ascending ? Tracks.OrderBy(key, comparer).ToList() : Tracks.OrderByDescending(key, comparer).ToList();

            Tracks.Clear();
            Tracks.AddRange(sorted);
            HasUnsavedChanges = true;
            UpdateNextTrack(false);
        }

        /// <summary>
        /// In rotation mode the track just started goes to the end of the list.
        /// </summary>
        public void SetAsLastTrack(BaseTrack track)
        {
            if (PlaylistMode != PlaylistMode.Rotation) return;

            int index = Tracks.IndexOf(track);
            if (index < 0 || index == Tracks.Count - 1) return;

            Tracks.Move(index, Tracks.Count - 1);
            HasUnsavedChanges = true;
        }

        /// <summary>
        /// Picks the track after the current one. Sequential stops after the last track unless
        /// restart (then the first comes again); loop wraps; rotation takes the top of the list;
        /// manual leaves it to the user. Without a current track in the list, a next track still
        /// in the list is kept, else the first is taken.
        /// </summary>
        public void UpdateNextTrack(bool restart)
        {
            BaseTrack? next = null;

            if (Tracks.Count > 0)
            {
                int index = CurrentTrack != null ? Tracks.IndexOf(CurrentTrack) : -1;

                if (PlaylistMode == PlaylistMode.Manual)
                {
                    next = NextTrack != null && NextTrack != CurrentTrack && Tracks.Contains(NextTrack) ? NextTrack : null;
                }
                else if (index < 0)
                {
                    next = NextTrack != null && Tracks.Contains(NextTrack) ? NextTrack : Tracks[0];
                }
                else if (PlaylistMode == PlaylistMode.Rotation)
                {
                    next = Tracks[0] != CurrentTrack || Tracks.Count == 1 ? Tracks[0] : Tracks[1];
                }
                else if (index + 1 < Tracks.Count)
                {
                    next = Tracks[index + 1];
                }
                else if (restart || PlaylistMode == PlaylistMode.Loop)
                {
                    next = Tracks[0];
                }
            }

            NextTrack = next;
        }

        /// <summary>
        /// Sums the tracks' known durations.
        /// </summary>
        public void UpdateDuration()
        {
            TotalDuration = TimeSpan.FromTicks(Tracks.Sum(x => x.Duration?.Ticks ?? 0));
        }

        #endregion

        #region Blacklist

        /// <summary>
        /// Notes a file as recently played, newest last, keeping the last MaxBlacklistItems.
        /// </summary>
        public void AddToBlacklist(BaseTrack track)
        {
            if (track is not SingleFileTrack fileTrack || string.IsNullOrWhiteSpace(fileTrack.Filename)) return;

            var files = BlacklistInfo.Filenames;
            files.Remove(fileTrack.Filename);
            files.Add(fileTrack.Filename);

            if (files.Count > MaxBlacklistItems)
            {
                files.RemoveRange(0, files.Count - MaxBlacklistItems);
            }
        }

        public void LoadBlacklist(string folder)
        {
            var file = Path.Combine(folder, BlacklistInfoLoader.DefaultFilename);

            BlacklistInfo = File.Exists(file) ? new BlacklistInfoLoader().Load(file) : new BlacklistInfo();
        }

        public void SaveBlacklist(string folder)
        {
            new BlacklistInfoLoader().Save(Path.Combine(folder, BlacklistInfoLoader.DefaultFilename), BlacklistInfo);
        }

        #endregion

        #region Files

        /// <summary>
        /// Replaces the tracks with those of a .lst file. A playlist that names itself is refused.
        /// </summary>
        public void LoadPlaylist(string file)
        {
            List<PlaylistEntryInfo> entries;

            try
            {
                entries = new LstPlaylistLoader().Load(file);
            }
            catch (PlaylistLoaderException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new PlaylistLoaderException($"Unable to load playlist {file}: {ex.Message}", ex);
            }

            var fullPath = Path.GetFullPath(file);
            var self = entries.FirstOrDefault(x => string.Equals(x.Filename, fullPath, StringComparison.OrdinalIgnoreCase));
            if (self != null)
            {
                throw new PlaylistRecursiveException("A playlist can't contain itself.") { Filename = file };
            }

            var tracks = entries.Select(CreateTrack).ToList();

            Tracks.Clear();
            Tracks.AddRange(tracks);
            NextTrack = null;
            UpdateNextTrack(false);
            UpdateDuration();

            Filename = file;
            HasUnsavedChanges = false;

            PlaylistLoaded?.Invoke(this, new PlaylistLoadedEventArgs(file));
        }

        public void SavePlaylist(string file)
        {
            var entries = Tracks.Select(ToPlaylistEntry).ToList();

            try
            {
                new LstPlaylistLoader().Save(file, entries);
            }
            catch (Exception ex)
            {
                throw new PlaylistManagerException($"Unable to save playlist {file}: {ex.Message}", ex);
            }

            Filename = file;
            HasUnsavedChanges = false;
        }

        private BaseTrack CreateTrack(PlaylistEntryInfo entry)
        {
            try
            {
                return TrackBuilder.CreateTrackFromPlaylistEntry(entry);
            }
            catch (Exception ex)
            {
                throw new PlaylistInvalidEntryFormatException($"Unable to parse/add to playlist item: {entry.Filename}", ex);
            }
        }

        /// <summary>
        /// The line a track is saved as: its file, or the marker it was made from.
        /// </summary>
        private static PlaylistEntryInfo ToPlaylistEntry(BaseTrack track)
        {
            string name = track switch
            {
                SilencePauseTrack pause => $"{(int)(pause.Duration?.TotalSeconds ?? 0)}.pause",
                LineInTrack lineIn => $"{(int)lineIn.InputDeviceType}.linein",
                AudioWebTrack web => web.Filename + ".stream",
                RandomFileTrack random => Path.TrimEndingDirectorySeparator(random.Filename) + ".dir",
                SingleFileTrack file => file.Filename,
                _ => track.FriendlyName
            };

            return new PlaylistEntryInfo { Filename = name, FriendlyName = track.FriendlyName, Duration = track.Duration };
        }

        /// <summary>
        /// The length of an audio file from its tags; null when it can't be read.
        /// </summary>
        public static TimeSpan? GetAudioFileDuration(string file)
        {
            try
            {
                var tags = SongTagsReader.ReadTags(file, false);
                return tags.Length > 0 ? TimeSpan.FromSeconds(tags.Length) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
