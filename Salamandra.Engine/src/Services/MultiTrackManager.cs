/*
 * Caches playlist contents per filename so rotation tracks can keep a shared position and pick
 * entries across refreshes. RefreshTrack loads or reloads the cache entry, then copies its entries
 * and current index into the track. GetNextTrack then picks from the track itself for sequential
 * and announcement tracks, or from the cached data otherwise. SavePlaylistData writes cached state
 * back to disk, and RemoveUnusedPlaylists evicts entries not refreshed within three hours.
 * Announcement tracks bypass the cache entirely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Domain.Tracks.Announcements;

namespace Salamandra.Engine.Services
{
    public class MultiTrackManager
    {
        public Dictionary<string, MultiTrackData> Playlists { get; set; }
        public LogManager LogManager { get; set; }
        /// <summary>
        /// Eviction threshold in seconds, 10800, compared against the age of each entry's
        /// LastRefreshTime in RemoveUnusedPlaylists.
        /// </summary>
        public const int MinSecondsSinceLastRefresh = 3 * 60 * 60; // 3 hours

        public MultiTrackManager(LogManager logManager)
        {
            LogManager = logManager;
            Playlists = new Dictionary<string, MultiTrackData>();
        }

        public void RefreshTrack(RotationTrack rotationTrack)
        {
            if (rotationTrack is AnnouncementTrack)
            {
                rotationTrack.RefreshFile();
                return;
            }

            // A new filename gets an entry even when its load fails, while an existing entry is
            // reloaded and dropped if its file has disappeared.
            if (!Playlists.ContainsKey(rotationTrack.Filename))
            {
                InsertPlaylistData(rotationTrack.Filename);
            }
            else
            {
                UpdatePlaylistData(rotationTrack.Filename);
            }
            // The entry is looked up again rather than reused because UpdatePlaylistData may have
            // just removed it, and a missing entry clears the track's entries.
            var playlistData = Playlists.GetValueOrDefault(rotationTrack.Filename);
            if (playlistData == null)
            {
                rotationTrack.ClearEntries();
                return;
            }
            // Stamping the refresh time keeps this playlist from being evicted by
            // RemoveUnusedPlaylists for the next three hours.
            playlistData.LastRefreshTime = DateTime.Now;
            // A new list is built so later changes to the track's list don't alter the cached
            // Entries list, and vice versa.
            rotationTrack.Filenames = new List<PlaylistEntryInfo>(playlistData.Entries);
            rotationTrack.CurrentFileIndex = playlistData.CurrentEntryIndex;
            if (rotationTrack is SequentialTrack) rotationTrack.ResetSequence();
        }

        public PlaylistEntryInfo GetNextTrack(RotationTrack rotationTrack)
        {
            if (rotationTrack is AnnouncementTrack)
            {
                return rotationTrack.GetFile();
            }

            // Returns null for a playlist never refreshed, removed after a missing file, or
            // evicted, so RefreshTrack must run first for non-announcement tracks.
            if (!Playlists.TryGetValue(rotationTrack.Filename, out var playlistData))
            {
                return null;
            }

            if (rotationTrack is SequentialTrack)
            {
                return rotationTrack.GetFile();
            }


            return playlistData.GetFile();
        }

        private void InsertPlaylistData(string filename)
        {
            var playlistData = new MultiTrackData(filename);
            try
            {
                var successLoad = playlistData.LoadFromFile();
                if (!successLoad)
                {
                    LogManager?.Warning($"Can't load {filename} to cache: File doesn't exist.", "MultiTrack");
                }
            }
            catch (Exception ex)
            {
                LogManager?.Error($"There was an error loading {filename}: {ex.Message}", "MultiTrack", ex);
            }

            // Only reached for keys not yet present, so Add cannot hit a duplicate key; the entry
            // is stored whether or not loading succeeded.
            Playlists.Add(filename, playlistData);

        }

        private void UpdatePlaylistData(string filename)
        {
            var playlistData = Playlists[filename];

            try
            {
                var successLoad = playlistData.LoadFromFile();
                if (!successLoad)
                {
                    LogManager?.Warning($"Can't load {filename} to cache: File doesn't exist.", "MultiTrack");
                    // Removal only happens when the file is missing; an exception during loading
                    // keeps the previously cached data in place.
                    Playlists.Remove(filename);
                }
            }
            catch (Exception ex)
            {
                LogManager?.Error($"There was an error updating {filename}: {ex.Message}", "MultiTrack", ex);
            }
        }


        public void SavePlaylistData(RotationTrack rotationTrack)
        {
            // Sequential tracks never write their state back through this manager.
            if (rotationTrack is SequentialTrack) return;
            var playlistData = Playlists.GetValueOrDefault(rotationTrack.Filename);
            if (playlistData != null)
            {
                try
                {
                    playlistData.SaveToFile();
                }
                catch (Exception ex)
                {
                    LogManager?.Error($"There was an error saving {playlistData.Filename}: {ex.Message}", "MultiTrack", ex);
                }
            }
        }

        public void RemoveUnusedPlaylists()
        {
            var now = DateTime.Now;
            // Walking backwards by position and calling ElementAt on each pass lets keys be
            // removed inside the loop, which a foreach over the dictionary would not allow.
            for (var index = Playlists.Count - 1; index >= 0; index--)
            {
                var playlist = Playlists.ElementAt(index);
                // Example: an entry refreshed four hours ago is 14400 seconds old, which exceeds
                // 10800, so it is removed.
                if ((now - playlist.Value.LastRefreshTime).TotalSeconds > MinSecondsSinceLastRefresh)
                {
                    Playlists.Remove(playlist.Key);
                }
            }
        }
    }
}
