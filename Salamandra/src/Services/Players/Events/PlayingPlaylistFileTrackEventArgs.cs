/*
 * Hands subscribers the PlaylistFileTrack concerned. It is set once in the constructor and cannot
 * be replaced later.
 */
using Salamandra.Engine.Domain.Tracks;
using System;

namespace Salamandra.Services.Players.Events
{
    public class PlayingPlaylistFileTrackEventArgs : EventArgs
    {
        public PlaylistFileTrack PlaylistFileTrack { get; }

        public PlayingPlaylistFileTrackEventArgs(PlaylistFileTrack playlistFileTrack)
        {
            PlaylistFileTrack = playlistFileTrack;
        }
    }
}
